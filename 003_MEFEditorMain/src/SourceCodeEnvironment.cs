using System;
using System.IO;

using System.Windows.Forms;
using System.Linq;

using MEFEditor.ExtensionPoints;
using MEFEditor.Main.Tools;
using MEFEditor.Main.TypeSystem.MSIL;

using Project = EnvDTE.Project;


namespace MEFEditor.Main
{
    /// <summary>
    /// holder for main environment entities
    /// keeps DTE object
    /// helper for getting current solution entities
    /// </summary>
    static class SourceCodeEnvironment
    {
        /// <summary>
        /// Stays null until SetDTE runs, and the getters below then fall back to null or ".".
        /// </summary>
        static EnvDTE.DTE _dte;

        static IEnvironmentInfo environmentInfo;
        public static IEnvironmentInfo EnvironmentInfo
        {
            get { return environmentInfo; }
            private set { environmentInfo = value; }
        }

        /// <summary>
        /// EnvironmentInfo is created once, when the class is first used, and is never replaced
        /// afterwards.
        /// </summary>
        static SourceCodeEnvironment()
        {
            EnvironmentInfo = new MEFEditor.Main.Tools.EnvironmentInfo();
        }

        /// <summary>
        /// DTE service getter from Extension package
        /// <see cref="EnvDTE.DTE"/>
        /// </summary>
        /// <param name="dte">visual studio DTE object getter from package</param>
        public static void SetDTE(EnvDTE.DTE dte)
        {
            _dte = dte;
        }

        /// <summary>
        /// startup project from solutionBuild startupProjects array
        /// when multiple startup projects are set,
        /// priority is on first in array
        /// </summary>
        public static Project StartupProject
        {
            get
            {
                if (_dte == null || _dte.Solution == null) return null;
                // StartupProjects holds project unique names; only the first one is used.
                Array startUpProjArr = (Array)_dte.Solution.SolutionBuild.StartupProjects;
                if (startUpProjArr.Length > 0)
                {
                    string projName = startUpProjArr.GetValue(0) as String;
                    // Only projects known to CodeModelManager are searched, so a startup project
                    // missing there falls through to the default below.
                    foreach (Project project in ChangesHandling.CodeModelManager.Projects)
                        if (project.UniqueName == projName) return project;
                }

                // Automation collections are 1-based, so Item(1) is the first project in the
                // solution.
                if (_dte.Solution.Projects.Count > 0) return _dte.Solution.Projects.Item(1);
                else return null;
            }
        }

        public static string OutputPath(Project project)
        {
            // Returns null when there is no active configuration or no OutputPath property, and
            // callers treat null as "use the current directory".
            if (project.ConfigurationManager == null || project.ConfigurationManager.ActiveConfiguration == null) return null;
            var property = project.ConfigurationManager.ActiveConfiguration.Properties.Item("OutputPath");
            if (property == null) return null;

            return property.Value.ToString();
        }

        /// <summary>
        /// current startup project path getter
        /// if cannot find valid path returns .
        /// </summary>
        public static string CurrentProjectPath
        {
            get
            {
                Project startUpProject = SourceCodeEnvironment.StartupProject;
                // An empty FullName, such as a project without a file, would give no usable
                // directory, so "." is returned instead.
                if (startUpProject == null || startUpProject.FullName == "") return ".";

                var currentPath = Path.GetDirectoryName(startUpProject.FullName);
                return currentPath;
            }
        }

        /// <summary>
        /// current startup project build (debug, release, sth else) path getter
        /// if cannot find valid path returns .
        /// </summary>
        public static string CurrentOutputPath
        {
            get
            {
                Project startUpProject = SourceCodeEnvironment.StartupProject;
                if (startUpProject == null) return ".";

                string outputPath = OutputPath(startUpProject);
                if (outputPath == null) return ".";

                // OutputPath is relative to the project folder, for example "C:\Src\App" combined
                // with "bin\Debug\" gives "C:\Src\App\bin\Debug\".
                var currentPath = Path.GetDirectoryName(startUpProject.FullName);
                var newPath = Path.Combine(currentPath, outputPath);
                return newPath;
            }
        }
    }
}
