using System;
using System.Collections.Generic;

namespace MEFEditor.ExtensionPoints
{
    /// <summary>
    /// Base of the type definitions that the editor provides natively (object, string, the
    /// composition types...). A subclass sets the protected fields in its constructor and
    /// registers its methods, either with <see cref="Create"/> and <see cref="AddMethod"/> or by
    /// setting <see cref="_methodDefinitions"/>.
    /// </summary>
    public abstract class RuntimeTypeDefinition : ITypeDefinition
    {
        /// <summary>
        /// Data key of the CLR value behind <see cref="IInstance.Value"/>.
        /// </summary>
        private const string ValueDataField = ".mefeditor.value-dataField";

        /// <summary>Full name with generic parameter names.</summary>
        protected string _rawName;

        /// <summary>Language alias, or null.</summary>
        protected string _alias;

        /// <summary>Whether the type is static.</summary>
        protected bool _isStatic;

        /// <summary>Full name of the base type; null for none.</summary>
        protected string _baseType = "System.Object";

        /// <summary>Full names of the implemented interfaces, or null.</summary>
        protected string[] _interfaces;

        /// <summary>Method definitions set directly by the subclass, or null.</summary>
        protected IMethodDefinition[] _methodDefinitions;

        private readonly List<IMethodDefinition> _addedMethods = new List<IMethodDefinition>();

        /// <summary>Full name with generic parameter names.</summary>
        public string RawName
        {
            get { return _rawName; }
        }

        /// <summary>Language alias, or null.</summary>
        public string Alias
        {
            get { return _alias; }
        }

        /// <summary>
        /// <see cref="_methodDefinitions"/> followed by the methods added with <see cref="AddMethod"/>.
        /// </summary>
        public IMethodDefinition[] MethodDefinitions
        {
            get
            {
                var result = new List<IMethodDefinition>();
                if (_methodDefinitions != null)
                    result.AddRange(_methodDefinitions);
                result.AddRange(_addedMethods);
                return result.ToArray();
            }
        }

        /// <summary>Runtime types have no fields.</summary>
        public IMemberDefinition[] Members
        {
            get { return null; }
        }

        /// <summary>Runtime types depend on nothing.</summary>
        public IDependency[] Dependencies
        {
            get { return null; }
        }

        /// <summary>
        /// <see cref="_baseType"/> followed by <see cref="_interfaces"/>.
        /// </summary>
        public string[] BaseTypes
        {
            get
            {
                var result = new List<string>();
                if (_baseType != null)
                    result.Add(_baseType);
                if (_interfaces != null)
                    result.AddRange(_interfaces);
                return result.ToArray();
            }
        }

        /// <summary>
        /// Creates the instructions of a native method.
        /// </summary>
        /// <param name="routine">Body of the method.</param>
        /// <param name="returnType">Return type (full name, alias or generic parameter name).</param>
        /// <param name="parameterTypes">Types of the parameters, in order.</param>
        public NativeInvokeInfo Create(NativeInstructions routine, string returnType, params string[] parameterTypes)
        {
            return new NativeInvokeInfo(routine, returnType, parameterTypes);
        }

        /// <summary>
        /// Adds a method to the type; overloads share their name.
        /// </summary>
        /// <param name="name">Name of the method (the type's simple name for constructors).</param>
        /// <param name="invokeInfo">Instructions and signature of the method.</param>
        /// <param name="isVirtual">Whether the method is virtual.</param>
        public void AddMethod(string name, NativeInvokeInfo invokeInfo, bool isVirtual = false)
        {
            _addedMethods.Add(new NativeMethodDefinition(name, invokeInfo, isVirtual));
        }

        /// <summary>
        /// Creates an instance of the runtime type of <typeparamref name="T"/> holding the value.
        /// </summary>
        protected IInstance createInstance<T>(IExecInfo info, T value)
        {
            return info.InstanceCreator.CreateInstance(typeof(T).FullName, value);
        }

        /// <summary>
        /// Determines whether the runtime has a definition of <typeparamref name="T"/> that loads
        /// the value into the data field.
        /// </summary>
        /// <param name="value">Tested value.</param>
        /// <param name="connector">Connector of the loaded type.</param>
        /// <param name="dataField">Data key of the value; null for <c>.mefeditor.value-dataField</c>.</param>
        protected bool TestValueField<T>(T value, ITypeLoadingConnector connector, string dataField = null)
        {
            IInstance instance = connector.InstanceCreator.CreateInstance(typeof(T).FullName, value);
            if (instance == null)
                return false;
            return Equals(instance.GetData(dataField ?? ValueDataField), value);
        }

        /// <summary>
        /// Determines whether <see cref="DirectLoad"/> can load the value; false by default.
        /// </summary>
        public virtual bool CanLoadFrom(object data)
        {
            return false;
        }

        /// <summary>
        /// Loads a CLR value into <c>info.This</c>; types that can load values override it.
        /// </summary>
        public virtual void DirectLoad(IExecInfo info, object data)
        {
            throw new NotSupportedException(string.Format("Type {0} cannot be loaded from a value", _rawName));
        }

        /// <summary>
        /// Prepares the definition once its type is built.
        /// </summary>
        /// <returns>False when the type can't be used.</returns>
        public abstract bool PreloadRoutines(ITypeLoadingConnector connector, IAssembly runtime);
    }
}
