// Stand-in for Visual Studio (not Visual Studio itself): the solution, which is a folder. Every
// project file under the folder is a project; a folder without any is one project.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EnvDTE;

namespace VisualStudioStandIn
{
    /// <summary>
    /// The open folder and its projects.
    /// </summary>
    public class StandInSolution : Solution
    {
        private readonly StandInDTE _dte;
        private readonly List<StandInProject> _projects = new List<StandInProject>();
        private readonly StandInProjects _projectsCollection;
        private readonly StandInSolutionBuild _build;

        /// <summary>
        /// Text of each open file, shared by the projects that hold the file.
        /// </summary>
        private readonly Dictionary<string, TextBuffer> _buffers = new Dictionary<string, TextBuffer>();

        internal StandInSolution(StandInDTE dte)
        {
            _dte = dte;
            _projectsCollection = new StandInProjects(_projects);
            _build = new StandInSolutionBuild(this);
        }

        /// <summary>
        /// The open folder, or "" when none is open.
        /// </summary>
        internal string FullName { get; private set; } = "";

        public bool IsOpen { get; private set; }

        public SolutionBuild SolutionBuild
        {
            get { return _build; }
        }

        public Projects Projects
        {
            get { return _projectsCollection; }
        }

        public IEnumerator GetEnumerator()
        {
            return _projects.ToList().GetEnumerator();
        }

        /// <summary>
        /// Grows with every edit and with every opening and closing of the folder, so the
        /// compilations know when to be made again.
        /// </summary>
        internal int Changes { get; set; }

        internal IEnumerable<StandInProject> StandInProjects
        {
            get { return _projects; }
        }

        /// <summary>
        /// Opens the folder: each project file under it, outside bin and obj folders, is a project,
        /// in the order of their paths; without any the folder itself is one project. An open
        /// solution is closed first. Raises SolutionEvents.Opened once the projects are loaded.
        /// </summary>
        public void Open(string folder)
        {
            folder = Path.GetFullPath(folder);
            if (!Directory.Exists(folder))
                throw new DirectoryNotFoundException("Folder not found: " + folder);
            if (IsOpen)
                close();

            FullName = folder;
            var projectFiles = findProjectFiles(folder).ToList();
            if (projectFiles.Count == 0)
                _projects.Add(new StandInProject(this, ProjectFile.ForFolder(folder)));
            foreach (var path in projectFiles)
                _projects.Add(new StandInProject(this, ProjectFile.Read(path)));
            IsOpen = true;
            Changes++;
            _dte.StandInEvents.Solution.RaiseOpened();
        }

        /// <summary>
        /// Closes the solution and raises SolutionEvents.AfterClosing.
        /// </summary>
        private void close()
        {
            if (!IsOpen)
                return;
            foreach (var project in _projects)
                project.Detach();
            _projects.Clear();
            _buffers.Clear();
            IsOpen = false;
            FullName = "";
            Changes++;
            _dte.StandInEvents.Solution.RaiseAfterClosing();
        }

        /// <summary>
        /// The text of the file, read once and shared by every item of it.
        /// </summary>
        internal TextBuffer GetBuffer(string path, StandInProjectItem item)
        {
            TextBuffer buffer;
            if (!_buffers.TryGetValue(path, out buffer))
                _buffers[path] = buffer = new TextBuffer(_dte, path, item);
            return buffer;
        }

        internal StandInProject FindProject(string fullName)
        {
            return _projects.FirstOrDefault(project => string.Equals(project.FullName, fullName, StringComparison.Ordinal));
        }

        /// <summary>
        /// Path of the project relative to the solution folder, as SolutionBuild.StartupProjects
        /// names projects.
        /// </summary>
        internal string UniqueNameOf(string fullName)
        {
            var root = FullName.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var name = fullName.StartsWith(root, StringComparison.Ordinal) ? fullName.Substring(root.Length) : fullName;
            name = name.TrimEnd(Path.DirectorySeparatorChar);
            return name == "" ? Path.GetFileName(FullName.TrimEnd(Path.DirectorySeparatorChar)) : name;
        }

        private static IEnumerable<string> findProjectFiles(string folder)
        {
            var name = Path.GetFileName(folder);
            if (name == "bin" || name == "obj" || name.StartsWith("."))
                yield break;
            foreach (var file in Directory.GetFiles(folder, "*.csproj").OrderBy(file => file, StringComparer.Ordinal))
                yield return file;
            foreach (var sub in Directory.GetDirectories(folder).OrderBy(sub => sub, StringComparer.Ordinal))
                foreach (var file in findProjectFiles(sub))
                    yield return file;
        }
    }

    /// <summary>
    /// The projects of the solution; Item takes a 1-based index, a name or a unique name.
    /// </summary>
    internal class StandInProjects : Projects
    {
        private readonly List<StandInProject> _projects;

        internal StandInProjects(List<StandInProject> projects)
        {
            _projects = projects;
        }

        public Project Item(object index)
        {
            if (index is int)
                return _projects[(int)index - 1];
            var name = index as string;
            var project = _projects.FirstOrDefault(p => p.Name == name || p.UniqueName == name);
            if (project == null)
                throw new ArgumentException("No such project: " + index);
            return project;
        }

        public int Count
        {
            get { return _projects.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return _projects.ToList().GetEnumerator();
        }
    }

    /// <summary>
    /// The build state of the solution. Nothing is built, and the startup project is the first
    /// application project, else the first project.
    /// </summary>
    internal class StandInSolutionBuild : SolutionBuild
    {
        private readonly StandInSolution _solution;

        internal StandInSolutionBuild(StandInSolution solution)
        {
            _solution = solution;
        }

        public vsBuildState BuildState
        {
            get { return vsBuildState.vsBuildStateNotStarted; }
        }

        /// <summary>
        /// An array of unique names, as Visual Studio gives it.
        /// </summary>
        public object StartupProjects
        {
            get
            {
                var projects = _solution.StandInProjects.ToList();
                var startup = projects.FirstOrDefault(project => project.File.IsExe) ?? projects.FirstOrDefault();
                return startup == null ? new object[0] : new object[] { startup.UniqueName };
            }
            set { throw new NotImplementedException(); }
        }
    }
}
