/*
 * Turns a code-model property into getter and setter method definitions that the type system can
 * invoke. The getter takes no parameters and returns the property type; the setter takes one
 * "value" parameter and returns System.Void, matching the zero-parameter export and one-parameter
 * import shapes that InternalMethod checks. Auto-properties and interface properties get native
 * invokers that keep the value in instance data, while other properties run their own accessor
 * code. Exports go on the getter and imports on the setter.
 */
using System;
using EnvDTE;
using EnvDTE80;
using MEFEditor.ExtensionPoints;
using MEFEditor.Main.ComponentModel;
using MEFEditor.Main.Tools;

namespace MEFEditor.Main.TypeSystem.UsrDefinitions
{
    class UsrProperty
    {
        /// <summary>
        /// Null when the property has no set accessor; Getter is likewise null when there is no get
        /// accessor.
        /// </summary>
        public readonly IMethodDefinition  Setter;
        public readonly IMethodDefinition  Getter;

        public UsrProperty(CodeProperty p, bool isInterface)
        {
            CodeProperty2 p2 = p as CodeProperty2;

            CodeElement setter = p.Setter as CodeElement;
            CodeElement getter = p.Getter as CodeElement;

            // Access, virtual and static flags are copied only when the accessor exists; otherwise
            // they keep their defaults.
            PropertyMethod setM = new PropertyMethod();
            if (setter != null)
            {
                setM.Access = LanguageTools.GetAccess(p.Setter.Access);
                setM.IsVirtual = p.Setter.CanOverride;
                setM.IsStatic = p.Setter.IsShared;
            }

            PropertyMethod getM = new PropertyMethod();
            if (getter != null)
            {
                getM.Access = LanguageTools.GetAccess(p.Getter.Access);
                getM.IsVirtual = p.Getter.CanOverride;
                getM.IsStatic = p.Getter.IsShared;
            }

            string name = p.Name;
            setM.RawName = "set_" + name;
            getM.RawName = "get_" + name;
            string type = (p as CodeElement).ResolveType();
            if (type == null) throw new UnresolvedTypeException(String.Format("Cannot resolve type in property {0}", name));
            getM.ReturnType = type;
            setM.ReturnType = "System.Void";
            PropertyParameter par = new PropertyParameter();
            par.Type = type;
            setM.Parameters = new IParameter[] { par };
            getM.Parameters = new IParameter[] { };

            bool isAutoP = isInterface || p.IsAutoProperty();
            if (isAutoP)
            {
                // Getter and setter share one data key, so for a property Count both use "_Count",
                // and a get returns what the last set stored.
                string dataField = "_" + name;
                NativeInvokeInfo si = new NativeInvokeInfo(info => _defaultSetter(info, dataField), setM.ReturnType, new string[0]);
                NativeInvokeInfo gi = new NativeInvokeInfo(info => _defaultGetter(info, dataField), getM.ReturnType, new string[0]);
                getM.InvokeInfo = gi;
                setM.InvokeInfo = si;
            }
            else if (!isInterface)
            {
                // Only accessors that exist get user code to run. A missing one keeps a null
                // InvokeInfo, matching the null Setter or Getter below.
                if (getter != null) getM.InvokeInfo = new UsrInvokeInfo(getter);
                if (setter != null) setM.InvokeInfo = new UsrInvokeInfo(setter);
            }
            
            ExpMetaStorage meta;
            // Export metadata is attached only to the getter, since exports are resolved only on
            // the zero-parameter method.
            getM.ImpExpStorages = ComponentTools.GetExports(p as CodeElement, out meta);
            getM.MetaStorage = meta;
            setM.ImpExpStorages = ComponentTools.GetImports(p as CodeElement);
                      
            if (setter != null) Setter = (IMethodDefinition)setM;
            if (getter != null) Getter = (IMethodDefinition)getM;

        }

        /// <summary>
        /// Stores the first call argument's instance under the data key and returns the Void
        /// instance, because a setter returns nothing.
        /// </summary>
        IInstance _defaultSetter(IExecInfo info, string dataField)
        {
            info.SetData(dataField, info.CallInfo.Arguments[0].Instance);

            return info.InstanceCreator.Void;
        }

        /// <summary>
        /// Returns the value stored by the setter; the as cast gives null if the stored value is
        /// not an IInstance.
        /// </summary>
        IInstance _defaultGetter(IExecInfo info, string dataField)
        {
            return info.GetData(dataField) as IInstance;
        }

        /// <summary>
        /// A mutable definition filled in by the constructor. IsOverride is never set here, so it
        /// stays false, and IsConstructor is fixed to false.
        /// </summary>
        class PropertyMethod : IMethodDefinition, IImportExportProvider
        {

            public ImpExpStorage[] ImpExpStorages
            {
                get;
                set;
            }

            public string RawName
            {
                get;
                set;
            }

            public string ReturnType
            {
                get;
                set;
            }

            public bool IsStatic
            {
                get;
                set;
            }

            public bool IsVirtual
            {
                get;
                set;
            }

            public bool IsOverride
            {
                get;
                set;
            }

            public bool IsConstructor { get { return false; } }

            public IParameter[] Parameters
            {
                get;
                set;
            }

            public IInvokeInfo InvokeInfo
            {
                get;
                set;
            }

            public ExpMetaStorage MetaStorage
            {
                get;
                set;
            }

            public Access Access
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Describes the setter's implicit parameter: named "value", with no default and not out,
        /// ref or params; only its type varies.
        /// </summary>
        class PropertyParameter : IParameter
        {
            public string Name
            {
                get { return "value"; }
            }

            public string Type
            {
                get;
                set;
            }

            public IInvokeInfo DefaultValueInstructions
            {
                get { return null; }
            }

            public bool IsOutput
            {
                get { return false; }
            }

            public bool IsRef
            {
                get { return false; }
            }

            public bool IsParam
            {
                get { return false; }
            }
        }
    }
}
