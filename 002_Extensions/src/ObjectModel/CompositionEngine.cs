using System.Collections.Generic;
using System.Linq;
using MEFEditor.ExtensionPoints;
using Extensions.Globals.Primitives;

namespace Extensions.ObjectModel
{
    /// <summary>
    /// Simulates a MEF composition over part instances. Parts that are already constructed are
    /// composed as given (like ComposeParts arguments); parts that aren't constructed come from
    /// catalogs and are created only when an import needs them. Imports are matched to exports by
    /// contract, their cardinality is checked, and only when every check passes are the parts
    /// created and the imports set, through the interpreter.
    /// </summary>
    class CompositionEngine
    {
        const string ArrayHead = "System.Array<";
        const string EnumerableHead = "System.Collections.Generic.IEnumerable<";
        const string CollectionHead = "System.Collections.Generic.ICollection<";

        /// <summary>
        /// A part taking part in the composition.
        /// </summary>
        class Part
        {
            public IInstance Instance;
            public IComponentInfo Info;
            /// <summary>A part that isn't constructed yet comes from a catalog.</summary>
            public bool IsCatalogPart;
            /// <summary>A catalog part whose imports can't be satisfied; its exports are unusable.</summary>
            public bool IsRejected;
            /// <summary>Set while the part is being composed, so cycles of imports end.</summary>
            public bool Started;
            public readonly List<ImportPoint> Imports = new List<ImportPoint>();
            public readonly List<ExportPoint> Exports = new List<ExportPoint>();
        }

        class ExportPoint
        {
            public Part Part;
            public IExport Export;
            public JoinPoint Point;
        }

        class ImportPoint
        {
            public Part Part;
            public IImport Import;
            public JoinPoint Point;
            public List<ExportPoint> Candidates;
            public readonly List<Join> Joins = new List<Join>();

            /// <summary>Imports of an importing constructor, needed before the part exists.</summary>
            public bool IsPrerequisity { get { return Import.ImportCtor != null; } }
        }

        readonly IInstanceCreator _creator;
        readonly List<Part> _parts = new List<Part>();
        readonly List<JoinPoint> _points = new List<JoinPoint>();
        readonly List<string> _errors = new List<string>();

        CompositionEngine(IExecInfo info)
        {
            _creator = info.InstanceCreator;
        }

        /// <summary>
        /// Composes the given parts and reports their joins, join points and errors. Nothing is
        /// created or set when an import fails.
        /// </summary>
        public static CompositionResult Compose(IExecInfo info, IEnumerable<IInstance> parts)
        {
            var engine = new CompositionEngine(info);
            engine.load(parts);
            engine.rejectParts();
            var joins = engine.createJoins();
            engine.checkImports();
            if (engine._errors.Count == 0)
                engine.satisfy();

            var error = engine._errors.Count == 0 ? null : string.Join("\n", engine._errors);
            return new CompositionResult(joins.ToArray(), engine._points.ToArray(), error);
        }

        #region Matching

        /// <summary>
        /// Creates a join point for every import, export and self export of every component.
        /// </summary>
        void load(IEnumerable<IInstance> instances)
        {
            foreach (var instance in instances.Distinct())
            {
                var info = instance.CreationType == null ? null : instance.CreationType.ComponentInfo;
                if (info == null)
                    continue;

                var part = new Part { Instance = instance, Info = info, IsCatalogPart = !instance.IsConstructed };
                foreach (var export in info.SelfExports.Concat(info.Exports))
                    part.Exports.Add(new ExportPoint { Part = part, Export = export, Point = createPoint(instance, export) });

                foreach (var import in info.Imports)
                {
                    // A constructed part has no use for the imports of its constructor.
                    if (import.ImportCtor != null && !part.IsCatalogPart)
                        continue;
                    part.Imports.Add(new ImportPoint { Part = part, Import = import, Point = createPoint(instance, import) });
                }
                _parts.Add(part);
            }
        }

        JoinPoint createPoint(IInstance instance, object point)
        {
            var joinPoint = new JoinPoint(instance, point);
            _points.Add(joinPoint);
            return joinPoint;
        }

