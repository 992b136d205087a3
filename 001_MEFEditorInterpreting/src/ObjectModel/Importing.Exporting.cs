/*
 * Defines how the interpreter runs the constructors and property setters of the MEF attributes
 * Import, ImportMany, Export, ExportMetadata and CompositionPoint when analyzed code applies them.
 * Each definition names its attribute type, builds native routines and registers them as
 * constructor overloads. The routines record the attribute's arguments as named data (Contract,
 * AllowDefault, Key, Arguments and so on) on the instance being built. ImpExpAttrUtils holds the
 * contract-recording constructors and the setter factory shared by the import and export
 * definitions. ImportMany wraps those constructors and adds its own defaults after them.
 */
using MEFEditor.ExtensionPoints;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace MEFEditor.Interpreting.ObjectModel
{
    static class ImpExpAttrUtils
    {
        /// <summary>
        /// Parameterless attribute form: Contract is stored as null, and the instance under
        /// construction is returned as the constructor's result.
        /// </summary>
        public static IInstance _noParamCtor(IExecInfo info)
        {
            info.SetData("Contract", null);
            return info.This;
        }
        /// <summary>
        /// Type form, e.g. [Import(typeof(IFoo))]: the argument is an interpreted Type instance, so
        /// the contract comes from its "Fullname" data and not from its Value. If that data is not
        /// a string, the as-cast gives null and Contract is null.
        /// </summary>
        public static IInstance _typeContractCtor(IExecInfo info)
        {
            var argInstance = info.CallInfo.Arguments[0].Instance;
            var type = argInstance.GetData("Fullname") as string;
            info.SetData("Contract", type);
            return info.This;
        }

        /// <summary>
        /// String form, e.g. [Import("name")]: the argument's raw Value is stored as Contract
        /// unchanged.
        /// </summary>
        public static IInstance _stringContractCtor(IExecInfo info)
        {
            var argInstance = info.CallInfo.Arguments[0].Instance;
            info.SetData("Contract", argInstance.Value);
            return info.This;
        }

        /// <summary>
        /// Adds the named-property setters an import attribute accepts. AllowDefault is skipped for
        /// ImportMany, whose constructors preset AllowDefault to true in manyInit instead.
        /// </summary>
        internal static void SetImportMembers(RuntimeTypeDefinition importDef)
        {
            string boolDef = typeof(bool).FullName;
            string creDef = typeof(CreationPolicy).FullName;
            if (importDef.RawName != typeof(ImportManyAttribute).FullName)
                AddDefaultSetter("AllowDefault", boolDef, importDef);
            AddDefaultSetter("AllowRecomposition", boolDef, importDef);
            AddDefaultSetter("RequiredCreationPolicy", creDef, importDef);
        }

        /// <summary>
        /// Builds a native routine typed with setterType and registers it as "set_" + setterName,
        /// e.g. "set_AllowRecomposition".
        /// </summary>
        public static void AddDefaultSetter(string setterName, string setterType, RuntimeTypeDefinition def)
        {
            NativeInvokeInfo setter;
            // The lambda captures setterName, so each registered setter writes to its own data
            // key.
            setter = def.Create(i => _setterInstructions(i, setterName),
                    setterType, setterType);
            def.AddMethod("set_" + setterName, setter);
        }

        /// <summary>
        /// Stores the single argument's Value under the property's name, e.g.
        /// set_AllowRecomposition(true) stores true under "AllowRecomposition". It then returns
        /// Void because a setter has no result.
        /// </summary>
        private static IInstance _setterInstructions(IExecInfo info, string setterName)
        {
            IInstance arg = info.CallInfo.Arguments[0].Instance;
            info.SetData(setterName, arg.Value);
            return info.InstanceCreator.Void;
        }
    }


    [Export(typeof(ITypeDefinition))]
    internal class CompositionPointAttributeDefinition : RuntimeTypeDefinition
    {
        public CompositionPointAttributeDefinition()
        {
            _rawName = typeof(CompositionPointAttribute).FullName;
            var ctor = Create(_ctor, _rawName, typeof(object).FullName);
            ctor.IsConstructor = true;
            ctor.SetParametric();
            AddMethod("CompositionPoint",ctor);
        }

        /// <summary>
        /// Keeps every argument instance, in call order, as an array under "Arguments". A call
        /// without arguments stores an empty array.
        /// </summary>
        internal IInstance _ctor(IExecInfo info)
        {
            List<IInstance> args = new List<IInstance>();
            foreach (var a in info.CallInfo.Arguments)
                args.Add(a.Instance);
            info.SetData("Arguments", args.ToArray());
            return info.This;
        }

        public override bool PreloadRoutines(ITypeLoadingConnector connector, IAssembly runtime)
        {
            return true;
        }
    }

    [Export(typeof(ITypeDefinition))]
    internal class ImportAttributeDefinition : RuntimeTypeDefinition
    {
        public ImportAttributeDefinition()
        {
            _rawName = typeof(ImportAttribute).FullName;
            var ctor = Create(ImpExpAttrUtils._noParamCtor, _rawName);
            ctor.IsConstructor = true;
            var typeCtor = Create(ImpExpAttrUtils._typeContractCtor, _rawName, typeof(Type).FullName);

            typeCtor.IsConstructor = true;
            var stringCtor = Create(ImpExpAttrUtils._stringContractCtor, _rawName, typeof(string).FullName);

            stringCtor.IsConstructor = true;
            // Three overloads share the name "Import" and differ only by parameter list: none,
            // Type or string.
            AddMethod("Import", ctor);
            AddMethod("Import", typeCtor);
            AddMethod("Import", stringCtor);

            // Setters are added after the constructors. This raw name is not ImportMany's, so this
            // definition also gets the AllowDefault setter.
            ImpExpAttrUtils.SetImportMembers(this);
        }

        public override bool PreloadRoutines(ITypeLoadingConnector connector, IAssembly runtime)
        {
            return true;
        }
    }

    [Export(typeof(ITypeDefinition))]
    internal class ImportManyAttributeDefinition : RuntimeTypeDefinition
    {
        public ImportManyAttributeDefinition()
        {
            _rawName = typeof(ImportManyAttribute).FullName;
            var ctor = Create(_noParamCtor, _rawName);
            ctor.IsConstructor = true;
            var typeCtor = Create(_typeContractCtor, _rawName, typeof(Type).FullName);
            typeCtor.IsConstructor = true;
            var stringCtor = Create(_stringContractCtor, _rawName, typeof(string).FullName);
            stringCtor.IsConstructor = true;
            AddMethod("ImportMany", ctor);
            AddMethod("ImportMany", typeCtor);
            AddMethod("ImportMany", stringCtor);
            ImpExpAttrUtils.SetImportMembers(this);
        }

        /// <summary>
        /// Each ImportMany constructor first records the contract through the shared routine and
        /// then applies manyInit. The two steps write different keys, so their order does not
        /// change the result.
        /// </summary>
        internal IInstance _noParamCtor(IExecInfo info)
        {
            ImpExpAttrUtils._noParamCtor(info);
            manyInit(info);
            return info.This;
        }
        internal IInstance _typeContractCtor(IExecInfo info)
        {
            ImpExpAttrUtils._typeContractCtor(info);
            manyInit(info);
            return info.This;
        }

        internal IInstance _stringContractCtor(IExecInfo info)
        {
            ImpExpAttrUtils._stringContractCtor(info);
            manyInit(info);
            return info.This;
        }

        /// <summary>
        /// Presets for collection imports: AllowDefault and AllowMany are true, and
        /// AllowRecomposition is false. AllowRecomposition can still be overwritten through its
        /// set_ routine added in the constructor, while AllowDefault gets no setter on this
        /// definition.
        /// </summary>
        private void manyInit(IExecInfo info)
        {
            info.SetData("AllowDefault", true);
            info.SetData("AllowMany", true);
            info.SetData("AllowRecomposition", false);
        }

        public override bool PreloadRoutines(ITypeLoadingConnector connector, IAssembly runtime)
        {
            return true;
        }
    }

    [Export(typeof(ITypeDefinition))]
    internal class ExportAttributeDefinition : RuntimeTypeDefinition
    {
        public ExportAttributeDefinition()
        {
            _rawName = typeof(ExportAttribute).FullName;
            var ctor = new NativeInvokeInfo(ImpExpAttrUtils._noParamCtor, _rawName);
            ctor.IsConstructor = true;
            var typeCtor = new NativeInvokeInfo(ImpExpAttrUtils._typeContractCtor, _rawName, typeof(Type).FullName);
            typeCtor.IsConstructor = true;
            var stringCtor = new NativeInvokeInfo(ImpExpAttrUtils._stringContractCtor, _rawName, typeof(string).FullName);
            stringCtor.IsConstructor = true;
            // The three Export overloads are placed in _methodDefinitions directly rather than
            // through AddMethod. Unlike the import definitions, no property setters are added.
            _methodDefinitions = new IMethodDefinition[]
            {
                new NativeMethodDefinition("Export",ctor),
                new NativeMethodDefinition("Export",typeCtor),
                new NativeMethodDefinition("Export",stringCtor)
            };
        }

        public override bool PreloadRoutines(ITypeLoadingConnector connector, IAssembly runtime)
        {
            return true;
        }
    }

    [Export(typeof(ITypeDefinition))]
    internal class ExportMetadataAttributeDefinition : RuntimeTypeDefinition
    {
        public ExportMetadataAttributeDefinition()
        {
            _rawName = typeof(ExportMetadataAttribute).FullName;
            // The constructor takes a string key and an object value, as in ExportMetadata(name,
            // value).
            var ctor = Create(_ctor, _rawName, "System.String", "System.Object");
            ctor.IsConstructor = true;
            ImpExpAttrUtils.AddDefaultSetter(IsMultipleProperty, "System.Boolean", this);
            AddMethod("ExportMetadata", ctor);
        }

        internal IInstance _ctor(IExecInfo info)
        {
            var args = info.CallInfo.Arguments;
            // The key is unwrapped to its raw Value, while the value is kept as the interpreted
            // instance itself. IsMultiple defaults to false until set_IsMultiple overwrites it.
            info.SetData(KeyProperty, args[0].Instance.Value);
            info.SetData(ValueProperty, args[1].Instance);
            info.SetData(IsMultipleProperty, false);
            return info.This;
        }

        public override bool PreloadRoutines(ITypeLoadingConnector connector, IAssembly runtime)
        {
            return true;
        }
        /// <summary>
        /// Data keys that the constructor and the set_IsMultiple setter write to.
        /// </summary>
        public const string KeyProperty = "Key";
        public const string ValueProperty = "Value";
        public const string IsMultipleProperty = "IsMultiple";
    }
}
