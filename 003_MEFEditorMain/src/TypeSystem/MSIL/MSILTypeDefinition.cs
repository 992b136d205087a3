using MEFEditor.Main.ComponentModel;
using MEFEditor.Main.Tools;
using Mono.Cecil;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MEFEditor.ExtensionPoints;
using System.Text.RegularExpressions;
using IMemberDefinition = MEFEditor.ExtensionPoints.IMemberDefinition;

namespace MEFEditor.Main.TypeSystem.MSIL
{
    /// <summary>
    /// Implements the type definition from IL-DASM.
    /// </summary>
    internal class MSILTypeDefinition : ITypeDefinition, IImportExportProvider
    {
        /// <summary>
        /// A flag indicating that the type is component.
        /// </summary>
        public readonly bool IsComponent;
        /// <summary>
        /// Gets the list of methods.
        /// </summary>
        /// <value>
        /// The list of methods.
        /// </value>
        public IMethodDefinition[] MethodDefinitions
        {
            get;
            private set;
        }


        /// <summary>
        /// Gets the members.
        /// </summary>
        /// <value>
        /// The list of members.
        /// </value>
        public IMemberDefinition[] Members
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the array type names of all base types.
        /// </summary>
        /// <value> The base types.</value>
        public string[] BaseTypes
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the full name of the type as IL contains.
        /// </summary>
        /// <value> The name of the raw.</value>
        public string RawName
        {
            get;
            private set;
        }

        /// <summary>
        /// Get the alias - can be null if the type is not part of any pre-compiled module.
        /// </summary>
        /// <value> The alias.</value>
        public string Alias
        {
            get;
            private set;
        }

        /// <summary> Gets the dependencies - this item has no dependencies. </summary>
        /// <value> The dependencies.</value>
        public IDependency[] Dependencies
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// A collection of all import/export informations - has meaning only if IsComponent is true.
        /// </summary>
        /// <value>
        /// The imp export storages.
        /// </value>
        public ImpExpStorage[] ImpExpStorages
        {
            get;
            private set;
        }
        /// <summary>
        /// Gets the meta storage.
        /// </summary>
        /// <value>
        /// The meta storage.
        /// </value>
        public ExpMetaStorage MetaStorage
        {
            get;private set;
        }
        /// <summary>
        /// Initializes a new instance of the MSILTypeDefinition class.
        /// </summary>
        /// <param name="definition"> The definition.</param>
        /// <param name="componentTest"> if true, perform the test for ComponentTools.</param>
        /// <param name="dirty">Flag indicating that the getter of MethodBody has to be called directly.</param>
        public MSILTypeDefinition(TypeDefinition definition, bool componentTest, bool dirty)
        {
            // Base types list the base class first, when there is one, and then the interfaces in
            // declaration order.
            RawName = GetRawname(definition);
            Alias = null;
            List<string> b = new List<string>();
            if (definition.BaseType != null)
                b.Add(GetRawname(definition.BaseType));
            TypeReference f;
            using (var x = definition.Interfaces.GetEnumerator())
            {
                while (x.MoveNext())
                {
                    f = x.Current;
                    b.Add(GetRawname(f));
                }
            }
            BaseTypes = b.ToArray();
            List<IMethodDefinition> a = new List<IMethodDefinition>();
            MethodDefinition c;
            using (var x = definition.Methods.GetEnumerator())
            {
                while (x.MoveNext())
                {
                    c = x.Current;
                    // The dirty flag is passed on to each method, which decides whether the method
                    // body getter is read directly.
                    MSILMethodDefinition ay = new MSILMethodDefinition(c,dirty);
                    a.Add(ay);
                }
            }
            if (componentTest)
            {
                ExpMetaStorage m;
                // The type-level exports are read first. Any self export is enough to make the
                // type a component.
                ImpExpStorages = ComponentTools.GetSelfExports(definition,out m).ToArray();
                MetaStorage = m;
                if (ImpExpStorages.Length > 0)
                    IsComponent = true;
            }
            FieldDefinition e;
            MSILMemberDefinition t;
            List<IMemberDefinition> g = new List<IMemberDefinition>();
            using (var x = definition.Fields.GetEnumerator())
            {
                while (x.MoveNext())
                {
                    e = x.Current;
                    t = new MSILMemberDefinition(e, componentTest);
                    g.Add(t);
                    // After the type is known to be a component, or when component testing is off,
                    // fields are still wrapped but no longer checked for imports or exports.
                    if (IsComponent || !componentTest)
                        continue;
                    if (t.ImpExpStorages.Length > 0)
                        IsComponent = true;
                }
            }
            Members = g.ToArray();
            MethodDefinitions = a.ToArray();
        }
        /// <summary>
        /// Gets the rawname of the item.
        /// </summary>
        /// <param name="reference"> The reference.</param>
        /// <returns> The raw name. </returns>
        public static string GetRawname(TypeReference reference)
        {
            // A non-generic name only loses its arity suffixes, for example "List`1" becomes
            // "List", and nested generic markers go too.
            string ret = reference.FullName;
            if (!reference.HasGenericParameters)
                return GenericEscape.Replace(ret, "");
            StringBuilder rb = new StringBuilder();
            // For a generic definition the arity suffixes are removed and the parameter list is
            // appended. For example "Dictionary`2" with parameters TKey and TValue gives
            // "Dictionary<TKey,TValue>", and "Outer`1/Inner`1", which repeats the parameter T of
            // Outer before its own U, gives "Outer/Inner<T,U>" as references to it are named.
            rb.Append(GenericEscape.Replace(ret, ""));
            rb.Append('<');
            foreach (var gp in reference.GenericParameters)
            {
                rb.Append(GetRawname(gp));
                rb.Append(',');
            }
            // This overwrites the trailing comma with the closing bracket. The generic branch
            // always adds at least one parameter, so a comma is there.
            rb[rb.Length - 1] = '>';
            return rb.ToString();
        }
        /// <summary>
        /// To perform the preload routines for this object.
        /// </summary>
        /// <param name="reporter">The reporter.</param>
        /// <param name="assembly"> The assembly.</param>
        /// <returns>True to continue in preloading treee, false if not..</returns>
        public bool PreloadRoutines(ITypeLoadingConnector reporter, IAssembly assembly)
        {
            return true;
        }


        /// <summary>
        /// Direct loading into the assembly - it is valid only in case of situation when
        /// the chache handling is valid.
        /// </summary>
        /// <param name="info">A structure describing the context.</param>
        /// <param name="data">The data used for the loading.</param>
        public void DirectLoad(IExecInfo info, object data)
        {
            throw new NotSupportedException("direct loading is not supported in MSIL Type definition");
        }

        /// <summary>
        /// Determines whether this instance can load the object from object specified.
        /// </summary>
        /// <param name="data"> The data.</param>
        /// <returns>True if yes, false if not.</returns>
        public bool CanLoadFrom(object data)
        {
            return false;
        }

        public static readonly Regex GenericEscape = new Regex(@"`[\d]+", RegexOptions.Compiled);
    }
}
