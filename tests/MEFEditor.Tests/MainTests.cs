using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

using EnvDTE;
using MEFEditor.ExtensionPoints;
using MEFEditor.Main.ComponentModel;
using MEFEditor.Main.DependencyHandling;
using MEFEditor.Main.ObjectModel;
using MEFEditor.Main.ObjectModel.Executing;
using MEFEditor.Main.Tools;
using MEFEditor.Main.TypeSystem;
using MEFEditor.Main.TypeSystem.MSIL;
using Xunit;

namespace MEFEditor.Tests
{
    /// <summary>
    /// Jobs of the editor core that need no source code.
    /// </summary>
    [Collection("Main services")]
    public class MainTests
    {
        private readonly MainServicesFixture _services;

        public MainTests(MainServicesFixture services)
        {
            _services = services;
        }

        [Fact]
        public void Start_RegistersBuiltInTypesWithoutErrors()
        {
            // Each error's message and description are listed, so a failing start shows what was
            // logged.
            Assert.Empty(_services.StartEntries.Where(entry => entry.Level == LogLevels.Error).Select(entry => entry.Message + ": " + entry.Description));
            Assert.Null(Main.Services.TerminationError);

            var runtime = AssemblyLoader.Runtime;
            // Both full names and aliases are checked, along with the generic forms of arrays and
            // proxies.
            foreach (var name in new[] { "System.Object", "object", "System.Void", "void", "System.Null", "System.Array<System.Object,1>", "System.Proxy<System.Object>",
                typeof(ImportAttribute).FullName, typeof(ImportManyAttribute).FullName, typeof(ExportAttribute).FullName,
                typeof(ExportMetadataAttribute).FullName, typeof(CompositionPointAttribute).FullName })
                Assert.True(runtime.FindType(name) != null, name);

            // Exporting an arbitrary object must be refused with NotSupportedException.
            Assert.Throws<NotSupportedException>(() => Main.Services.Export(new object()));
        }

        [Theory]
        [InlineData(DependencyType.None, "add")]
        [InlineData(DependencyType.AllChanges, "add")]
        [InlineData(DependencyType.Declaration, "change")]
        [InlineData(DependencyType.Extension, "remove")]
        [InlineData(DependencyType.File, "change")]
        [InlineData(DependencyType.TypeAccessDependency, "change")]
        [InlineData(DependencyType.RequiredByPosition, "change")]
        [InlineData(DependencyType.Remove, "remove")]
        [InlineData(DependencyType.zeroStateTime, "remove")]
        public void Dependency_FiresOnTheChangesOfItsType(DependencyType type, string change)
        {
            // Each case uses its own target, because the dependency manager is shared by all cases
            // and tests.
            var target = "Target." + type;
            var dependency = DependencyManager.CreateDependency(null, "test", type, target);
            bool fired = false;
            // Firing must also leave the dependency invalid, so it does not fire a second time for
            // the same definition.
            DependencyManager.Add(() => fired = true, dependency);

            if (change == "add")
                DependencyManager.OnAdd(target);
            else if (change == "change")
                DependencyManager.OnChange(target);
            else
                DependencyManager.OnRemove(target);

            Assert.True(fired);
            Assert.False(dependency.IsValid);
        }

        /// <summary>
        /// A definition with an alias and a dependency, as an extension may give one.
        /// </summary>
        private class AliasedDefinition : RuntimeTypeDefinition, ITypeDefinition
        {
            private readonly IDependency _dependency;

            public AliasedDefinition(IDependency dependency)
            {
                _rawName = "Test.Aliased";
                _alias = "aliased";
                _dependency = dependency;
            }

            IDependency[] ITypeDefinition.Dependencies => new[] { _dependency };

            public override bool PreloadRoutines(ITypeLoadingConnector connector, IAssembly runtime) => true;
        }

