/*
 * Builds a method description from an EnvDTE code function read from source code. The constructor
 * first runs Initialize, which copies the flags (static, constructor, virtual, override, access),
 * the name, the return type, the invoke info and the parameters from the function. It then asks
 * ComponentTools for the function's composition data and keeps its importing constructor and
 * composition point. InvokeInfo is the one property with a public setter, so an owning type can
 * replace it after construction.
 */
using MEFEditor.ExtensionPoints;
using MEFEditor.Main.ComponentModel;
using MEFEditor.Main.Tools;
using MEFEditor.Main.TypeSystem.Internals;
using MEFEditor.Main.TypeSystem.Primitives;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MEFEditor.Main.TypeSystem.UsrDefinitions
{
	/// <summary>
	/// Represents method defined in source code
	/// </summary>
	internal class UsrMethodDefinition : IMethodDefinition, ICompositionProvider, IImportExportProvider, IInvokeSettableDefinition
	{
        #region Constructor
        /// <summary>
        /// Creates method definition from given code function
        /// </summary>
        /// <param name="function">function that is defining this method</param>
        public UsrMethodDefinition(EnvDTE.CodeFunction function)
        {
            // Initialize must finish first: an unresolvable return type throws
            // UnresolvedTypeException here, so no composition lookup is done for such a function.
            Initialize(function);

            var provider = ComponentTools.GetCompositionProvider(function);
            ImportingCtor = provider.ImportingCtor;
            CompositionPoint = provider.CompositionPoint;
        }
        #endregion

        #region IMethodDefinition implementation
        /// <summary>
        /// Gets whether function is static
        /// </summary>
        public bool IsStatic
        {
            get;
            private set;
        }

        public bool IsVirtual
        {
            get;
            private set;
        }

        public bool IsOverride
        {
            get;
            private set;
        }
        /// <summary>
        /// Gets raw name of function
        /// EX: Add
        /// </summary>
        public string RawName
        {
            get;
            private set;
        }

        public string ReturnType
        {
            get;
            private set;
        }

        public IParameter[] Parameters
        {
            get;
            private set;
        }

        /// <summary>
        /// Public setter through IInvokeSettableDefinition, which UsrTypeDefinition uses to wrap
        /// constructor invoke info with field initializers.
        /// </summary>
        public IInvokeInfo InvokeInfo
        {
            get;
            set;
        }

        public bool IsConstructor
        {
            get;
            private set;
        }

        public CompPointStorage CompositionPoint
        {
            get;
            private set;
        }

        public ImportingCtorStorage ImportingCtor
        {
            get;
            private set;
        }
        #endregion
        #region IImportExportProvider impl
        public ImpExpStorage[] ImpExpStorages
        {
            get;
            private set;
        }

        public ExpMetaStorage MetaStorage
        {
            get;
            private set;
        }
        #endregion
        #region private methods
        private void Initialize(EnvDTE.CodeFunction function)
        {
            // For operators this name is replaced just below by the operator name from
            // LanguageTools.
            RawName = getRawName(function.FullName);

            IsStatic = function.IsShared;
            IsConstructor = function.FunctionKind == EnvDTE.vsCMFunction.vsCMFunctionConstructor;            
            IsVirtual = function.CanOverride;
            Access = LanguageTools.GetAccess(function.Access);
            // Set the name of operator so IViewDef can work it
            if (function.FunctionKind == EnvDTE.vsCMFunction.vsCMFunctionOperator)
                RawName = LanguageTools.GetOperatorName(function);
            // IsOverride is only read from CodeFunction2; for a plain CodeFunction it stays false.
            var function2 = function as EnvDTE80.CodeFunction2;
            if (function2 != null)
                IsOverride = function2.OverrideKind.HasFlag(EnvDTE80.vsCMOverrideKind.vsCMOverrideKindOverride);

            // A null result means the type could not be resolved, which aborts creation of the
            // whole definition.
            ReturnType = (function as EnvDTE.CodeElement).ResolveType();
            if (ReturnType == null)
                throw new UnresolvedTypeException("function " + RawName);
            
            // Functions that must be implemented (abstract or interface members) get no invoke
            // info, so InvokeInfo stays null for them.
            if (!function.MustImplement)
                InvokeInfo = new UsrInvokeInfo(function as EnvDTE.CodeElement);

            // Parameters keep the order in which the code model lists them.
            var pList = new List<IParameter>();
            foreach (EnvDTE.CodeParameter param in function.Parameters)
            {
                pList.Add(new InternalParameter(param));
            }
            Parameters = pList.ToArray();
        }
        /// <summary>
        /// Gets raw name from FullName property
        /// EX: Math.Add -> Add
        /// </summary>
        /// <param name="fullname">Function full name</param>
        private string getRawName(string fullname)
        {
            // With no dot LastIndexOf gives -1 and Substring(0) returns the whole name, e.g. "Add"
            // stays "Add".
            int lastDot = fullname.LastIndexOf('.');
            return fullname.Substring(lastDot + 1);
        }
        #endregion

        /// <summary>
        ///  Gets access of the method
        /// </summary>
        public MEFEditor.ExtensionPoints.Access Access
        {
            get;
            private set;
        }
    }
}
