/*
 * Gives the interpreter a runtime model of CompositionContainer: two constructors, ComposeParts
 * and Compose run as managed methods over interpreted instances. Container state is kept on the
 * exec info through GetData and SetData: the parts passed so far, the catalog instance and the
 * latest composition result. Each compose call adds parts to or removes them from the stored list,
 * joins that list with the catalog's parts for that one composition, and passes both to
 * CompositionEngine.Compose, storing what it returns. When call editations are present, the
 * constructors and ComposeParts also register accepters and removers, so the editor can attach
 * parts or a catalog to the container's calls or take them away.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Windows.Forms;
using MEFEditor.ExtensionPoints;

namespace Extensions.ObjectModel
{
    /// <summary>
    /// Represents information about CompositionContanier class - invokable
    /// </summary>
    [Export(typeof(ITypeDefinition))]
    internal class CompositionContainerDefinition : RuntimeTypeDefinition
    {
        public const string CatalogProperty = "_Catalog";
        public const string CompositionResult = "_CompositionResult";
        public const string ComposePartsProperty = "_ComposeParts";

        /// <summary>
        /// Both constructors are registered under the name "CompositionContainer"; ComposeParts is
        /// marked parametric, which goes with _composeParts looping over however many arguments it
        /// receives.
        /// </summary>
        public CompositionContainerDefinition()
        {
            _rawName = typeof(CompositionContainer).FullName;

            var constructPart = Create(_construct, RawName);
            constructPart.IsConstructor = true;

            var constructCatalog = Create(_constructCatalog, RawName, Tools.ComposablePartCatalog);
            constructCatalog.IsConstructor = true;

            var composePart = Create(_composeParts, "System.Void", "System.Object");
            composePart.SetParametric();

            var compose = Create(_compose, "System.Void", (typeof(CompositionBatch)).FullName);

            AddMethod("CompositionContainer", constructPart, false);
            AddMethod("CompositionContainer", constructCatalog, false);
            AddMethod("ComposeParts", composePart, false);
            AddMethod("Compose", compose, false);
        }

        /// <summary>
        /// Parameterless constructor: no catalog is stored, and the container accepts a catalog
        /// through its constructor call's argument accepter.
        /// </summary>
        internal IInstance _construct(IExecInfo info)
        {
            initEditations(info, true);
            initProperties(info);
            return info.This;
        }

        /// <summary>
        /// The catalog argument is checked first, then stored, then registered as a child of the
        /// container with an optional remover of argument 0.
        /// </summary>
        internal IInstance _constructCatalog(IExecInfo info)
        {
            Tools.TestNullArg(0, "catalog", info);
            var callInfo = info.CallInfo;
            var catalog = callInfo.Arguments[0].Instance;

            initEditations(info, false);
            initProperties(info, catalog);
            
            var provider = callInfo.CallEditations;
            if (provider != null)
            {
                var remover = callInfo.CallEditations.ArgumentRemover(0);
                remover.IsOptional = true;
                info.This.Editations.AddChild(catalog, remover);
            }
            
            return info.This;
        }

        /// <summary>
        /// Parts passed here are appended to the stored list, so they take part in later
        /// compositions too, while catalog parts are fetched again on each call and never stored.
        /// Removers are optional only when several parts are passed: ComposeParts(a, b) marks both
        /// optional, ComposeParts(a) does not.
        /// </summary>
        internal IInstance _composeParts(IExecInfo info)
        {
            var parts = getComposeParts(info);
            var catalogParts = getPartsFromCatalog(info);

            var callInfo = info.CallInfo;
            var callProvider = callInfo.CallEditations;
            var arguments = callInfo.Arguments;

            var isOptional = arguments.Length>1;

            for (var i = 0; i < arguments.Length; i++)
            {
                Tools.TestNullArg(i, "part", info);
                var partInstance = arguments[i].Instance;
                parts.Add(partInstance);

                if (callProvider == null) continue;

                var remover = callProvider.ArgumentRemover(i);
                remover.IsOptional = isOptional;
                info.This.Editations.AddChild(partInstance, remover);
            }

            var unionParts = new List<IInstance>();
            unionParts.AddRange(parts);
            unionParts.AddRange(catalogParts);

            proceedComposition(info, unionParts);
            
            // proceedComposition has already removed the previous System.Object accepter, so the
            // one built here from this call's argument accepter replaces it; without call
            // editations none is left afterwards.
            if (callProvider != null)
            {
                var accepter = callProvider.ArgumentAccepter();
                var partsAccepter = new Interpreting.Editations.ComponentOnlyAccepter(accepter);
                info.This.Editations.AddInstanceAccepter("System.Object", partsAccepter); // for repeated ComposeParts() calls
            }
            return info.InstanceCreator.Void;
        }
        /// <summary>
        /// Applies a batch: its added parts join the stored parts, its removed parts are then taken
        /// out, and the stored parts are composed with the catalog parts.
        /// </summary>
        internal IInstance _compose(IExecInfo info)
        {
            Tools.TestNullArg(0, "composition batch", info);
            var composition = info.CallInfo.Arguments[0].Instance;
            var catalogParts = getPartsFromCatalog(info);

            // Removal runs after addition, so a part in both sets ends up absent unless it was
            // already stored: with stored [p], adding p gives [p, p] and List.Remove drops only
            // the first occurrence.
            var addList = composition.GetData("_Add") as HashSet<IInstance>;
            var removeList = composition.GetData("_Remove") as HashSet<IInstance>;
            var parts = getComposeParts(info);

            parts.AddRange(addList);
            foreach (var tRemove in removeList)
                parts.Remove(tRemove);

            // Added parts become children of the container with no remover.
            foreach (var instance in addList)
                info.This.Editations.AddChild(instance, null); // changes in runtime

            // The catalog parts join only this composition, as in _composeParts.
            var unionParts = new List<IInstance>(parts);
            unionParts.AddRange(catalogParts);
            proceedComposition(info, unionParts);
            return info.InstanceCreator.Void;
        }

        /// <summary>
        /// Returns the stored list, creating and storing an empty one on first use, so every caller
        /// changes the same list.
        /// </summary>
        private List<IInstance> getProperty(IExecInfo info, string propertyName)
        {
            var parts = info.GetData(propertyName) as List<IInstance>;
            if (parts != null) return parts;
            parts = new List<IInstance>();
            info.SetData(propertyName, parts);
            return parts;
        }

        private List<IInstance> getComposeParts(IExecInfo info)
        {
            return getProperty(info, ComposePartsProperty);
        }

        /// <summary>
        /// The previous System.Object accepter is removed before composing, and the new result
        /// replaces any earlier one.
        /// </summary>
        private void proceedComposition(IExecInfo info, IEnumerable<IInstance> parts)
        {
            removePartAccepters(info);
            var result = CompositionEngine.Compose(info, parts);
            info.SetData(CompositionResult, result);
        }

        private void removePartAccepters(IExecInfo info)
        {
            info.This.Editations.RemoveAccepter("System.Object");
        }

        /// <summary>
        /// Without a catalog the result is an empty array; a catalog carrying an
        /// AggregateCatalogReporting is flagged as composed before its parts are read.
        /// </summary>
        private IInstance[] getPartsFromCatalog(IExecInfo info)
        {
            var catalog = info.GetData(CatalogProperty) as IInstance;
            if (catalog == null) return new IInstance[0];
            var reporting = catalog.GetData("_Reporting") as AggregateCatalogReporting;
            if (reporting != null)
                reporting.WasComposed = true;
            
            var parts = Tools.GetParts(catalog);
            return parts;
        }

        /// <summary>
        /// Creates the parts list if it is missing and stores the catalog, which is null for the
        /// parameterless constructor.
        /// </summary>
        private void initProperties(IExecInfo info, IInstance catalog = null)
        {
            getComposeParts(info);
            info.SetData(CatalogProperty, catalog);
        }

        /// <summary>
        /// Without call editations nothing is registered. Otherwise a catalog accepter is added
        /// when asked for, and objects accepted by the container go, filtered through
        /// ComponentOnlyAccepter, to an InstanceAccepter for ComposeParts on this instance.
        /// </summary>
        private void initEditations(IExecInfo info, bool acceptCatalog)
        {
            var callInfo = info.CallInfo.CallEditations;
            if (callInfo == null) return;

            var thisEditations = info.This.Editations;

            if (acceptCatalog)
                thisEditations.AddInstanceAccepter(Tools.ComposablePartCatalog, callInfo.ArgumentAccepter());

            var accepter = new InstanceAccepter(info.This, "ComposeParts");
            var partsAccepter = new Interpreting.Editations.ComponentOnlyAccepter(accepter);
            thisEditations.AddInstanceAccepter("System.Object", partsAccepter);
        }

        /// <summary>
        /// Registers a static editation named "Add CompositionContainer" with null as its second
        /// argument and reports success.
        /// </summary>
        public override bool PreloadRoutines(ITypeLoadingConnector connector, IAssembly runtime)
        {
            connector.AddStaticEditation("Add CompositionContainer", null);
            return true;
        }
    }
}