        [Fact]
        public void Definition_ChangedDependency_ReloadsItUnderSignatureAndAlias()
        {
            var loaded = new List<ITypeDefinition>();
            var definitions = new DefinitionsManager(null);
            // Every request builds a new definition with a fresh dependency, so loaded counts the
            // requests.
            definitions.DefinitionRequest += signature =>
            {
                loaded.Add(new AliasedDefinition(DependencyManager.CreateDependency(null, "test", DependencyType.AllChanges, "Target.Aliased")));
                return loaded.Last();
            };
            // The first lookup loads the definition. The lookup by alias must return the same
            // object without another request.
            Assert.Same(definitions.GetDefinition("Test.Aliased"), definitions.GetDefinition("aliased"));

            // The change invalidates the first definition. The next lookup must load loaded[1],
            // and the alias must then map to it too; a count of 2 shows no third load.
            DependencyManager.OnChange("Target.Aliased");
            var reloaded = definitions.GetDefinition("Test.Aliased");

            Assert.Same(loaded[1], reloaded);
            Assert.Same(reloaded, definitions.GetDefinition("aliased"));
            Assert.Same(reloaded, definitions.GetDefinition("Test.Aliased"));
            Assert.Equal(2, loaded.Count);
        }

        [Fact]
        public void Context_WithoutContextTypeOrInvokeInfo_FindsTypes()
        {
            var data = new CrossCallData();
            var objectType = AssemblyLoader.Runtime.FindType("System.Object");

            Assert.Same(objectType, new Context(null, null, data).FindType("System.Object"));
            // With System.Object as the context type, the short name Object still resolves.
            Assert.Same(objectType, new Context(objectType, null, data).FindType("Object"));
        }

        /// <summary>
        /// A class of the code model with attributes of the given types; a null type stands for an
        /// attribute whose name Visual Studio can't resolve, whose FullName throws.
        /// </summary>
        private class ClassElement : CodeElement, CodeClass
        {
            private readonly string[] _attributes;

            public ClassElement(params string[] attributes)
            {
                _attributes = attributes;
            }

            public string Name => "Part";
            public string FullName => "Parts.Part";
            public ProjectItem ProjectItem => null;
            public vsCMElement Kind => vsCMElement.vsCMElementClass;
            public CodeElements Children => new Elements();
            public string Language => null;
            public TextPoint StartPoint => null;
            public TextPoint EndPoint => null;
            public TextPoint GetStartPoint(vsCMPart part) => null;
            public TextPoint GetEndPoint(vsCMPart part) => null;
            public CodeElements Bases => new Elements();
            /// <summary>
            /// Each lookup builds new elements. A null type gives an attribute whose FullName
            /// throws.
            /// </summary>
            public CodeElements Attributes => new Elements(_attributes.Select(type => new AttributeElement { Type = type }).ToArray());
            public CodeElements ImplementedInterfaces => new Elements();
        }

        private class Elements : CodeElements
        {
            private readonly object[] _items;

            public Elements(params object[] items)
            {
                _items = items;
            }

            public IEnumerator GetEnumerator() => _items.GetEnumerator();
            public int Count => _items.Length;
        }

        private class AttributeElement : CodeAttribute
        {
            public string Type;
            /// <summary>
            /// unchecked is required because the HRESULT literal is above int.MaxValue.
            /// </summary>
            public string FullName => Type ?? throw new COMException("unresolved", unchecked((int)0x80004005));
            public object Parent => null;
        }

        /// <summary>
        /// While a solution loads, the flush of the component changes pumps UI events between
        /// changes; an event that queues another change must not stop the flush.
        /// </summary>
        [Fact]
        public void LoadingASolution_EventsPumpedDuringTheFlushQueueChanges()
        {
            var folder = Interpreted.WriteProject("[System.ComponentModel.Composition.Export]\npublic class Part { }\n", out _);
            bool queued = false;
            // Creating the control gives it a handle, so BeginInvoke can queue the action on this
            // thread. The action runs only when messages are pumped, which happens during the
            // flush inside OpenFolder.
            using (var control = new System.Windows.Forms.Control())
            {
                control.CreateControl();
                control.BeginInvoke(new Action(() =>
                {
                    // The change is queued while the flush is still going on. The solution's Part
                    // must still be loaded afterwards.
                    ComponentManager.OnChange(new ClassElement());
                    queued = true;
                }));
                _services.Dte.OpenFolder(folder);
            }

            Assert.True(queued);
            Assert.Contains(ComponentManager.Components, component => component.FullName == "Part");
        }

