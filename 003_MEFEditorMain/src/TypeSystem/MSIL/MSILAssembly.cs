using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mono.Cecil;

using MEFEditor.ExtensionPoints;
using MEFEditor.Main.ChangesHandling;
using MEFEditor.Main.Tools;

namespace MEFEditor.Main.TypeSystem.MSIL
{
    /// <summary>
    /// <see cref="IAssembly"/> read from a compiled file with Cecil.
    /// </summary>
    internal class MSILAssembly : IAssembly
    {
        private string _path;
        private AssemblyDefinition _assembly;
        private List<string> _componentNames = new List<string>();
        private IType[] _components;

        /// <exception cref="System.BadImageFormatException">The file is not an assembly.</exception>
        public MSILAssembly(string path)
        {
            _path = Path.GetFullPath(path);
            _assembly = AssemblyDefinition.ReadAssembly(_path);
            Name = _assembly.Name.Name;
            TypesManager = new TypesManager(this, false);
            References = new IAssembly[0];
            // A rebuilt file, or one added beside it, invalidates what was read.
            Dependencies = new IDependency[] { FileSystemChanges.GetFolderDependency(Path.GetDirectoryName(_path)) };
        }

        public string Name { get; private set; }
        public TypesManager TypesManager { get; private set; }
        public IAssembly[] References { get; private set; }
        public IDependency[] Dependencies { get; private set; }

        /// <summary>
        /// Adds a definition for every top-level type and loads the referenced assemblies that lie
        /// beside the file. Nested types are left out: their Cecil names ("Outer/Inner") are not
        /// the names the editor looks up.
        /// </summary>
        /// <param name="componentTest">If true, the types are checked for component attributes.</param>
        /// <param name="dirty">If true, method bodies are not interpreted.</param>
        public void BuildAssembly(bool componentTest, bool dirty)
        {
            foreach (ModuleDefinition module in _assembly.Modules)
                foreach (TypeDefinition type in module.Types)
                    addType(type, componentTest, dirty);

            var references = new List<IAssembly>();
            var folder = Path.GetDirectoryName(_path);
            foreach (AssemblyNameReference reference in _assembly.MainModule.AssemblyReferences)
            {
                var referencePath = Path.Combine(folder, reference.Name + ".dll");
                if (!File.Exists(referencePath))
                    continue;

                var assembly = AssemblyLoader.LoadAssembly(referencePath, false, true);
                if (assembly != null)
                    references.Add(assembly);
            }
            References = references.ToArray();
        }

        /// <summary>
        /// Compiler-generated types, such as &lt;Module&gt;, cannot be named in source and are
        /// left out.
        /// </summary>
        private void addType(TypeDefinition type, bool componentTest, bool dirty)
        {
            if (type.Name.StartsWith("<"))
                return;

            var definition = new MSILTypeDefinition(type, componentTest, dirty);
            TypesManager.AddDefinition(definition);
            if (definition.IsComponent && !definition.RawName.Contains('<'))
                _componentNames.Add(definition.RawName);
        }

        /// <summary>
        /// Component types, built when first asked for. Generic definitions are left out, because
        /// only their closed forms can be built.
        /// </summary>
        public IType[] Components
        {
            get
            {
                if (_components == null)
                    _components = _componentNames.Select(FindType).Where(type => type != null && type.ComponentInfo != null).ToArray();
                return _components;
            }
        }

        public IType FindType(string fullName)
        {
            return TypeTools.FindType(fullName, this, TypesManager);
        }

        public IType NonRecursiveFindType(string fullname)
        {
            return TypesManager.FindType(fullname);
        }

        public string GetRawname(string signature)
        {
            return TypeTools.GetRawname(signature, this);
        }

        public string NonRecursiveGetRawname(string signature)
        {
            return TypesManager.GetRawname(signature);
        }
    }
}
