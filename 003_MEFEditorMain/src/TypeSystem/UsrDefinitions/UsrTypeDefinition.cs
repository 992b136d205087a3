/*
 * Builds a type definition from a code element parsed from source code (a type definition element
 * such as a class, interface or enum). The constructor validates the element, reads its self
 * exports and base types, then walks the children of every part of a partial class, or of the
 * element itself, sending functions, variables and properties into the method and member lists. It
 * also creates dependencies on the element or its parts that invalidate this definition. Last,
 * setInitializers adds implicit parameterless constructors and, when fields have default values,
 * wraps each constructor's invoke info so _initializer sets those fields. Enum fields become
 * static getter methods that return a cached instance holding the field's numeric value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MEFEditor.Main.ObjectModel;
using MEFEditor.Main.ObjectModel.Executing;
using MEFEditor.ExtensionPoints;
using MEFEditor.Main.DependencyHandling;
using MEFEditor.Main.ComponentModel;
using MEFEditor.Main.Tools;

namespace MEFEditor.Main.TypeSystem.UsrDefinitions
{
    /// <summary>
    /// Represents user-defined type that is not declared in assembly caches. This definition is created from
    /// CodeElement which is parsed from source code.
    /// </summary>
    internal class UsrTypeDefinition : ITypeDefinition, IImportExportProvider
    {
        #region Fields
        /// <summary>
        /// Field name paired with the instructions that compute its default value, in declaration
        /// order; _initializer runs them in this order.
        /// </summary>
        private List<KeyValuePair<string, IInvokeInfo>> _initInstructions = new List<KeyValuePair<string, IInvokeInfo>>();
        private EnvDTE.CodeElement _element;
        /// <summary>
        /// Cleared only by a non-static constructor, so a type with only a static constructor still
        /// gets an implicit instance one.
        /// </summary>
        private bool _noConstructor = true;
        private IMethodDefinition _paramLessCtor = null;
        private IMethodDefinition _paramLessStaticCtor = null;
        private List<IMethodDefinition> _methods = new List<IMethodDefinition>();
        private List<IMemberDefinition> _members = new List<IMemberDefinition>();
        /// <summary>
        /// Lets a later enum field initialized with an earlier field's name copy that field's
        /// value.
        /// </summary>
        private Dictionary<string, int> _enumFields = new Dictionary<string, int>();
        /// <summary>
        /// Value given to the next enum field; it is post-incremented after each field.
        /// </summary>
        private int _currEnumValue = 0;
        private bool _isEnum = false;
        #endregion
        #region Constructors
        /// <summary>
        /// Creates type definition from given code element
        /// </summary>
        /// <param name="element">Code element that will used to retrieve all members</param>
        public UsrTypeDefinition(EnvDTE.CodeElement element)
        {
            if (element == null) throw new ArgumentNullException("element");

            if (!element.IsTypeDefinition()) throw new NotSupportedException("given element is not supported for definition creation");

            ExpMetaStorage tmpStorage;
            ImpExpStorages = Tools.ComponentTools.GetSelfExports(element, out tmpStorage);
            MetaStorage = tmpStorage;

            _element = element;
            // Must be set before getBaseTypes and addChildren, which both branch on it.
            _isEnum = element.Kind == EnvDTE.vsCMElement.vsCMElementEnum;

            // RawName should contain generic information about current class
            RawName = _element.FullName;


            IsStatic = element.Shared();

            // Runs after _isEnum is known, so enums get System.Enum as their base.
            BaseTypes = getBaseTypes(element);

            // Cheking whether given type was partial
            
            if(element is EnvDTE80.CodeClass2 && 
                (element as EnvDTE80.CodeClass2).ClassKind == EnvDTE80.vsCMClassKind.vsCMClassKindPartialClass)
            {
                // Members of all parts are merged into one definition, and one dependency per part
                // lets a change in any part invalidate it.
                var dependencies = new List<IDependency>();

                foreach (EnvDTE.CodeClass part in (element as EnvDTE80.CodeClass2).Parts)
                {
                    addChildren(part.Children);
                    // Invalidator for self
                    dependencies.Add(DependencyManager.CreateDependency(element, "UsrTypeDefinition partial class invalidator", DependencyType.RequiredByPosition, part));
                }
                Dependencies = dependencies.ToArray();
            }
            else
            {
                // Retrieving best members
                addChildren(element.Children);

                // Invalidator for self
                Dependencies = new IDependency[] {
                DependencyManager.CreateDependency(element, "UsrTypeDefinition invalidator", DependencyType.RequiredByPosition, element)
            };
            }


            // After all settings are defined, setting default initializers for neccessary methods and value types
            setInitializers();

        }
        #endregion
        /// <summary>
        /// Only functions, variables and properties are taken; any other child kind is ignored.
        /// </summary>
        private void addChildren(EnvDTE.CodeElements children)
        {
            foreach (EnvDTE.CodeElement child in children)
            {
                switch (child.Kind)
                {
                    case EnvDTE.vsCMElement.vsCMElementFunction: addMethod(child); break;
                    case EnvDTE.vsCMElement.vsCMElementVariable:
                        // In an enum every variable is an enum constant, not an instance field.
                        if (_isEnum)
                            addEnumVariable(child);
                        else
                            addVariable(child);
                        break;
                    case EnvDTE.vsCMElement.vsCMElementProperty: addProperty(child); break;
                }
            }
        }
        /// <summary>
        /// Ancestors whose full name cannot be read are skipped rather than failing.
        /// </summary>
        private string[] getBaseTypes(EnvDTE.CodeElement element)
        {
            List<string> baseTypes = new List<string>();
            if (_isEnum)
                baseTypes.Add("System.Enum");
            else
            {
                var anc = element.Ancestors();
                if (anc != null)
                    foreach (var ancestor in anc)
                    {
                        var fullname = ancestor.SafeFullname();
                        if (fullname == null)
                            continue;
                        baseTypes.Add(fullname);
                    }
            }
            return baseTypes.ToArray();
        }

        #region Initialization
        private void setInitializers()
        {
            // Interfaces get neither implicit constructors nor initializers.
            if (_element.Kind == EnvDTE.vsCMElement.vsCMElementInterface)
                return;

            if (_noConstructor)
                _methods.Add(new Primitives.ParamLessConstructor(_element, false));

            // A static parameterless constructor is added whenever none was declared, even if
            // other constructors exist.
            if (_paramLessStaticCtor == null)
                _methods.Add(new Primitives.ParamLessConstructor(_element, true));

            // There are no default value initializers, so return without adding initialization code
            if (_initInstructions.Count == 0)
                return;

            // The implicit constructors added above are in _methods too, so they also get the
            // field initializers.
            foreach (IMethodDefinition method in _methods)
            {
                // Find all ctors
                if (!method.IsConstructor) continue;
                var invokeSettable = method as Primitives.IInvokeSettableDefinition;
                // Any constructor whose invoke info cannot be replaced stops creation with an
                // exception.
                if (invokeSettable == null) throw new NotSupportedException("InternalError: Unsupported method in UsrTypeDefinition");

                invokeSettable.InvokeInfo = new Primitives.InitializedInvokeInfo(invokeSettable.InvokeInfo, _initializer);
            }
        }

        /// <summary>
        /// For each queued field it interprets the default-value instructions inline against the
        /// instance's creation type, adds the collected dependencies to info and stores the result
        /// under the field name, then returns the instance itself.
        /// </summary>
        private IInstance _initializer(IExecInfo info)
        {
            foreach (var kvp in _initInstructions)
            {
                CrossCallData cData = new CrossCallData();
                IInstance memberInit = ObjectModelManager.InterpretInline(info.This.CreationType, kvp.Value, cData);
                info.AddDependencies(cData.Dependencies);
                // A field whose initializer yields null throws, and the fields after it are left
                // unset.
                if (memberInit == null)
                    throw new InterpretingException("UsrTypeDefinition._initilizer cannot interpret initValue for member: " + kvp.Key);

                info.SetData(kvp.Key, memberInit);
            }
            return info.This;
        }
        #endregion
        #region method definitions
        private void addMethod(EnvDTE.CodeElement el)
        {
            UsrMethodDefinition method = new UsrMethodDefinition(el as EnvDTE.CodeFunction);
            if(method.IsConstructor)
            {
                // Parameterless constructors are remembered separately for the static and instance
                // cases.
                if(method.Parameters.Length == 0)
                {
                    if (method.IsStatic)
                        _paramLessStaticCtor = method;
                    else
                        _paramLessCtor = method;
                }
                if (!method.IsStatic)
                    _noConstructor = false;
            }
            _methods.Add(method);
        }
        #endregion
        #region enum specific handling
        /// <summary>
        /// Values follow enum numbering: for A, B = 5, C, D = B this gives A=0, B=5 (counter set to
        /// 5), C=6, D=5 (looked up from B), and a following field would get 6. An init expression
        /// that is neither an int nor a known field name keeps the running counter.
        /// </summary>
        private void addEnumVariable(EnvDTE.CodeElement el)
        {
            var cVar = el as EnvDTE.CodeVariable;
            string enumName = el.Name;
            dynamic val = cVar.InitExpression;
            if (val != null)
            {
                int parsedValue;
                if (int.TryParse(val, out parsedValue))
                    _currEnumValue = parsedValue;
                else if (_enumFields.TryGetValue(val, out parsedValue))
                    _currEnumValue = parsedValue;
            }
            int enumVal = _currEnumValue++;
            _enumFields[enumName] = enumVal;
            // The getter is a static, parameterless native method named "get_" plus the field
            // name.
            NativeInvokeInfo info = new NativeInvokeInfo(e => enumGetter(e, enumName, enumVal), RawName, new string[0]);
            info.IsStatic = true;
            NativeMethodDefinition getter = new NativeMethodDefinition("get_" + enumName, info, false);
            _methods.Add(getter);
        }

        /// <summary>
        /// The first call creates an instance of this type with the field's value and stores it in
        /// info under the field name; later calls return that stored instance.
        /// </summary>
        private IInstance enumGetter(IExecInfo info, string enumName, int enumVal)
        {
            var val = info.GetData(enumName);
            IInstance inst = val as IInstance;
            if (inst == null)
            {
                inst = info.InstanceCreator.CreateInstance(RawName, enumVal);
                info.SetData(enumName, inst);
            }
            return inst;
        }
        #endregion
        #region member definitions
        private void addVariable(EnvDTE.CodeElement el)
        {
            UsrMemberDefinition member = new UsrMemberDefinition(el as EnvDTE.CodeVariable);

            // Only fields with default value instructions are queued for the constructor
            // initializers; all fields are listed as members.
            if(member.DefaultValueInstructions != null)
                _initInstructions.Add(new KeyValuePair<string, IInvokeInfo>(member.Name, member.DefaultValueInstructions));
            _members.Add(member);
        }
        #endregion
        #region property definitions
        private void addProperty(EnvDTE.CodeElement el)
        {
            // Properties are not listed as members; only their existing getter and setter are
            // added as methods.
            UsrProperty property = new UsrProperty(el as EnvDTE.CodeProperty, _element.Kind == EnvDTE.vsCMElement.vsCMElementInterface);
            if(property.Getter != null)
                _methods.Add(property.Getter);
            if (property.Setter != null)
                _methods.Add(property.Setter);
        }
        #endregion
        #region IViewDefinition implementation
        public IDependency[] Dependencies
        {
            get;
            private set;
        }

        public string RawName
        {
            get;
            private set;
        }

        public string Alias
        {
            get { return null; }
        }

        public bool IsStatic
        {
            get;
            private set;
        }

        public bool PreloadRoutines(ITypeLoadingConnector connector, IAssembly assembly)
        {
            return true;
        }
        /// <summary>
        /// Gets all loaded methods
        /// </summary>
        public IMethodDefinition[] MethodDefinitions
        {
            // A new array on each call, so callers cannot change the internal list.
            get { return _methods.ToArray(); }
        }
        /// <summary>
        /// Gets all loaded members
        /// </summary>
        public IMemberDefinition[] Members
        {
            get { return _members.ToArray(); }
        }

        public string[] BaseTypes
        {
            get;
            private set;
        }

        public void DirectLoad(IExecInfo info, object data)
        {
            // Enum instances keep their numeric value under the key that IInstance.Value reads;
            // CanLoadFrom limits this to enums with int data.
            info.SetData(".mefeditor.value-dataField", data);
        }
        /// <summary>
        /// Direct loading is only offered for enums given int data, which DirectLoad stores as the
        /// enum value.
        /// </summary>
        public bool CanLoadFrom(object data)
        {
            return _isEnum && data is int;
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
    }
}
