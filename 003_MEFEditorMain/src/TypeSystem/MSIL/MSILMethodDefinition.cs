/*
 * Builds a method description from a Mono.Cecil MethodDefinition: the name, the return type's raw
 * name, the static, virtual and constructor flags, one parameter wrapper per Cecil parameter, and
 * an access level. A dirty method gets an invoke info built without the Cecil method. IsOverride
 * and CompositionPointArguments are not assigned anywhere in the class, so they stay false and
 * null, and AvailableNamespaces always returns null.
 */
using System.Collections.Generic;
using System.Linq;
using Mono.Cecil;
using MEFEditor.ExtensionPoints;
using MEFEditor.Main.TypeSystem;

namespace MEFEditor.Main.TypeSystem.MSIL
{
    class MSILMethodDefinition : IMethodDefinition
    {
        public MSILMethodDefinition(MethodDefinition methodDef, bool dirty)
        {
            RawName = methodDef.Name;
            ReturnType = MSILTypeDefinition.GetRawname(methodDef.ReturnType);
            IsStatic = methodDef.IsStatic;
            IsVirtual = methodDef.IsVirtual;
            IsConstructor = methodDef.IsConstructor;

            // A dirty method's invoke info is made without the Cecil method body.
            if (dirty)
                InvokeInfo = new MSILInvokeInfo();
            else
                InvokeInfo = new MSILInvokeInfo(methodDef);

            List<MSILParameter> parameters = new List<MSILParameter>();
            foreach (ParameterDefinition par in methodDef.Parameters)
            {
                parameters.Add(new MSILParameter(par));
            }
            Parameters = parameters.ToArray();


            // The checks run in order, so a later true flag overwrites an earlier one; a method
            // matching none (private protected) keeps the default Access value.
            if (methodDef.IsPublic)
                Access = Access.Public;

            if (methodDef.IsPrivate)
                Access = Access.Private;

            if (methodDef.IsAssembly)
                Access = Access.Internal;

            // For example, a protected internal method sets IsFamilyOrAssembly and so ends as
            // Protected.
            if (methodDef.IsFamily || methodDef.IsFamilyOrAssembly)
                Access = Access.Protected;

        }

        public string RawName { get; private set; }

        public string ReturnType { get; private set; }

        public IArgumentInfo[] CompositionPointArguments { get; private set; }

        public bool IsStatic { get; private set; }

        public bool IsVirtual { get; private set; }

        public bool IsOverride { get; private set; }

        public bool IsConstructor { get; private set; }

        public IParameter[] Parameters { get; private set; }

        public IInvokeInfo InvokeInfo { get; private set; }

        /// <summary>
        /// Always null; this definition supplies no namespaces.
        /// </summary>
        public string[] AvailableNamespaces { get { return null; } }

        public Access Access { get; private set; }

    }
}
