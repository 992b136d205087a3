/*
 * Turns an attribute object into an interpreted instance by running it inline in the given type's
 * context with a fresh cross call data. It returns the dependencies gathered along the way.
 */
using System.Windows;

using MEFEditor.Main.TypeSystem;
using MEFEditor.Main.ObjectModel;
using MEFEditor.Main.ObjectModel.Executing;
using MEFEditor.ExtensionPoints;

namespace MEFEditor.Main.Tools
{
    static class AttributeTools
    {
        public static IInstance InstanceFromAttribute(IType contextType, object atrib, out IDependency[] dependencies)
        {
            string language = LanguageTools.ResolveLanguage(atrib);

            // Without a resolved language nothing is interpreted; the dependency array is empty,
            // not null.
            if (language == null)
            {
                dependencies = new IDependency[0];
                return null;
            }
            
            InlineInvokeInfo invokeInfo = new InlineInvokeInfo(atrib, language);
            CrossCallData data = new CrossCallData();
            IInstance instance = ObjectModelManager.InterpretInline(contextType, invokeInfo, data);
            // Read before the null check, so dependencies come back even when interpretation
            // yields no instance.
            dependencies = data.Dependencies;
            
            if (instance == null)
            {
                Log.Message("Cannot resolve attribute '{0}' for language '{1}'", atrib.ToString(), language);
                return null;
            }
            return instance;
        }
    }
}