        [Fact]
        public void IsComponent_ReadsTheAttributesBehindAnUnreadableOne()
        {
            // The first attribute's FullName throws. The result must come from the attribute after
            // it.
            Assert.True(new ClassElement(null, typeof(ExportAttribute).FullName).IsComponent());
            Assert.False(new ClassElement(null, typeof(SerializableAttribute).FullName).IsComponent());
        }

        [Fact]
        public void LoadAssembly_ModelsCompiledTypesAndComponents()
        {
            var path = typeof(ExportedPart).Assembly.Location;
            var assembly = AssemblyLoader.LoadAssembly(path, true, false);

            Assert.Equal("MEFEditor.Tests", assembly.Name);
            // Loading the same path again must return the same model.
            Assert.Same(assembly, AssemblyLoader.LoadAssembly(path, true, false));

            // Single means this test assembly holds exactly one exported class. Any other [Export]
            // class added to this assembly breaks this test.
            var part = Assert.Single(assembly.Components);
            Assert.Equal(typeof(ExportedPart).FullName, part.FullName);
            Assert.Equal(typeof(ExportedPart).FullName, Assert.Single(part.ComponentInfo.SelfExports).Contract);
            Assert.Contains(part.Methods, method => method.Signature == "Describe");
            Assert.Contains(assembly.FindType(typeof(MainTests).FullName).Methods, method => method.Signature == "LoadAssembly_ModelsCompiledTypesAndComponents");
        }

        [Fact]
        public void LoadAssembly_ReadsAccessParameterKindsAndNestedGenericNames()
        {
            var path = typeof(MethodsSample).Assembly.Location;
            var sample = AssemblyLoader.LoadAssembly(path, true, false).FindType(typeof(MethodsSample).FullName);
            var names = new[] { "Public", "Protected", "ProtectedInternal", "Internal", "Private" };

            // protected internal is read as Protected.
            Assert.Equal(new[] { Access.Public, Access.Protected, Access.Protected, Access.Internal, Access.Private },
                names.Select(name => sample.GetOverloads(name).Single().Access).ToArray());
            var parameters = sample.GetOverloads("Parameters").Single().ParametersInfo.Parameters;
            // The [In] parameter counts as neither out nor ref.
            Assert.Equal(new[] { true, false, false }, parameters.Select(parameter => parameter.IsOutput));
            Assert.Equal(new[] { false, true, false }, parameters.Select(parameter => parameter.IsRef));

            // Cecil names a class nested in a generic one "Outer`1/Nested", with the outer parameters repeated.
            var module = Mono.Cecil.ModuleDefinition.ReadModule(path);
            // The outer type's parameter T is carried to the nested type. A nested generic type
            // gets its own parameters after it: T,U.
            Assert.Equal("MEFEditor.Tests.GenericSample/Nested<T>", MSILTypeDefinition.GetRawname(module.GetType("MEFEditor.Tests.GenericSample`1/Nested")));
            Assert.Equal("MEFEditor.Tests.GenericSample/Nested<T,U>", MSILTypeDefinition.GetRawname(module.GetType("MEFEditor.Tests.GenericSample`1/Nested`1")));
        }

        [Fact]
        public void RuntimeType_AccessorsOfAStaticFieldAreStatic()
        {
            // Registered on the shared runtime, where it stays for the other tests.
            AssemblyLoader.Runtime.AddDefinition(new FieldsSample());
            var type = AssemblyLoader.Runtime.FindType("FieldsSample");

            // The accessors are generated from Members. Shared is static, so both of its accessors
            // must be static, while Own's getter must not be.
            Assert.True(type.GetOverloads("get_Shared").Single().IsStatic);
            Assert.True(type.GetOverloads("set_Shared").Single().IsStatic);
            Assert.False(type.GetOverloads("get_Own").Single().IsStatic);
        }

        [Fact]
        public void LoadAssembly_OfAFileThatIsNoAssembly_GivesNull()
        {
            // GetTempFileName creates an empty file; it is overwritten with text that no assembly
            // reader can parse.
            var path = Path.GetTempFileName();
            File.WriteAllText(path, "not an assembly");

            Assert.Null(AssemblyLoader.LoadAssembly(path, true, false));
        }

