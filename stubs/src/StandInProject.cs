// Stand-in for Visual Studio (not Visual Studio itself): a C# project with its items (folders and
// C# files), its references (VSLangProj), its active configuration and its Roslyn compilation,
// which the code model resolves names and types with.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EnvDTE;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using VSLangProj;

namespace VisualStudioStandIn
{
    /// <summary>
    /// A project of the solution.
    /// </summary>
    public class StandInProject : Project
    {
        /// <summary>
        /// Assemblies every compilation references, so framework and MEF names resolve whatever
        /// the project file lists.
        /// </summary>
        private static readonly string[] _frameworkAssemblies = { "mscorlib", "System", "System.Core", "System.ComponentModel.Composition" };

        private readonly StandInSolution _solution;
        private readonly StandInProjectItems _items;
        private readonly StandInVSProject _vsProject;
        private readonly StandInConfigurationManager _configurations;
        private CSharpCompilation _compilation;
        private int _compilationStamp = -1;

        internal StandInProject(StandInSolution solution, ProjectFile file)
        {
            _solution = solution;
            File = file;
            _items = new StandInProjectItems(this);
            _vsProject = new StandInVSProject(this);
            _configurations = new StandInConfigurationManager(file);
            foreach (var source in file.SourceFiles)
                addFile(source);
        }

        public string Name
        {
            get { return File.Name; }
            set { throw new NotImplementedException(); }
        }

        public ProjectItems ProjectItems
        {
            get { return _items; }
        }

        public string UniqueName
        {
            get { return _solution.UniqueNameOf(File.FullName); }
        }

        /// <summary>
        /// The VSLangProj.VSProject of the project.
        /// </summary>
        public object Object
        {
            get { return _vsProject; }
        }

        public string FullName
        {
            get { return File.FullName; }
        }

        public ConfigurationManager ConfigurationManager
        {
            get { return _configurations; }
        }

        internal ProjectFile File { get; private set; }

        internal StandInSolution Solution
        {
            get { return _solution; }
        }

        internal StandInProjectItems StandInItems
        {
            get { return _items; }
        }

        /// <summary>
        /// The project's files and references as a Roslyn compilation, made again after any change.
        /// </summary>
        internal CSharpCompilation GetCompilation()
        {
            return getCompilation(new HashSet<StandInProject>());
        }

        /// <summary>
        /// Stops the project's items from giving code elements once it left the solution.
        /// </summary>
        internal void Detach()
        {
            foreach (var item in _items.AllFiles())
                item.Detach();
        }

        private CSharpCompilation getCompilation(HashSet<StandInProject> visiting)
        {
            if (_compilation != null && _compilationStamp == _solution.Changes)
                return _compilation;
            visiting.Add(this);

            var references = new List<MetadataReference>();
            var paths = _frameworkAssemblies.Select(name => Path.Combine(ProjectFile.FrameworkDirectory, name + ".dll"));
            foreach (var path in paths.Concat(_vsProject.StandInReferences.Paths()).Distinct())
                if (System.IO.File.Exists(path))
                    references.Add(MetadataReference.CreateFromFile(path));
            foreach (var reference in _vsProject.StandInReferences.ProjectReferences())
            {
                var source = reference.SourceProject as StandInProject;
                if (source != null && !visiting.Contains(source))
                    references.Add(source.getCompilation(visiting).ToMetadataReference());
                else if (System.IO.File.Exists(reference.Path))
                    references.Add(MetadataReference.CreateFromFile(reference.Path));
            }

            var trees = _items.AllFiles().Select(item => item.Buffer.Tree).Distinct();
            _compilation = CSharpCompilation.Create(File.AssemblyName, trees, references, new CSharpCompilationOptions(File.IsExe ? OutputKind.ConsoleApplication : OutputKind.DynamicallyLinkedLibrary));
            _compilationStamp = _solution.Changes;
            visiting.Remove(this);
            return _compilation;
        }

