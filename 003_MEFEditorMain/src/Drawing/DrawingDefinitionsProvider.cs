/*
 * Keeps a registry of drawing definitions keyed by full type name and resolves a definition for a
 * type by searching its base types, with the "System.Object" entry as the fallback. Type names
 * whose search found no specific definition go into a cache set, so later lookups skip the search.
 * Registration keeps the first definition given for a name and logs an error for any later one.
 */
using MEFEditor.ExtensionPoints;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MEFEditor.Main.Drawing
{
    public static class DrawingDefinitionsProvider
    {
        /// <summary>
        /// Stores loaded drawing definitions
        /// </summary>
        private static Dictionary<string, IDrawingDefinition> _definitions =
            new Dictionary<string, IDrawingDefinition>();


        /// <summary>
        /// Cache of all types, that doesn't have specific drawing definition
        /// </summary>
        private static HashSet<string> _noDefinition =
            new HashSet<string>(StringComparer.Ordinal);

        /// <summary>
        /// If has no specific definition, searches for base drawing definition
        /// </summary>
        public static IDrawingDefinition GetNoObjectDefinition(IType type)
        {
            if (_noDefinition.Contains(type.FullName))
                return null;

            string matchingType = null;
            // matchingType is assigned before each dictionary check, so when the call reports a
            // match it holds the name that was last tested.
            if (type.ForEachBaseType((btype) => _definitions.ContainsKey(matchingType = btype)))
            {
                // A match on the object type counts as no specific definition; GetDefinition
                // supplies the object entry itself.
                if (matchingType != "System.Object" && matchingType != "object")
                    return _definitions[matchingType];
            }

            // Cache the miss so the next call for this type returns null at once.
            _noDefinition.Add(type.FullName);
            return null;
        }

        public static IDrawingDefinition GetDefinition(IType type)
        {
            IDrawingDefinition toRet = null;
            // Cached misses skip the base type search and go straight to the object fallback
            // below, which yields null if no object definition is registered.
            if (!_noDefinition.Contains(type.FullName))
                toRet = GetNoObjectDefinition(type);

            if (toRet == null)
                _definitions.TryGetValue("System.Object", out toRet);

            return toRet;
        }

        /// <summary>
        /// Registers given definitions.
        /// Cannot overload definition, already registered.
        /// </summary>
        /// <param name="definition"></param>
        internal static void AddDefinition(IDrawingDefinition definition)
        {
            string fullName = definition.FullName;
            if (_definitions.ContainsKey(fullName))
                Log.Error("Another drawing definition for {0} has been registered before {1}", fullName, definition.ToString());
            else
            {
                _definitions.Add(fullName, definition);
                Log.Message("Drawing definition {0} was registered for type {1}", definition.ToString(), fullName);
            }
        }
    }
}
