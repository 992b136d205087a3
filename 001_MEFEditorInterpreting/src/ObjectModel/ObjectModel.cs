/*
 * Provides native definitions of core runtime types for the interpreter: object, void, null,
 * multi-dimensional arrays and proxies. Each class sets its raw type name and, where it has
 * behavior, builds native routines and registers them by method name. Arrays and proxies keep
 * their real content in a data field on the instance. CanLoadFrom tells which raw data a
 * definition accepts, and DirectLoad stores that data; the array constructor and initializer both
 * go through DirectLoad. Array element access reads the field back and checks indexes against the
 * stored dimension lengths.
 */
using MEFEditor.Analysis;
using MEFEditor.ExtensionPoints;
using MEFEditor.Main;
using MEFEditor.Main.ObjectModel;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace MEFEditor.Interpreting.ObjectModel
{
    /// <summary>
    /// It's type's definition that have same name with IAssemblyResource.Void
    /// </summary>
    [Export(typeof(ITypeDefinition))]
    internal class VoidDefinition : RuntimeTypeDefinition
    {
        public VoidDefinition()
        {
            this._rawName = "System.Void";
            // The alias is the C# keyword spelling of the same type.
            this._alias = "void";
        }

        public override bool PreloadRoutines(ITypeLoadingConnector connector, IAssembly runtime)
        {
            return true;
        }
    }

    [Export(typeof(ITypeDefinition))]
    internal class ArrayDefinition : RuntimeTypeDefinition
    {
        public ArrayDefinition()
        {
            // The raw name carries two generic parameters: the element Type and the Rank. Rank is
            // later read back as text and parsed, so a two-dimensional array must carry "2".
            _rawName = typeof(Array).FullName + "<Type,Rank>";
            _interfaces = new string[] { "System.Collections.Generic.IEnumerable<Type>" };

            var ctor = Create(_ctor, RawName, typeof(int).FullName);
            ctor.IsConstructor = true;
            ctor.SetParametric();
            // Element getter and setter are typed with the generic parameter name "Type" and not
            // with a concrete element type.
            var get_item = Create(_getItem, "Type", typeof(int).FullName);
            get_item.SetParametric();
            var set_item = Create(_setItem, "Type", "Type", typeof(int).FullName);
            set_item.SetParametric();
            var init = Create(_initializer, _rawName, typeof(object).FullName);
            init.SetParametric();
            AddMethod("Array", ctor);
            AddMethod("get_Item", get_item);
            AddMethod("set_Item", set_item);
            AddMethod("op_Initializer", init);
        }

        /// <summary>
        /// Builds the array from an initializer list, with every argument becoming an element in
        /// order. The result passes through DirectLoad, so the rank check applies to whatever
        /// FromEnumerable produces.
        /// </summary>
        internal IInstance _initializer(IExecInfo info)
        {
            var arg = info.CallInfo.Arguments;
            List<IInstance> members = new List<IInstance>();
            foreach (var item in arg)
                members.Add(item.Instance);
            var dData = ArrayDirectLoad.FromEnumerable(members);
            DirectLoad(info, dData);
            return info.This;
        }
        /// <summary>
        /// Example: a rank-2 array created with lengths 3 and 4 parses Rank to 2, must receive
        /// exactly two arguments, and gets DimensionLengths [3, 4]. A non-numeric Rank or a
        /// different argument count throws. Each argument Value is unboxed as int, so a non-int
        /// value throws InvalidCastException.
        /// </summary>
        internal IInstance _ctor(IExecInfo info)
        {
            var load = new ArrayDirectLoad();
            int dim;
            string Rank = info.This.CreationType.Generic("Rank");
            if (!int.TryParse(Rank, out dim))
                throw new InterpretingException(string.Format("Specified rank '{0}' is invalid",Rank), null);
            var argv = info.CallInfo.Arguments;
            if (argv.Length != dim)
                throw new InterpretingException("Given ranges are incompatible with Rank", null);
            int[] ranges = new int[dim];
            for (int i = 0; i < argv.Length; ++i)
                ranges[i] = (int)argv[i].Instance.Value;
            load.DimensionLengths = ranges;
            DirectLoad(info, load);
            return info.This;
        }
        /// <summary>
        /// Every argument is one index, e.g. a[1, 2] gives [1, 2]. MatchRange compares the indexes
        /// with the stored lengths before GetItem, and an out-of-range access becomes an
        /// InterpretingException.
        /// </summary>
        internal IInstance _getItem(IExecInfo info)
        {
            var argv = info.CallInfo.Arguments;
            List<int> index = new List<int>();
            foreach(var arg in argv)
            {
                index.Add((int)(arg.Instance.Value));
            }
            var data = getArrayData(info);
            var indexV = index.ToArray();
            if (!ArrayDirectLoad.MatchRange(indexV, data.DimensionLengths))
                throw new InterpretingException("Out of range exception in get_Item", null);
            return data.GetItem(indexV);
        }
        /// <summary>
        /// The first argument is the value to store and the rest are indexes, e.g. a[1, 2] = x
        /// arrives as (x, 1, 2) and gives index [1, 2]. The null test is what separates the first
        /// argument from the rest.
        /// </summary>
        internal IInstance _setItem(IExecInfo info)
        {
            var argv = info.CallInfo.Arguments;
            List<int> index = new List<int>();
            IInstance setValue = null;
            foreach (var arg in argv)
            {
                if (setValue == null)
                    setValue = arg.Instance;
                else
                    index.Add((int)arg.Instance.Value);
            }
            var data = getArrayData(info);
            var indexV = index.ToArray();
            if (!ArrayDirectLoad.MatchRange(indexV, data.DimensionLengths))
                throw new InterpretingException("Out of range exception in set_Item", null);
            data.SetItem(setValue, indexV);
            return info.InstanceCreator.Void;
        }
        /// <summary>
        /// Reads back the array content stored by DirectLoad. The as-cast gives null when nothing
        /// of that kind is stored.
        /// </summary>
        private IArrayDefinition getArrayData(IExecInfo info)
        {
            return info.GetData(".mefeditor.wrappedValue-dataField") as IArrayDefinition;
        }

        public override bool CanLoadFrom(object data)
        {
            return data is IArrayDefinition;
        }

        /// <summary>
        /// Accepts the data only if its number of dimensions equals the instance's Rank, compared
        /// as text. For example, three lengths match only Rank "3". The data is then stored as the
        /// instance's array content.
        /// </summary>
        public override void DirectLoad(IExecInfo info, object data)
        {
            var load = data as IArrayDefinition;
            if (load.DimensionLengths.Length.ToString() != info.This.CreationType.Generic("Rank"))
                throw new InterpretingException("Incorrect IArrayDefinition.DimensionLength in DirectLoad", null);
            info.SetData(".mefeditor.wrappedValue-dataField", data);
        }

        public override bool PreloadRoutines(ITypeLoadingConnector connector, IAssembly runtime)
        {
            return true;
        }
    }

    [Export(typeof(ITypeDefinition))]
    internal class ProxyDefinition : RuntimeTypeDefinition
    {
        public ProxyDefinition()
        {
            _rawName = "System.Proxy<Type>";
        }

        public override bool CanLoadFrom(object data)
        {
            // Only ProxyMethodCall data can be loaded into a proxy instance.
            return data is ProxyMethodCall;
        }

        public override void DirectLoad(IExecInfo info, object data)
        {
            var creationType = info.This.CreationType;
            var genericType = creationType.Generic(0);
            // The call is wrapped in a ProxyProtocol and stored under the proxy data key on the
            // instance.
            var protocol = new ProxyProtocol((IType)null, data as ProxyMethodCall);
            info.SetData(".mefeditor.proxyProtocol-dataField", protocol);
        }

        public override bool PreloadRoutines(ITypeLoadingConnector connector, IAssembly runtime)
        {
            return true;
        }
    }

    /// <summary>
    /// Defining what is 'objcet'.
    /// Interpreter should provide this.
    /// </summary>
    [Export(typeof(ITypeDefinition))]
    internal class ObjectDefinition : RuntimeTypeDefinition
    {
        public ObjectDefinition()
        {
            _rawName = typeof(object).FullName;
            _alias = "object";
            _isStatic = false;
            _baseType = null;
            NativeInvokeInfo equals = new NativeInvokeInfo(_equals, typeof(bool).FullName, this._rawName);
            NativeInvokeInfo toString = new NativeInvokeInfo(_toString, typeof(string).FullName);
            NativeInvokeInfo GetHashCode = new NativeInvokeInfo(_getHashCode, typeof(int).FullName);
            NativeInvokeInfo getType = new NativeInvokeInfo(_getType, typeof(Type).FullName);
            NativeInvokeInfo ctor = new NativeInvokeInfo(_construct, this._rawName);
            ctor.IsConstructor = true;
            // These names are used for method lookup.
            _methodDefinitions = new IMethodDefinition[]
            {
                new NativeMethodDefinition("Object",ctor, false),
                new NativeMethodDefinition("Equals", equals, true),
                new NativeMethodDefinition("ToString", toString, true),
                new NativeMethodDefinition("GetHashCode", GetHashCode, true),
                new NativeMethodDefinition("GetType",getType, false)
            };
        }

        /// <summary>
        /// Gives each constructed object a fresh CLR object as its value, so each instance gets its
        /// own backing value.
        /// </summary>
        internal IInstance _construct(IExecInfo info)
        {
            info.SetData(".mefeditor.value-dataField", new object());
            return info.This;
        }

        internal IInstance _equals(IExecInfo info)
        {
            // Equality is decided by IInstance.Equals between this instance and the argument
            // instance, and the bool is then wrapped as an interpreted value.
            bool r = info.This.Equals(info.CallInfo.Arguments[0].Instance);
            return createInstance(info, r);
        }

        internal IInstance _toString(IExecInfo info)
        {
            // The text is the type's full name, e.g. "System.Object" for a plain object.
            string r = info.This.Type.FullName;
            return createInstance(info, r);
        }

        internal IInstance _getHashCode(IExecInfo info)
        {
            // The hash is taken from the IInstance object itself and not from any stored value.
            int hash = info.This.GetHashCode();
            return createInstance(info, hash);
        }

        internal IInstance _getType(IExecInfo info)
        {
            // Builds an interpreted System.Type instance from the full name of this instance's
            // type.
            return info.InstanceCreator.CreateInstance(typeof(Type).FullName, info.This.Type.FullName);
        }

        public override bool PreloadRoutines(ITypeLoadingConnector connector, IAssembly runtime)
        {
            return true;
        }
    }

    [Export(typeof(ITypeDefinition))]
    internal class NullDefinition : RuntimeTypeDefinition
    {
        public NullDefinition()
        {
            this._rawName = "System.Null";
        }

        public override bool PreloadRoutines(ITypeLoadingConnector connector, IAssembly runtime)
        {
            return true;
        }
    }
}
