/*
 * Builds the create-object editations offered to the user, all inserting at the entry method's
 * start position within its context. Main menu entries come from the data added through
 * AddMainMenuEditation. Component entries come one per component in ComponentManager that the
 * context can instantiate. A component from another assembly must be public and its assembly must
 * appear in the context assembly's references. Every component also needs a parameterless
 * constructor that is public, or protected when the component comes from such a referenced
 * assembly.
 */
using MEFEditor.ExtensionPoints;
using MEFEditor.Main.ComponentModel;
using MEFEditor.Main.Tools;
using System.Collections.Generic;
using System.Linq;

namespace MEFEditor.Main.Editations
{
    public static class StaticEditations
    {
        /// <summary>
        /// Loaded EditationProviders
        /// </summary>
        private static List<EditationData> _data =
            new List<EditationData>();

        /// <summary>
        /// Gets editations defined in editation managers
        /// </summary>
        /// <param name="entryMethod"></param>
        /// <returns></returns>
        public static IEditation[] GetMainMenuEditations(IInterpretedMethod entryMethod)
        {
            List<IEditation> toRet = new List<IEditation>();
            IPosition pos = entryMethod.Start;
            IContext context = entryMethod.Context;
            // One editation per registered entry, in registration order, each with its own args
            // creator.
            foreach (EditationData data in _data)
                toRet.Add(new CreateObjectEditation(data.EntryDescription, pos, data.LoadedType, data.ArgsCreator, context));

            return toRet.ToArray();
        }

        public static IEditation[] GetAddComponentEditations(IInterpretedMethod entryMethod)
        {
            List<IEditation> toRet = new List<IEditation>();
            IPosition pos = entryMethod.Start;
            IContext context = entryMethod.Context;
            string friendlyName;
            foreach (IType component in ComponentManager.Components)
            {
                if (!canInstatiate(context, component))
                    continue;

                friendlyName = getFriendlyName(context,component);
                // Components get no args creator, since only parameterless constructors pass
                // canInstatiate.
                toRet.Add(new CreateObjectEditation("Add " + friendlyName, pos, component, null, context));
            }

            return toRet.ToArray();
        }

        /// <summary>
        /// Adds editation for main menu.
        /// </summary>
        /// <param name="entryDescription"></param>
        /// <param name="loadedType"></param>
        /// <param name="creator"></param>
        internal static void AddMainMenuEditation(string entryDescription,IType loadedType, ArgsCreator creator)
        {
            _data.Add(new EditationData(entryDescription, loadedType, creator));
        }

        private static bool canInstatiate(IContext context, IType component)
        {
            bool canReferenced=false;
            // A component in the context's own assembly skips the access and reference checks, and
            // canReferenced stays false.
            if (context.ContextType.Assembly != component.Assembly)
            {
                // if other assembly has to contain public modifier
                if (!component.Access.HasFlag(Access.Public))
                    return false;

                // figuring out, if other assembly is referenced
                IAssembly[] allRefs = context.ContextType.Assembly.References;
                // Assemblies are compared by reference, so the component's assembly object must be
                // the same one held in the references list.
                foreach (IAssembly assembly in allRefs)
                {
                    if (assembly == component.Assembly)
                    {
                        canReferenced = true;
                        break;
                    }
                }

                if (!canReferenced)
                    return false;
            }

            // cannot instantiate components without parameterless constructor
            IMethodInfo ctor = TypeTools.GetParamLessCtor(component, false);
            // No parameterless constructor at all, so the component is not offered.
            if (ctor == null)
                return false;

            if (ctor.Access.HasFlag(Access.Public))
                return true;

            // if ctor is protected, component has to be from referenced assembly
            if (canReferenced && ctor.Access.HasFlag(Access.Protected))
            {
                // For example, a component in the context's own assembly with a protected
                // constructor reaches here with canReferenced false and is rejected.
                return true;
            }

            return false;
        }

        private static string getFriendlyName(IContext context, IType type)
        {
            // Without a context the full type name serves as the menu text.
            if (context == null)
                return type.FullName;
            return context.GetFriendlyTypeName(type);
        }
    }
}
