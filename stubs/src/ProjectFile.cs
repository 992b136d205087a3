// Stand-in for Visual Studio (not Visual Studio itself): reads what the stand-in needs from a
// project file (source files, assembly references, project references, output path) for the
// Debug|AnyCPU configuration. It is no MSBuild: it reads the property groups and item groups of
// the project file and of the nearest Directory.Build.props, expands $(Property) references,
// evaluates simple conditions and expands * and ** in paths. Package references are not read.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace VisualStudioStandIn
{
    internal class ProjectFile
    {
        internal const string Configuration = "Debug";
        internal const string Platform = "AnyCPU";

        private readonly Dictionary<string, string> _properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly List<string> _compileIncludes = new List<string>();
        private readonly List<string> _compileRemoves = new List<string>();

        private ProjectFile(string fullName, string directory, string name)
        {
            FullName = fullName;
            Directory = directory;
            Name = name;
            References = new List<string>();
            ProjectReferences = new List<string>();
        }

        /// <summary>
        /// The project file, or for a folder without one the folder with a closing separator.
        /// </summary>
        internal string FullName { get; private set; }

        internal string Directory { get; private set; }

        internal string Name { get; private set; }

        internal List<string> SourceFiles { get; private set; }

        /// <summary>
        /// Paths of the referenced assemblies that were found.
        /// </summary>
        internal List<string> References { get; private set; }

        /// <summary>
        /// Full paths of the referenced project files.
        /// </summary>
        internal List<string> ProjectReferences { get; private set; }

        /// <summary>
        /// Output folder relative to the project folder, with '/' separators and a closing '/'.
        /// </summary>
        internal string OutputPath { get; private set; }

        internal string AssemblyName { get; private set; }

        internal bool IsExe { get; private set; }

        /// <summary>
        /// Full path of the assembly the project builds.
        /// </summary>
        internal string OutputAssembly
        {
            get { return Path.GetFullPath(Path.Combine(Directory, OutputPath, AssemblyName + (IsExe ? ".exe" : ".dll"))); }
        }

        /// <summary>
        /// The folder holding the .NET Framework assemblies the stand-in runs on.
        /// </summary>
        internal static string FrameworkDirectory
        {
            get { return Path.GetDirectoryName(typeof(object).Assembly.Location); }
        }

        /// <summary>
        /// A folder without a project file is one project of all its C# files, built into the folder
        /// itself. It references the framework assemblies (as every project does) and the editor's
        /// MEFEditor.ExtensionPoints, found where it is loaded from, since code with composition
        /// points always references it for their attribute.
        /// </summary>
        internal static ProjectFile ForFolder(string folder)
        {
            folder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar);
            var file = new ProjectFile(folder + Path.DirectorySeparatorChar, folder, Path.GetFileName(folder));
            file.OutputPath = "";
            file.AssemblyName = file.Name;
            file.SourceFiles = SourceFilesUnder(folder).ToList();
            file.References.Add(typeof(MEFEditor.CompositionPointAttribute).Assembly.Location);
            return file;
        }

        internal static ProjectFile Read(string path)
        {
            path = Path.GetFullPath(path);
            var directory = Path.GetDirectoryName(path);
            var file = new ProjectFile(path, directory, Path.GetFileNameWithoutExtension(path));
            var project = XDocument.Load(path).Root;
            bool isSdk = project.Attribute("Sdk") != null;

            file._properties["Configuration"] = Configuration;
            file._properties["Platform"] = Platform;
            file._properties["MSBuildProjectDirectory"] = directory;
            file._properties["MSBuildProjectName"] = file.Name;
            file._properties["MSBuildProjectFullPath"] = path;

            var props = findUpwards(directory, "Directory.Build.props");
            if (props != null)
                file.evaluate(XDocument.Load(props).Root, props);
            file.evaluate(project, path);

            file.AssemblyName = file.property("AssemblyName") ?? file.Name;
            var outputType = file.property("OutputType") ?? "Library";
            file.IsExe = outputType.Equals("Exe", StringComparison.OrdinalIgnoreCase) || outputType.Equals("WinExe", StringComparison.OrdinalIgnoreCase);

            var output = file.property("OutputPath") ?? (isSdk ? "bin/" + Configuration + "/" : "bin/Debug/");
            output = output.Replace('\\', '/');
            if (output.Length > 0 && !output.EndsWith("/"))
                output += "/";
            var framework = file.property("TargetFramework");
            if (isSdk && framework != null && !"false".Equals(file.property("AppendTargetFrameworkToOutputPath"), StringComparison.OrdinalIgnoreCase))
                output += framework + "/";
            file.OutputPath = output;

            var sources = new List<string>();
            if (isSdk && !"false".Equals(file.property("EnableDefaultCompileItems"), StringComparison.OrdinalIgnoreCase))
                sources.AddRange(SourceFilesUnder(directory));
            foreach (var include in file._compileIncludes)
                sources.AddRange(expand(directory, include));
            var removed = new HashSet<string>(file._compileRemoves.SelectMany(remove => expand(directory, remove)));
            file.SourceFiles = sources.Where(source => !removed.Contains(source)).Distinct().ToList();
            return file;
        }

        /// <summary>
        /// The C# files under the folder, without the build output (bin, obj) and without the
        /// folders of other projects.
        /// </summary>
        internal static IEnumerable<string> SourceFilesUnder(string folder)
        {
            var files = new List<string>();
            collect(folder, true, files);
            return files;
        }

        private static void collect(string folder, bool isRoot, List<string> files)
        {
            var name = Path.GetFileName(folder);
            if (!isRoot && (name == "bin" || name == "obj" || name.StartsWith(".") || System.IO.Directory.GetFiles(folder, "*.csproj").Length > 0))
                return;
            files.AddRange(System.IO.Directory.GetFiles(folder, "*.cs").OrderBy(file => file, StringComparer.Ordinal));
            foreach (var sub in System.IO.Directory.GetDirectories(folder).OrderBy(sub => sub, StringComparer.Ordinal))
                collect(sub, false, files);
        }

        private static string findUpwards(string directory, string fileName)
        {
            for (var dir = directory; dir != null; dir = Path.GetDirectoryName(dir))
            {
                var candidate = Path.Combine(dir, fileName);
                if (File.Exists(candidate))
                    return candidate;
            }
            return null;
        }

        private string property(string name)
        {
            string value;
            return _properties.TryGetValue(name, out value) && value != "" ? value : null;
        }

        /// <summary>
        /// Reads the property groups and item groups of one file in document order.
        /// </summary>
        private void evaluate(XElement root, string filePath)
        {
            _properties["MSBuildThisFileDirectory"] = Path.GetDirectoryName(filePath) + Path.DirectorySeparatorChar;
            foreach (var group in root.Elements())
            {
                if (!condition(group))
                    continue;
                if (group.Name.LocalName == "PropertyGroup")
                {
                    foreach (var property in group.Elements().Where(condition))
                        _properties[property.Name.LocalName] = expandProperties(property.Value.Trim());
                }
                else if (group.Name.LocalName == "ItemGroup")
                {
                    foreach (var item in group.Elements().Where(condition))
                        addItem(item, Path.GetDirectoryName(filePath));
                }
            }
        }

        private void addItem(XElement item, string fileDirectory)
        {
            var include = expandProperties((string)item.Attribute("Include") ?? "");
            switch (item.Name.LocalName)
            {
                case "Compile":
                    if (include != "")
                        _compileIncludes.Add(include);
                    var remove = (string)item.Attribute("Remove");
                    if (remove != null)
                        _compileRemoves.Add(expandProperties(remove));
                    break;
                case "Reference":
                    var hint = item.Elements().FirstOrDefault(child => child.Name.LocalName == "HintPath");
                    var path = resolveReference(include, hint == null ? null : expandProperties(hint.Value.Trim()), fileDirectory);
                    if (path != null && !References.Contains(path))
                        References.Add(path);
                    break;
                case "ProjectReference":
                    if (include != "")
                        ProjectReferences.Add(Path.GetFullPath(Path.Combine(Directory, include.Replace('\\', '/'))));
                    break;
            }
        }

        /// <summary>
        /// A reference is found by its hint path, as a path of its own, or in the framework folder.
        /// </summary>
        private string resolveReference(string include, string hintPath, string fileDirectory)
        {
            if (hintPath != null)
            {
                var hinted = Path.GetFullPath(Path.Combine(fileDirectory, hintPath.Replace('\\', '/')));
                if (File.Exists(hinted))
                    return hinted;
            }
            if (include.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) || include.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
            {
                var own = Path.GetFullPath(Path.Combine(fileDirectory, include.Replace('\\', '/')));
                return File.Exists(own) ? own : null;
            }
            var name = include.Split(',')[0].Trim();
            var framework = Path.Combine(FrameworkDirectory, name + ".dll");
            return File.Exists(framework) ? framework : null;
        }

        private string expandProperties(string text)
        {
            return Regex.Replace(text, @"\$\(([A-Za-z0-9_.]+)\)", match =>
            {
                string value;
                return _properties.TryGetValue(match.Groups[1].Value, out value) ? value : "";
            });
        }

        /// <summary>
        /// Evaluates comparisons ('a' == 'b', 'a' != 'b') joined by 'and' or 'or', and Exists('path').
        /// Anything else counts as true.
        /// </summary>
        private bool condition(XElement element)
        {
            var text = (string)element.Attribute("Condition");
            if (string.IsNullOrWhiteSpace(text))
                return true;
            text = expandProperties(text);

            bool result = true, isAnd = true;
            foreach (var part in Regex.Split(text, @"\s+(and|or)\s+", RegexOptions.IgnoreCase))
            {
                if (part.Equals("and", StringComparison.OrdinalIgnoreCase) || part.Equals("or", StringComparison.OrdinalIgnoreCase))
                {
                    isAnd = part.Equals("and", StringComparison.OrdinalIgnoreCase);
                    continue;
                }
                bool value = true;
                var comparison = Regex.Match(part, @"'([^']*)'\s*(==|!=)\s*'([^']*)'");
                var exists = Regex.Match(part, @"(!?)\s*Exists\(\s*'([^']*)'\s*\)", RegexOptions.IgnoreCase);
                if (comparison.Success)
                    value = string.Equals(comparison.Groups[1].Value.Trim(), comparison.Groups[3].Value.Trim(), StringComparison.OrdinalIgnoreCase) == (comparison.Groups[2].Value == "==");
                else if (exists.Success)
                {
                    var path = Path.Combine(Directory, exists.Groups[2].Value.Replace('\\', '/'));
                    value = (File.Exists(path) || System.IO.Directory.Exists(path)) == (exists.Groups[1].Value == "");
                }
                result = isAnd ? result && value : result || value;
            }
            return result;
        }

        /// <summary>
        /// The files an item path names: one file, or the files matched by * (within a folder)
        /// and ** (any folders), for several paths separated by ';'.
        /// </summary>
        private static IEnumerable<string> expand(string directory, string include)
        {
            foreach (var raw in include.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var pattern = raw.Trim().Replace('\\', '/');
                if (pattern.IndexOf('*') < 0)
                {
                    var single = Path.GetFullPath(Path.Combine(directory, pattern));
                    if (File.Exists(single))
                        yield return single;
                    continue;
                }

                var segments = pattern.Split('/');
                int fixedCount = segments.TakeWhile(segment => segment.IndexOf('*') < 0).Count();
                var root = Path.GetFullPath(Path.Combine(directory, string.Join("/", segments.Take(fixedCount))));
                if (!System.IO.Directory.Exists(root))
                    continue;
                var rest = string.Join("/", segments.Skip(fixedCount));
                var regex = new Regex("^" + Regex.Escape(rest).Replace(@"\*\*/", "(.*/)?").Replace(@"\*\*", ".*").Replace(@"\*", "[^/]*") + "$");
                foreach (var file in System.IO.Directory.GetFiles(root, "*", SearchOption.AllDirectories).OrderBy(file => file, StringComparer.Ordinal))
                {
                    var relative = file.Substring(root.Length).TrimStart(Path.DirectorySeparatorChar).Replace(Path.DirectorySeparatorChar, '/');
                    if (regex.IsMatch(relative))
                        yield return file;
                }
            }
        }
    }
}
