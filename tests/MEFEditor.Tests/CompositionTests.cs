/*
 * Runs small MEF programs through the editor's simulated composition and checks what it records.
 * The run helper prepends Usings and writes the source as Program.cs into a new temporary folder.
 * It then opens that folder through the fixture's Dte and executes the one composition point whose
 * name contains ".Program.". The tests read the CompositionResult stored on the container in
 * Program's Container property, including its joins between imports and exports, its error and
 * warning texts and its points. They also check the values the simulated composition assigned to
 * Program's auto-properties and whether catalog parts were constructed.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;

using Extensions.ObjectModel;
using MEFEditor.ExtensionPoints;
using MEFEditor.Main.ComponentModel;
using Xunit;

namespace MEFEditor.Tests
{
    /// <summary>
    /// MEF composition as the editor simulates it: C# composition points that build a
    /// CompositionContainer over catalogs and compose parts, run as the editor runs them.
    /// </summary>
    [Collection("Main services")]
    public class CompositionTests
    {
        /// <summary>
        /// All usings share one line ending in "\n", so each test source begins on the following
        /// line. They cover the types the sources use: Lazy, List, the attributes and the hosting
        /// classes.
        /// </summary>
        private const string Usings = "using System; using System.Collections.Generic; using System.ComponentModel.Composition; using System.ComponentModel.Composition.Hosting;\n";

        private readonly MainServicesFixture _services;

        public CompositionTests(MainServicesFixture services)
        {
            _services = services;
        }

        /// <summary>
        /// Opens the source as a solution of one file and runs the constructor of its class
        /// Program, its composition point.
        /// </summary>
        private IExecutionData run(string source)
        {
            // A fresh GUID-named folder per run means the opened folder holds only this
            // Program.cs. The "N" format gives 32 hex digits without hyphens.
            var folder = Path.Combine(Path.GetTempPath(), "MEFEditor.Tests.Composition", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "Program.cs"), Usings + source);
            _services.Dte.OpenFolder(folder);

            // Single throws unless exactly one composition point's name contains ".Program.", so
            // each source declares one Program class with one composition point.
            return Interpreted.Execute(ComponentManager.CompositionPoints.Single(p => p.Name.Contains(".Program.")));
        }

        private static IInstance instance(IExecutionData data, string typeName)
        {
            // The test sources declare no namespace, so full names are bare names such as
            // "Logger". Single throws when the type has no explored instance or several.
            return data.ExploredInstances.Single(i => i.Type.FullName == typeName);
        }

        /// <summary>
        /// The value of an auto-property of Program.
        /// </summary>
        private static IInstance property(IExecutionData data, string name)
        {
            // The starting instance is Program, and an auto-property's value is read from its
            // backing field "_" + name, e.g. "_Container" for Container. A property that was never
            // set yields null, which the failure tests assert.
            return (IInstance)data.ExploredInstances.Single(i => i.IsStartingInstance).GetData("_" + name);
        }

        /// <summary>
        /// The result of the composition of the container in Program's property Container.
        /// </summary>
        private static CompositionResult result(IExecutionData data)
        {
            // The container instance keeps its composition outcome as data under the
            // CompositionContainerDefinition.CompositionResult key.
            return (CompositionResult)property(data, "Container").GetData(CompositionContainerDefinition.CompositionResult);
        }

        /// <summary>
        /// "Import -> Export" of each join, by type names and contracts.
        /// </summary>
        private static string[] joins(CompositionResult result, bool errorJoins = false)
        {
            // Each join becomes "ImportType:Contract -> ExportType:Contract", e.g.
            // "Program:ILogger -> Logger:ILogger". The flag selects either valid joins or error
            // joins, and sorting makes the expected arrays independent of the order in which joins
            // were recorded.
            return result.Joins.Where(j => j.IsErrorJoin == errorJoins).Select(j => string.Format("{0}:{1} -> {2}:{3}",
                j.Import.Instance.Type.FullName, ((IImport)j.Import.Point).Contract,
                j.Export.Instance.Type.FullName, ((IExport)j.Export.Point).Contract)).OrderBy(s => s).ToArray();
        }

        [Fact]
        public void ComposeParts_JoinsImportsToCatalogExportsAndSetsThem()
        {
            var data = run(@"
public interface ILogger { }
public interface IMissing { }
[Export(typeof(ILogger))]
public class Logger : ILogger { }
public class Program
{
    [Import]
    public ILogger Logger { get; set; }
    [Import(typeof(ILogger), AllowDefault = true)]
    public ILogger Found { get; set; }
    [Import(AllowDefault = true, RequiredCreationPolicy = CreationPolicy.Any)]
    public IMissing Optional { get; set; }
    public CompositionContainer Container { get; set; }

    public Program()
    {
        var catalog = new TypeCatalog(typeof(Logger));
        Container = new CompositionContainer(catalog);
        Container.ComposeParts(this);
    }
}");
            // Scenario: the Logger and Found imports both have a matching export, while Optional's
            // contract IMissing has none but allows a default.
            var composition = result(data);
            Assert.Null(composition.Error);
            // Logger and Found each produce their own join to the same export, hence two equal
            // strings.
            Assert.Equal(new[] { "Program:ILogger -> Logger:ILogger", "Program:ILogger -> Logger:ILogger" }, joins(composition));

            var logger = instance(data, "Logger");
            // Logger is created from the catalog, and the following lines show one instance
            // serving both imports.
            Assert.True(logger.IsConstructed);
            Assert.Same(logger, property(data, "Logger"));
            Assert.Same(logger, property(data, "Found"));
            // The unmatched optional import causes no error; it receives an instance of type
            // System.Null rather than a null reference.
            Assert.Equal("System.Null", property(data, "Optional").Type.FullName);
        }

        [Fact]
        public void Cardinality_MissingOrAmbiguousExportFailsAndSetsNothing()
        {
            var data = run(@"
public interface ILogger { }
public interface IStore { }
[Export(typeof(IStore))]
public class FileStore : IStore { }
[Export(typeof(IStore))]
public class DbStore : IStore { }
public class Program
{
    [Import]
    public ILogger Logger { get; set; }
    [Import]
    public IStore Store { get; set; }
    public CompositionContainer Container { get; set; }

    public Program()
    {
        Container = new CompositionContainer(new TypeCatalog(typeof(FileStore), typeof(DbStore)));
        Container.ComposeParts(this);
    }
}");
            // ILogger has no export and IStore has two; both problems are gathered into the single
            // Error text.
            var composition = result(data);
            Assert.True(composition.Failed);
            Assert.Contains("No exports were found that match the constraint: ContractName 'ILogger'.", composition.Error);
            Assert.Contains("Cannot set import 'Program.Logger (ContractName=\"ILogger\")' on part 'Program'.", composition.Error);
            Assert.Contains("More than one export was found that matches the constraint: ContractName 'IStore'.", composition.Error);
            // The two IStore candidates are recorded as error joins, and no valid join remains.
            Assert.Equal(new[] { "Program:IStore -> DbStore:IStore", "Program:IStore -> FileStore:IStore" }, joins(composition, true));
            Assert.Empty(joins(composition));

            // The errors sit on the import points of both failed contracts, sorted so the order is
            // fixed.
            var errors = composition.Points.Where(p => p.Error != null).Select(p => ((IImport)p.Point).Contract).OrderBy(c => c);
            Assert.Equal(new[] { "ILogger", "IStore" }, errors);
            // With the composition failed, neither import property is assigned, and no candidate
            // part is constructed.
            Assert.Null(property(data, "Logger"));
            Assert.Null(property(data, "Store"));
            Assert.False(instance(data, "FileStore").IsConstructed);
        }

        [Fact]
        public void Compose_AppliesTheBatchToTheContainerParts()
        {
            var data = run(@"
public interface ILogger { }
[Export(typeof(ILogger))]
public class Logger : ILogger { }
[Export(typeof(ILogger))]
public class Removed : ILogger { }
public class Program
{
    [Import]
    public ILogger Logger { get; set; }
    public CompositionContainer Container { get; set; }

    public Program()
    {
        Container = new CompositionContainer(new TypeCatalog(typeof(Logger)));
        var batch = new CompositionBatch();
        batch.AddPart(this);
        var removed = new Removed();
        batch.AddPart(removed);
        batch.RemovePart(removed);
        Container.Compose(batch);
    }
}");
            // Removed is added and then removed from the batch before Compose, so the container
            // ends up with Program as its only part.
            var composition = result(data);
            Assert.Null(composition.Error);
            // The container's part list is read from ComposePartsProperty, stored as a List of
            // IInstance.
            Assert.Equal(new[] { "Program:ILogger -> Logger:ILogger" }, joins(composition));
            var parts = (System.Collections.Generic.List<IInstance>)property(data, "Container").GetData(CompositionContainerDefinition.ComposePartsProperty);
            Assert.Equal(new[] { "Program" }, parts.Select(p => p.Type.FullName));
        }

        [Fact]
        public void ImportMany_FillsArraysEnumerablesAndCollections()
        {
            var data = run(@"
public interface IPlugin { }
[Export(typeof(IPlugin))]
public class First : IPlugin { }
[Export(typeof(IPlugin))]
public class Second : IPlugin { }
public class Program
{
    [ImportMany]
    public IPlugin[] Array { get; set; }
    [ImportMany]
    public IEnumerable<IPlugin> Enumerable { get; set; }
    [ImportMany]
    public List<IPlugin> List { get; set; }
    [ImportMany]
    public ICollection<IPlugin> Filled { get; set; }
    public CompositionContainer Container { get; set; }

    public Program()
    {
        Filled = new List<IPlugin>();
        Container = new CompositionContainer(new TypeCatalog(typeof(First), typeof(Second)));
        Container.ComposeParts(this);
    }
}");
            // Scenario: four ImportMany properties of different collection shapes over two IPlugin
            // exports.
            var composition = result(data);
            Assert.Null(composition.Error);
            // Each of the four imports joins to First and to Second: 4 × 2 = 8 valid joins.
            Assert.Equal(8, joins(composition).Length);

            var plugins = new[] { instance(data, "First"), instance(data, "Second") };
            // The array value keeps its items in an IArrayDefinition under the wrapped-value data
            // field, indexed by an int array of indices.
            var array = (IArrayDefinition)property(data, "Array").GetData(".mefeditor.wrappedValue-dataField");
            Assert.Equal(plugins, new[] { array.GetItem(new[] { 0 }), array.GetItem(new[] { 1 }) });
            // An IEnumerable import keeps its items directly under the value data field.
            Assert.Equal(plugins, (System.Collections.Generic.IEnumerable<IInstance>)property(data, "Enumerable").GetData(".mefeditor.value-dataField"));
            // The List property, which was null before composition, now holds a new List<IPlugin>
            // whose items are in "_Data".
            Assert.Equal("System.Collections.Generic.List<IPlugin>", property(data, "List").Type.FullName);
            Assert.Equal(plugins, (System.Collections.Generic.IEnumerable<IInstance>)property(data, "List").GetData("_Data"));
            // Filled was assigned a List in the constructor, and after composition its "_Data"
            // holds both plugins.
            Assert.Equal(plugins, (System.Collections.Generic.IEnumerable<IInstance>)property(data, "Filled").GetData("_Data"));
        }

        [Fact]
        public void Lazy_LoadsTheExportOnValueAndCarriesItsMetadata()
        {
            var data = run(@"
public interface IPlugin { }
public interface IPluginInfo { string Name { get; } string[] Tag { get; } }
[Export(typeof(IPlugin))]
[ExportMetadata(""Name"", ""first"")]
[ExportMetadata(""Tag"", ""a"", IsMultiple = true)]
[ExportMetadata(""Tag"", ""b"", IsMultiple = true)]
public class First : IPlugin { }
[Export(typeof(IPlugin))]
public class Second : IPlugin { }
public class Program
{
    [Import]
    public Lazy<IPlugin, IPluginInfo> Named { get; set; }
    [ImportMany]
    public Lazy<IPlugin>[] All { get; set; }
    public string Name { get; set; }
    public string[] Tags { get; set; }
    public IPlugin Value { get; set; }
    public CompositionContainer Container { get; set; }

    public Program()
    {
        Container = new CompositionContainer(new TypeCatalog(typeof(First), typeof(Second)));
        Container.ComposeParts(this);
        Name = Named.Metadata.Name;
        Tags = Named.Metadata.Tag;
        Value = Named.Value;
    }
}");
            var composition = result(data);
            Assert.Null(composition.Error);
            // There are three joins: All joins to First and to Second, so Named joins to First
            // alone. Only First carries the Name and Tag metadata that IPluginInfo asks for.
            Assert.Equal(new[] { "Program:IPlugin -> First:IPlugin", "Program:IPlugin -> First:IPlugin", "Program:IPlugin -> Second:IPlugin" }, joins(composition));
            // Metadata values are read through the metadata view, so Name yields "first".
            Assert.Equal("first", property(data, "Name").Value);
            var tags = (IArrayDefinition)property(data, "Tags").GetData(".mefeditor.wrappedValue-dataField");
            // Two IsMultiple entries for Tag are gathered into a string array, in the order "a",
            // "b".
            Assert.Equal(new object[] { "a", "b" }, new[] { tags.GetItem(new[] { 0 }).Value, tags.GetItem(new[] { 1 }).Value });
            // Reading Named.Value yields the catalog's First instance, which is then constructed.
            Assert.Same(instance(data, "First"), property(data, "Value"));
            Assert.True(instance(data, "First").IsConstructed);
            // Second is only behind a Lazy in All whose Value is never read, so it is never
            // constructed.
            Assert.False(instance(data, "Second").IsConstructed);
            // Interpreted array types are named "System.Array<ElementType,Rank>".
            Assert.Equal("System.Array<System.Lazy<IPlugin>,1>", property(data, "All").Type.FullName);
        }

        [Fact]
        public void CatalogParts_AreCreatedThroughTheirConstructorsWhenNeeded()
        {
            var data = run(@"
public interface ILogger { }
public interface IService { }
public interface IUnused { }
[Export(typeof(ILogger))]
public class Logger : ILogger { }
[Export(typeof(IService))]
public class Service : IService
{
    [ImportingConstructor]
    public Service(ILogger logger) { Logger = logger; }
    public ILogger Logger { get; set; }
}
[Export(typeof(IUnused))]
public class Unused : IUnused { }
public class Program
{
    [Import]
    public IService Service { get; set; }
    public CompositionContainer Container { get; set; }

    public Program()
    {
        Container = new CompositionContainer(new TypeCatalog(typeof(Logger), typeof(Service), typeof(Unused)));
        Container.ComposeParts(this);
    }
}");
            var composition = result(data);
            Assert.Null(composition.Error);
            // Service's ImportingConstructor parameter is recorded as a join of its own, from
            // Service to Logger.
            Assert.Equal(new[] { "Program:IService -> Service:IService", "Service:ILogger -> Logger:ILogger" }, joins(composition));
            var service = instance(data, "Service");
            Assert.Same(service, property(data, "Service"));
            // Service's constructor ran with the Logger instance as its argument and stored it in
            // the backing field.
            Assert.Same(instance(data, "Logger"), service.GetData("_Logger"));
            // Nothing imports IUnused, so its part is explored but never created.
            Assert.False(instance(data, "Unused").IsConstructed);
        }

        [Fact]
        public void CatalogParts_WithUnsatisfiedImportsOrNoConstructor_AreRejectedOrFail()
        {
            var data = run(@"
public interface ILogger { }
public interface IMissing { }
public interface IService { }
[Export(typeof(ILogger))]
public class Logger : ILogger
{
    [Import]
    public IMissing Missing { get; set; }
}
[Export(typeof(IService))]
public class Service : IService
{
    public Service(int size) { }
}
public class Program
{
    [Import]
    public ILogger Logger { get; set; }
    [Import]
    public IService Service { get; set; }
    public CompositionContainer Container { get; set; }

    public Program()
    {
        Container = new CompositionContainer(new TypeCatalog(typeof(Logger), typeof(Service)));
        Container.ComposeParts(this);
    }
}");
            var composition = result(data);
            // Logger's own IMissing import has no export, so Logger is rejected, and Program's
            // ILogger import then finds no export at all.
            Assert.Contains("No exports were found that match the constraint: ContractName 'ILogger'.", composition.Error);
            // Service has neither a parameterless constructor nor an ImportingConstructor, only
            // one taking an int, so it cannot be created.
            Assert.Contains("Cannot create an instance of type 'Service' because a constructor could not be selected for construction.", composition.Error);
            // The rejection shows as a warning on Logger's import point rather than as an error.
            var rejected = composition.Points.Single(p => p.Instance.Type.FullName == "Logger" && p.Point is IImport);
            Assert.Equal("No exports were found that match the constraint: ContractName 'IMissing'. The part 'Logger' is rejected.", rejected.Warning);
            Assert.Empty(joins(composition, true));
            // Both of Program's imports fail, and the Service property stays unset.
            Assert.Null(property(data, "Service"));
        }

        [Fact]
        public void AggregateCatalog_ComposesThePartsOfAllItsCatalogs()
        {
            var data = run(@"
public interface IPlugin { }
[Export(typeof(IPlugin))]
public class First : IPlugin { }
[Export(typeof(IPlugin))]
public class Second : IPlugin { }
public class Program
{
    [ImportMany]
    public IPlugin[] Plugins { get; set; }
    public AggregateCatalog Catalog { get; set; }
    public CompositionContainer Container { get; set; }

    public Program()
    {
        Catalog = new AggregateCatalog(new TypeCatalog(typeof(First)));
        Catalog.Catalogs.Add(new TypeCatalog(typeof(Second)));
        Container = new CompositionContainer(Catalog);
        Container.ComposeParts(this);
        Catalog.Catalogs.Add(new TypeCatalog());
    }
}");
            // First comes from the catalog passed to the constructor, and Second from the catalog
            // added before ComposeParts; both are composed.
            var composition = result(data);
            Assert.Null(composition.Error);
            Assert.Equal(new[] { "Program:IPlugin -> First:IPlugin", "Program:IPlugin -> Second:IPlugin" }, joins(composition));

            var catalog = property(data, "Catalog");
            // The empty TypeCatalog added after composition is still counted among the three
            // catalogs, and only a warning is recorded for it.
            Assert.Equal(3, AggregateCatalogDefinition.GetCatalogs(catalog).Count);
            Assert.Equal("WARNING: Cannot proceed adding catalog after composition", ((AggregateCatalogReporting)catalog.GetData("_Reporting")).AfterComposeError);
        }
    }
}