        /// <summary>
        /// Rejects, until nothing changes, every catalog part with an import that the exports of
        /// the parts left can't satisfy, as MEF does before it composes.
        /// </summary>
        void rejectParts()
        {
            var changed = true;
            while (changed)
            {
                changed = false;
                foreach (var part in _parts.Where(p => p.IsCatalogPart && !p.IsRejected))
                {
                    foreach (var import in part.Imports)
                    {
                        var reason = cardinalityError(import, findExports(import.Import));
                        if (reason == null)
                            continue;

                        part.IsRejected = changed = true;
                        import.Point.Warning = string.Format("{0} The part '{1}' is rejected.", reason, typeName(part));
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Joins each import with every export that matches it.
        /// </summary>
        List<Join> createJoins()
        {
            var joins = new List<Join>();
            foreach (var import in _parts.SelectMany(p => p.Imports))
            {
                import.Candidates = findExports(import.Import);
                foreach (var export in import.Candidates)
                {
                    var join = new Join(import.Point, export.Point);
                    import.Joins.Add(join);
                    joins.Add(join);
                }
            }
            return joins;
        }

        /// <summary>
        /// Exports of the parts that aren't rejected with the import's contract and with every
        /// metadata key that the import's metadata view reads.
        /// </summary>
        List<ExportPoint> findExports(IImport import)
        {
            var requiredKeys = metadataKeys(import);
            return _parts
                .Where(p => !p.IsRejected)
                .SelectMany(p => p.Exports)
                .Where(e => e.Export.Contract == import.Contract)
                .Where(e => requiredKeys.All(key => e.Export.Meta != null && e.Export.Meta.Data.ContainsKey(key)))
                .ToList();
        }

        static IEnumerable<string> metadataKeys(IImport import)
        {
            var typeInfo = import.ImportTypeInfo;
            if (typeInfo == null || typeInfo.MetaDataType == null || typeInfo.MetaDataType.Methods == null)
                return new string[0];

            return typeInfo.MetaDataType.Methods
                .Where(m => m.Signature.StartsWith("get_") && m.ParametersInfo.Parameters.Length == 0)
                .Select(m => m.Signature.Substring(4))
                .ToArray();
        }

        /// <summary>
        /// Null when the number of exports suits the import: any number for ImportMany, exactly
        /// one otherwise, or none when the import allows default.
        /// </summary>
        static string cardinalityError(ImportPoint import, List<ExportPoint> exports)
        {
            if (import.Import.AllowMany)
                return collectionHead(import.Import) != null ? null : string.Format(
                    "The type of ImportMany '{0}' is no array, IEnumerable<T> or ICollection<T>.", import.Import.Contract);
            if (exports.Count > 1)
                return string.Format("More than one export was found that matches the constraint: ContractName '{0}'.", import.Import.Contract);
            if (exports.Count == 0 && !import.Import.AllowDefault)
                return string.Format("No exports were found that match the constraint: ContractName '{0}'.", import.Import.Contract);
            return null;
        }

        /// <summary>
        /// Checks the imports of the given parts and of the catalog parts that they need, and that
        /// those catalog parts can be created.
        /// </summary>
        void checkImports()
        {
            foreach (var import in _parts.Where(p => !p.IsCatalogPart).SelectMany(p => p.Imports))
            {
                var reason = cardinalityError(import, import.Candidates);
                if (reason != null)
                    fail(import, reason);
            }

            foreach (var part in neededCatalogParts())
            {
                if (part.Info.ImportingConstructor == null)
                    failPart(part, string.Format("Cannot create an instance of type '{0}' because a constructor could not be selected for construction. Ensure that the type either has a default constructor, or a single constructor marked with the 'System.ComponentModel.Composition.ImportingConstructorAttribute'.", typeName(part)));
                else if (needsItself(part, part, new HashSet<Part>()))
                    failPart(part, string.Format("Cannot create an instance of type '{0}' because its importing constructor needs the part itself.", typeName(part)));
            }
        }

        /// <summary>
        /// Catalog parts that the given parts reach through their imports.
        /// </summary>
        IEnumerable<Part> neededCatalogParts()
        {
            var needed = new List<Part>();
            var queue = new Queue<Part>(_parts.Where(p => !p.IsCatalogPart));
            while (queue.Count > 0)
            {
                foreach (var export in queue.Dequeue().Imports.SelectMany(i => i.Candidates))
                {
                    if (!export.Part.IsCatalogPart || needed.Contains(export.Part))
                        continue;
                    needed.Add(export.Part);
                    queue.Enqueue(export.Part);
                }
            }
            return needed;
        }

        /// <summary>
        /// Whether the constructor of the part needs, not lazily, the given catalog part.
        /// </summary>
        static bool needsItself(Part part, Part needed, HashSet<Part> visited)
        {
            if (!visited.Add(part))
                return false;

            foreach (var import in part.Imports.Where(i => i.IsPrerequisity && !isLazy(i.Import)))
                foreach (var export in import.Candidates.Where(e => e.Part.IsCatalogPart))
                    if (export.Part == needed || needsItself(export.Part, needed, visited))
                        return true;
            return false;
        }

        #endregion

        #region Satisfying

        /// <summary>
        /// Composes every given part; catalog parts are composed when an import needs them.
        /// </summary>
        void satisfy()
        {
            foreach (var part in _parts.Where(p => !p.IsCatalogPart))
                compose(part);
        }

        /// <summary>
        /// Creates the part if it isn't constructed yet, then sets its imports. A part that is
        /// already being composed (a cycle of imports) is left as it is.
        /// </summary>
        void compose(Part part)
        {
            if (part.Started)
                return;
            part.Started = true;

            if (!part.Instance.IsConstructed)
            {
                var arguments = part.Imports.Where(i => i.IsPrerequisity).Select(i => importValue(i)).ToArray();
                part.Instance.CallMethod(part.Info.ImportingConstructor, new CallInfo(null, arguments));
            }

            foreach (var import in part.Imports.Where(i => !i.IsPrerequisity))
            {
                var value = importValue(import);
                if (value != null && import.Import.Setter != null)
                    part.Instance.CallMethod(import.Import.Setter, new CallInfo(null, value));
            }
        }

        /// <summary>
        /// The value for the import: null when an existing collection was filled instead, the null
        /// instance when nothing is exported and the import allows default.
        /// </summary>
        IInstance importValue(ImportPoint import)
        {
            var candidates = import.Candidates;
            if (!import.Import.AllowMany)
                return candidates.Count == 0 ? _creator.Null : itemValue(import, null, candidates[0]);

            var importType = import.Import.ImportTypeInfo.ImportType;
            var head = collectionHead(import.Import);
            var itemType = firstGenericArgument(head);
            var items = candidates.Select(e => itemValue(import, itemType, e)).ToList();

            if (head.StartsWith(ArrayHead))
                return _creator.CreateInstance(ArrayHead + itemType + ",1>", ArrayDirectLoad.FromEnumerable(items));
            if (head.StartsWith(EnumerableHead))
                return _creator.CreateInstance(importType.FullName, items);
            return fillCollection(import, head, items);
        }

        /// <summary>
        /// Adds the items to the collection that the importing member holds, through the Add method
        /// of its ICollection&lt;T&gt;. A member holding null gets a new collection of its type.
        /// </summary>
        IInstance fillCollection(ImportPoint import, string collectionType, List<IInstance> items)
        {
            var part = import.Part.Instance;
            var importType = import.Import.ImportTypeInfo.ImportType;
            IInstance collection = null;

            var setter = import.Import.Setter;
            var getter = setter == null ? null : part.Type.GetOverloads("get_" + setter.Signature.Substring(4))
                .FirstOrDefault(m => m.ParametersInfo.Parameters.Length == 0);
            if (getter != null)
                collection = part.CallMethod(getter, new CallInfo(null));

            var isNew = collection == null || collection.Type == null || collection.Type.FullName == "System.Null";
            if (isNew)
            {
                var constructor = importType.Constructors
                    .FirstOrDefault(c => !c.IsStatic && c.ParametersInfo.Parameters.Length == 0);
                if (constructor == null)
                {
                    fail(import, string.Format("Cannot create the collection of type '{0}' for ImportMany '{1}': it has no parameterless constructor.", importType.FullName, import.Import.Contract));
                    return null;
                }
                collection = _creator.ConstructInstance(importType, constructor, new CallInfo(null));
            }

            var add = Tools.GetICollectionAdd(collectionType);
            if (add == null)
            {
                fail(import, string.Format("Cannot find the Add method of '{0}' for ImportMany '{1}'.", collectionType, import.Import.Contract));
                return null;
            }
            foreach (var item in items)
                collection.CallMethod(add, new CallInfo(null, item));

            return isNew ? collection : null;
        }

        /// <summary>
        /// The exported value, or a Lazy that loads it and carries the export's metadata; the Lazy
        /// is of the given item type, or of the import type when that is null.
        /// </summary>
        IInstance itemValue(ImportPoint import, string itemType, ExportPoint export)
        {
            if (!isLazy(import.Import))
                return exportValue(export);

            var storage = new ValueWithMetadata(() => exportValue(export));
            var metadataType = import.Import.ImportTypeInfo.MetaDataType;
            if (metadataType != null)
                storage.Metadata = _creator.CreateInstance("System.Proxy<" + metadataType.FullName + ">",
                    new MEFEditor.Main.ObjectModel.ProxyMethodCall((method, info) => metadataValue(export.Export.Meta, method)));

            return _creator.CreateInstance(itemType ?? import.Import.ImportTypeInfo.ImportType.FullName, storage);
        }

        /// <summary>
        /// Reads a property of a metadata view: the value of its key, an array of the values when
        /// the key is multiple.
        /// </summary>
        IInstance metadataValue(IMetaExport metadata, IMethodInfo method)
        {
            IEnumerable<IInstance> values = null;
            if (metadata == null || !method.Signature.StartsWith("get_") || !metadata.Data.TryGetValue(method.Signature.Substring(4), out values))
                return _creator.Null;

            if (metadata.IsMultiple(method.Signature.Substring(4)))
                return _creator.CreateInstance(method.ReturnType, ArrayDirectLoad.FromEnumerable(values));
            return values.First();
        }

        /// <summary>
        /// The exporting part itself for a self export, else what its getter returns; the part is
        /// composed first.
        /// </summary>
        IInstance exportValue(ExportPoint export)
        {
            compose(export.Part);
            var getter = export.Export.Getter;
            if (getter == null)
                return export.Part.Instance;
            return export.Part.Instance.CallMethod(getter, new CallInfo(null));
        }

        #endregion

        #region Reporting

        void fail(ImportPoint import, string reason)
        {
            import.Point.Error = reason;
            foreach (var join in import.Joins)
                join.IsErrorJoin = true;

            var part = typeName(import.Part);
            var member = import.IsPrerequisity ? ".ctor" : import.Import.Setter.Signature.Substring(4);
            _errors.Add(string.Format("{0} Resulting in: Cannot set import '{1}.{2} (ContractName=\"{3}\")' on part '{1}'.",
                reason, part, member, import.Import.Contract));
        }

        void failPart(Part part, string reason)
        {
            foreach (var export in part.Exports)
                export.Point.Error = reason;
            _errors.Add(reason);
        }

        static string typeName(Part part)
        {
            return part.Instance.CreationType.FullName;
        }

        #endregion

        #region Import types

        static bool isLazy(IImport import)
        {
            return import.ImportTypeInfo != null && import.ImportTypeInfo.IsItemLazy;
        }

        /// <summary>
        /// The closest array, IEnumerable&lt;T&gt; or ICollection&lt;T&gt; type among the import
        /// type and its ancestors, e.g. System.Collections.Generic.ICollection&lt;Ns.IFoo&gt; for
        /// a List&lt;Ns.IFoo&gt;; null when there is none.
        /// </summary>
        static string collectionHead(IImport import)
        {
            if (import.ImportTypeInfo == null)
                return null;

            string found = null;
            import.ImportTypeInfo.ImportType.ForEachBaseType(name =>
            {
                if (name.StartsWith(ArrayHead) || name.StartsWith(EnumerableHead) || name.StartsWith(CollectionHead))
                    found = name;
                return found != null;
            });
            return found;
        }

        /// <summary>
        /// The first generic argument of a generic type name: Ns.IFoo for System.Array&lt;Ns.IFoo,1&gt;.
        /// </summary>
        static string firstGenericArgument(string typeName)
        {
            var start = typeName.IndexOf('<') + 1;
            var depth = 0;
            for (var i = start; i < typeName.Length; i++)
            {
                var c = typeName[i];
                if (c == '<')
                    depth++;
                else if (c == '>' && depth > 0)
                    depth--;
                else if ((c == ',' || c == '>') && depth == 0)
                    return typeName.Substring(start, i - start);
            }
            return typeName.Substring(start);
        }

        #endregion
    }
}