        /// <summary>
        /// Adds the file under the folder items of its path relative to the project folder; a file
        /// outside the project folder goes to the top.
        /// </summary>
        private StandInProjectItem addFile(string path)
        {
            var root = File.Directory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var segments = path.StartsWith(root, StringComparison.Ordinal) ? path.Substring(root.Length).Split(Path.DirectorySeparatorChar) : new string[1];
            var folders = segments.Take(segments.Length - 1);

            var items = _items;
            var folderPath = root.TrimEnd(Path.DirectorySeparatorChar);
            foreach (var folder in folders)
            {
                folderPath = Path.Combine(folderPath, folder);
                var folderItem = items.Items.FirstOrDefault(item => item.IsFolder && item.Name == folder);
                if (folderItem == null)
                    items.Add(folderItem = new StandInProjectItem(this, folderPath, true));
                items = folderItem.Children;
            }
            var file = new StandInProjectItem(this, path, false);
            items.Add(file);
            return file;
        }
    }

    /// <summary>
    /// The items of a project or of a folder item.
    /// </summary>
    internal class StandInProjectItems : ProjectItems
    {
        private readonly StandInProject _project;

        internal StandInProjectItems(StandInProject project)
        {
            _project = project;
            Items = new List<StandInProjectItem>();
        }

        internal List<StandInProjectItem> Items { get; private set; }

        public IEnumerator GetEnumerator()
        {
            return Items.ToList().GetEnumerator();
        }

        internal void Add(StandInProjectItem item)
        {
            Items.Add(item);
        }

        /// <summary>
        /// The file items here and in every folder below.
        /// </summary>
        internal IEnumerable<StandInProjectItem> AllFiles()
        {
            foreach (var item in Items.ToList())
            {
                if (item.IsFolder)
                {
                    foreach (var file in item.Children.AllFiles())
                        yield return file;
                }
                else
                {
                    yield return item;
                }
            }
        }
    }

    /// <summary>
    /// A C# file of a project, or a folder holding such files.
    /// </summary>
    internal class StandInProjectItem : ProjectItem
    {
        private readonly StandInProject _project;
        private readonly string _path;
        private TextBuffer _buffer;
        private StandInFileCodeModel _codeModel;

        internal StandInProjectItem(StandInProject project, string path, bool isFolder)
        {
            _project = project;
            _path = path;
            IsFolder = isFolder;
            Children = new StandInProjectItems(project);
        }

        internal bool IsFolder { get; private set; }

        /// <summary>
        /// The items of a folder; empty for a file.
        /// </summary>
        internal StandInProjectItems Children { get; private set; }

        internal bool IsDetached { get; private set; }

        internal TextBuffer Buffer
        {
            get
            {
                if (IsFolder)
                    return null;
                if (_buffer == null)
                    _buffer = _project.Solution.GetBuffer(_path, this);
                return _buffer;
            }
        }

        internal StandInProject Project
        {
            get { return _project; }
        }

        public string Name
        {
            get { return Path.GetFileName(_path); }
        }

        public ProjectItems ProjectItems
        {
            get { return Children; }
        }

        /// <summary>
        /// Opens the file; its document is given from then on.
        /// </summary>
        public Window Open(string ViewKind = "{00000000-0000-0000-0000-000000000000}")
        {
            if (IsFolder)
                throw new InvalidOperationException("A folder cannot be opened");
            Buffer.IsOpen = true;
            return new StandInWindow();
        }

        public FileCodeModel FileCodeModel
        {
            get
            {
                if (IsFolder)
                    return null;
                if (_codeModel == null)
                    _codeModel = new StandInFileCodeModel(this);
                return _codeModel;
            }
        }

        /// <summary>
        /// Null until the file is opened.
        /// </summary>
        public Document Document
        {
            get { return !IsFolder && Buffer.IsOpen ? Buffer.Document : null; }
        }

        public Project ContainingProject
        {
            get { return _project; }
        }

        internal void Detach()
        {
            IsDetached = true;
            foreach (var file in Children.AllFiles())
                file.Detach();
        }
    }

    /// <summary>
    /// The active configuration (Debug) of a project.
    /// </summary>
    internal class StandInConfigurationManager : ConfigurationManager
    {
        private readonly StandInConfiguration _active;

        internal StandInConfigurationManager(ProjectFile file)
        {
            _active = new StandInConfiguration(file);
        }

        public Configuration ActiveConfiguration
        {
            get { return _active; }
        }

        public IEnumerator GetEnumerator()
        {
            return new[] { _active }.GetEnumerator();
        }
    }

    internal class StandInConfiguration : Configuration
    {
        private readonly StandInProperties _properties;