        [Fact]
        public void DoEvents_RunsWithoutWpfApplication()
        {
            // The test passes as long as no exception is thrown.
            Main.Tools.CPUTools.DoEvents();
        }

        /// <summary>
        /// In Visual Studio the interop declarations are called on COM objects, and they leave
        /// members out: each must bind through IDispatch with a DispId on every member, and each
        /// event interface must subscribe through a provider at its source dispinterface's events.
        /// </summary>
        [Fact]
        public void InteropDeclarations_BindByDispIdAndSubscribeThroughTheirSources()
        {
            // Contains asserts that the VSLangProj declarations live in the same assembly as
            // EnvDTE, so they are checked too.
            var interfaces = typeof(EnvDTE.DTE).Assembly.GetTypes().Where(type => type.IsInterface && type.IsImport).ToList();
            Assert.Contains(typeof(VSLangProj.ReferencesEvents), interfaces);
            foreach (var type in interfaces)
            {
                var binding = (InterfaceTypeAttribute)Attribute.GetCustomAttribute(type, typeof(InterfaceTypeAttribute));
                Assert.True(binding != null && binding.Value == ComInterfaceType.InterfaceIsIDispatch, type.FullName);
                var events = type.GetEvents();
                // Event add and remove accessors are exempt, since events are reached through the
                // event provider rather than by DispId.
                foreach (var method in type.GetMethods().Where(method => !events.Any(e => e.AddMethod == method || e.RemoveMethod == method)))
                    Assert.True(Attribute.IsDefined(method, typeof(DispIdAttribute)), type.FullName + "." + method.Name);

                var source = (ComEventInterfaceAttribute)Attribute.GetCustomAttribute(type, typeof(ComEventInterfaceAttribute));
                // A type with events must name a provider that implements the type and has a
                // constructor taking one object.
                Assert.True(events.Length == 0 || (source != null && type.IsAssignableFrom(source.EventProvider) && source.EventProvider.GetConstructor(new[] { typeof(object) }) != null), type.FullName);
                foreach (var e in events)
                {
                    // Each event needs a DispId method of the same name on the source interface,
                    // with the same parameter types as the handler's Invoke.
                    var sourceMethod = source.SourceInterface.GetMethod(e.Name);
                    Assert.True(Attribute.IsDefined(sourceMethod, typeof(DispIdAttribute)), e.Name);
                    Assert.Equal(e.EventHandlerType.GetMethod("Invoke").GetParameters().Select(p => p.ParameterType), sourceMethod.GetParameters().Select(p => p.ParameterType));
                }
            }
        }
    }

    /// <summary>
    /// Methods of each access and parameter kind, read back by the assembly test.
    /// </summary>
    public class MethodsSample
    {
        public void Public() { }
        protected void Protected() { }
        protected internal void ProtectedInternal() { }
        internal void Internal() { }
        private void Private() { }
        public void Parameters(out int output, ref int reference, [In] int input) { output = input; }
    }

    /// <summary>
    /// A generic class whose nested classes the assembly test names.
    /// </summary>
    public class GenericSample<T>
    {
        public class Nested { }
        public class Nested<U> { }
    }

    /// <summary>
    /// A type definition written as extensions write theirs, with a static and an instance field
    /// that provide no imports or exports.
    /// </summary>
    public class FieldsSample : RuntimeTypeDefinition, ITypeDefinition
    {
        private class Field : IMemberDefinition
        {
            public string Name { get; set; }
            public string Type { get { return "System.Object"; } }
            public bool IsShared { get; set; }
        }

        public FieldsSample()
        {
            _rawName = "FieldsSample";
        }

        public new IMemberDefinition[] Members
        {
            // Own keeps the default IsShared of false. A new array is built on every get.
            get { return new IMemberDefinition[] { new Field { Name = "Shared", IsShared = true }, new Field { Name = "Own" } }; }
        }

        public override bool PreloadRoutines(ITypeLoadingConnector connector, IAssembly runtime)
        {
            return true;
        }
    }

    /// <summary>
    /// The one component of this assembly, read back by the assembly test.
    /// </summary>
    [Export]
    public class ExportedPart
    {
        public string Describe()
        {
            return "part";
        }
    }
}
