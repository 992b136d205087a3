/*
 * Caches type definitions by generic signature and by optional alias in a single dictionary,
 * loading missing ones through the DefinitionRequest event. Each added definition registers a
 * callback with DependencyManager that removes its signature when its dependencies report a
 * change. Removal drops the signature, raw name and alias entries, then raises
 * SignatureInvalidation.
 */
using MEFEditor.ExtensionPoints;
using MEFEditor.Main.DependencyHandling;
using MEFEditor.Main.Tools;
using System.Collections.Generic;

namespace MEFEditor.Main.TypeSystem
{
    class DefinitionsManager
    {
        public event DefinitionRequest DefinitionRequest;
        public event SignatureInvalidation SignatureInvalidation;

        private Dictionary<string, ITypeDefinition> _defs =
            new Dictionary<string, ITypeDefinition>();

        private Dictionary<string, string> _rawnames =
            new Dictionary<string, string>();

        TypesManager _manager;
        public DefinitionsManager(TypesManager manager)
        {
            _manager = manager;
        }

        public void AddDefinition(ITypeDefinition definition)
        {
            // The key comes from the raw name through GenericInfo, so definitions with the same
            // signature collide.
            string signature = GenericInfo.GetSignature(definition.RawName);
            string alias = definition.Alias;
            // The first definition for a signature or alias wins; later ones are logged and
            // dropped without any entry.
            if (_defs.ContainsKey(signature))
            {
                Log.Error("Cant add type definition {0}, because {1} signature is already present in DefinitionsManager",definition.ToString(),signature);
            }
            else if (alias != null && _defs.ContainsKey(alias))
            {
                Log.Error("Cant add type definition {0}, because {1} alias is already present in DefinitionsManager", definition.ToString(), alias);
            }
            else
            {
                _rawnames[signature] = definition.RawName;
                _defs[signature] = definition;
                // The alias maps to the same definition, so GetDefinition finds it by either key.
                if (definition.Alias != null)
                    _defs[definition.Alias] = definition;

                // Removal is tied to the definition's own dependencies.
                hookDefinition(signature, definition);
            }
        }

        private void hookDefinition(string signature, ITypeDefinition definition)
        {
            DependencyManager.Add(
                () => RemoveSignature(signature),
                definition.Dependencies
                );
        }

        internal ITypeDefinition GetDefinition(string signature)
        {
            ITypeDefinition def;
            // Accepts either a signature or an alias, since both are keys here.
            if (_defs.TryGetValue(signature, out def))
                return def;

            // On a miss the definition is requested from the event handler.
            return loadDefinition(signature);
        }

        internal string GetRawname(string signature)
        {
            string toRet;
            if (_rawnames.TryGetValue(signature, out toRet))
                return toRet;
            else
            {
                // Raw names are kept by signature only, so an alias misses the table and goes
                // through loading.
                ITypeDefinition def = loadDefinition(signature);
                if (def != null)
                    return def.RawName;
                else
                    return null;
            }
        }

        private ITypeDefinition loadDefinition(string signature)
        {
            ITypeDefinition toRet = null;
            // With no handler attached, nothing loads and null is returned.
            if (DefinitionRequest != null)
                toRet = DefinitionRequest(signature);


            // The loaded definition is cached under its own signature; if that clashes, it is
            // logged but still returned.
            if (toRet != null)
                AddDefinition(toRet);

            return toRet;
        }

        /// <summary>
        /// The alias entry of the definition goes with its signature, so that the alias doesn't
        /// keep the old definition and a reloaded one can be added again.
        /// </summary>
        internal void RemoveSignature(string signature)
        {
            ITypeDefinition definition;
            if (!_defs.TryGetValue(signature, out definition))
                return;

            _rawnames.Remove(signature);
            _defs.Remove(signature);
            // The alias entry goes together with its signature.
            if (definition.Alias != null)
                _defs.Remove(definition.Alias);

            // Listeners learn of the removal only when a definition was actually present.
            if (SignatureInvalidation != null)
                SignatureInvalidation(signature);
        }
    }
}
