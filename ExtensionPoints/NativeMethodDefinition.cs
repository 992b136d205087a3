namespace MEFEditor.ExtensionPoints
{
    /// <summary>
    /// Definition of a native method, made of a name and its <see cref="NativeInvokeInfo"/>.
    /// </summary>
    public class NativeMethodDefinition : IMethodDefinition
    {
        private readonly NativeInvokeInfo _invokeInfo;

        /// <summary>
        /// Creates the definition.
        /// </summary>
        /// <param name="name">Name of the method (the type's simple name for constructors).</param>
        /// <param name="invokeInfo">Instructions and signature of the method.</param>
        /// <param name="keepOwnerReference">
        /// True for a virtual method: calls are dispatched to the owner's (the instance's creation
        /// type's) implementation, so it overrides and can be overridden.
        /// </param>
        public NativeMethodDefinition(string name, NativeInvokeInfo invokeInfo, bool keepOwnerReference = false)
        {
            RawName = name;
            _invokeInfo = invokeInfo;
            IsVirtual = keepOwnerReference;
        }

        /// <summary>Name of the method.</summary>
        public string RawName { get; private set; }

        /// <summary>Return type of the method.</summary>
        public string ReturnType
        {
            get { return _invokeInfo.ReturnType; }
        }

        private bool? _isStatic;

        /// <summary>Whether the method is static; by default as its <see cref="NativeInvokeInfo"/> says.</summary>
        public bool IsStatic
        {
            get { return _isStatic ?? _invokeInfo.IsStatic; }
            protected set { _isStatic = value; }
        }

        /// <summary>Whether the method is virtual.</summary>
        public bool IsVirtual { get; private set; }

        /// <summary>Whether the method is a constructor.</summary>
        public bool IsConstructor
        {
            get { return _invokeInfo.IsConstructor; }
        }

        /// <summary>Parameters of the method.</summary>
        public IParameter[] Parameters
        {
            get { return _invokeInfo.Parameters; }
        }

        /// <summary>The native instructions.</summary>
        public IInvokeInfo InvokeInfo
        {
            get { return _invokeInfo; }
        }

        /// <summary>Native methods are public.</summary>
        public Access Access
        {
            get { return Access.Public; }
        }
    }
}