        internal StandInConfiguration(ProjectFile file)
        {
            _properties = new StandInProperties(new Dictionary<string, object>
            {
                { "OutputPath", file.OutputPath },
                { "AssemblyName", file.AssemblyName },
            });
        }

        public Properties Properties
        {
            get { return _properties; }
        }
    }

    /// <summary>
    /// Named values; Item throws for a name it does not hold, as Visual Studio does.
    /// </summary>
    internal class StandInProperties : Properties
    {
        private readonly Dictionary<string, object> _values;

        internal StandInProperties(Dictionary<string, object> values)
        {
            _values = values;
        }

        public Property Item(object index)
        {
            object value;
            if (!_values.TryGetValue(index as string ?? "", out value))
                throw new ArgumentException("No such property: " + index);
            return new StandInProperty(value);
        }

        public IEnumerator GetEnumerator()
        {
            return _values.Values.Select(value => new StandInProperty(value)).ToList().GetEnumerator();
        }
    }

    internal class StandInProperty : Property
    {
        internal StandInProperty(object value)
        {
            Value = value;
        }

        public object Value
        {
            get;
            set;
        }
    }

    /// <summary>
    /// The VSLangProj view of a project: its references and their events.
    /// </summary>
    internal class StandInVSProject : VSProject
    {
        internal StandInVSProject(StandInProject project)
        {
            StandInReferences = new StandInReferences();
            foreach (var path in project.File.References)
                StandInReferences.Add(new StandInReference(project, path, null));
            foreach (var projectFile in project.File.ProjectReferences)
                StandInReferences.Add(new StandInReference(project, null, projectFile));
        }

        internal StandInReferences StandInReferences { get; private set; }

        public References References
        {
            get { return StandInReferences; }
        }

        public VSProjectEvents Events { get; } = new StandInVSProjectEvents();
    }

    internal class StandInReferences : References
    {
        private readonly List<StandInReference> _references = new List<StandInReference>();

        public IEnumerator GetEnumerator()
        {
            return _references.ToList().GetEnumerator();
        }

        internal void Add(StandInReference reference)
        {
            _references.Add(reference);
        }

        /// <summary>
        /// Paths of the assembly references.
        /// </summary>
        internal IEnumerable<string> Paths()
        {
            return _references.Where(reference => !reference.IsProjectReference).Select(reference => reference.Path);
        }

        internal IEnumerable<StandInReference> ProjectReferences()
        {
            return _references.Where(reference => reference.IsProjectReference);
        }
    }

    /// <summary>
    /// A reference to an assembly file or to another project.
    /// </summary>
    internal class StandInReference : Reference
    {
        private readonly StandInProject _owner;
        private readonly string _path;
        private readonly string _projectFile;

        internal StandInReference(StandInProject owner, string path, string projectFile)
        {
            _owner = owner;
            _path = path;
            _projectFile = projectFile;
        }

        internal bool IsProjectReference
        {
            get { return _projectFile != null; }
        }

        public string Name
        {
            get
            {
                var source = SourceProject as StandInProject;
                if (source != null)
                    return source.File.AssemblyName;
                return System.IO.Path.GetFileNameWithoutExtension(_projectFile ?? _path);
            }
        }

        /// <summary>
        /// The assembly file; for a project reference the assembly the project builds.
        /// </summary>
        public string Path
        {
            get
            {
                if (_projectFile == null)
                    return _path;
                var source = SourceProject as StandInProject;
                if (source != null)
                    return source.File.OutputAssembly;
                return System.IO.File.Exists(_projectFile) ? ProjectFile.Read(_projectFile).OutputAssembly : "";
            }
        }

        /// <summary>
        /// The referenced project while it is in the solution, else null.
        /// </summary>
        public Project SourceProject
        {
            get { return _projectFile == null ? null : _owner.Solution.FindProject(_projectFile); }
        }
    }

    internal class StandInVSProjectEvents : VSProjectEvents
    {
        public ReferencesEvents ReferencesEvents { get; } = new StandInReferencesEvents();
    }

    internal class StandInReferencesEvents : ReferencesEvents
    {
        public event _dispReferencesEvents_ReferenceAddedEventHandler ReferenceAdded;
        public event _dispReferencesEvents_ReferenceRemovedEventHandler ReferenceRemoved;
    }
}
