using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using MEFEditor.ExtensionPoints;
using Extensions.Globals.Primitives;

namespace Extensions.ObjectModel
{
    /// <summary>
    /// Simulates AggregateCatalog: its catalogs live in a ComposablePartCatalogCollection (the
    /// Catalogs property) and its parts are the parts of all those catalogs.
    /// </summary>
    [Export(typeof(ITypeDefinition))]
    class AggregateCatalogDefinition : RuntimeTypeDefinition
    {
        public const string CatalogsProperty = "_Catalogs";
        public const string ReportingProperty = "_Reporting";

        /// <summary>
        /// Registers the parameterless constructor, the constructor taking catalogs, get_Catalogs
        /// and the get_Parts override.
        /// </summary>
        public AggregateCatalogDefinition()
        {
            _rawName = typeof(AggregateCatalog).FullName;
            _baseType = Tools.ComposablePartCatalog;

            var construct = Create(_construct, RawName);
            construct.IsConstructor = true;

            var constructCatalogs = Create(_construct, RawName, Tools.ComposablePartCatalog);
            constructCatalogs.IsConstructor = true;
            constructCatalogs.SetParametric();

            var getCatalogs = Create(_getCatalogs, Tools.Collection_ComposablePartCatalog);
            var getParts = Create(_getParts, "System.Array<System.Object,1>");

            AddMethod("AggregateCatalog", construct, false);
            AddMethod("AggregateCatalog", constructCatalogs, false);
            AddMethod("get_Catalogs", getCatalogs, false);
            AddMethod("get_Parts", getParts, true);
        }

        /// <summary>
        /// The given catalogs become the first items of the catalog collection, and children of
        /// this catalog; each of them may be removed, because no catalog is required.
        /// </summary>
        internal IInstance _construct(IExecInfo info)
        {
            var callInfo = info.CallInfo;
            var editations = callInfo.CallEditations;
            var items = new List<RemovaebleItem>();
            for (var i = 0; i < callInfo.Arguments.Length; i++)
            {
                Tools.TestNullArg(i, "catalog", info);
                IRemoveProvider remover = null;
                if (editations != null)
                {
                    remover = editations.ArgumentRemover(i);
                    remover.IsOptional = true;
                }
                items.Add(new RemovaebleItem(callInfo.Arguments[i].Instance, remover));
            }

            info.SetData(ReportingProperty, new AggregateCatalogReporting());
            var catalogs = info.InstanceCreator.CreateInstance(Tools.ComposablePartCatalogCollection, new LoadingData(info.This, items));
            info.SetData(CatalogsProperty, catalogs);
            return info.This;
        }

        internal IInstance _getCatalogs(IExecInfo info)
        {
            return info.GetData(CatalogsProperty) as IInstance;
        }

        /// <summary>
        /// Reads the parts of every catalog at the time of the call, so catalogs added through
        /// Catalogs.Add count too.
        /// </summary>
        internal IInstance _getParts(IExecInfo info)
        {
            var parts = new List<IInstance>();
            var catalogs = GetCatalogs(info.This);
            if (catalogs != null)
                foreach (var catalog in catalogs)
                    parts.AddRange(Tools.GetParts(catalog));

            return Tools.CreatePartsInstance(info, parts);
        }

        /// <summary>
        /// The catalogs of the given AggregateCatalog instance; null when it holds no catalog
        /// collection (it wasn't constructed).
        /// </summary>
        public static List<IInstance> GetCatalogs(IInstance aggregateCatalog)
        {
            var catalogs = aggregateCatalog.GetData(CatalogsProperty) as IInstance;
            if (catalogs == null)
                return null;
            return ComposablePartCatalogCollectionDefinition.GetData(catalogs);
        }

        public override bool PreloadRoutines(ITypeLoadingConnector connector, IAssembly runtime)
        {
            connector.AddStaticEditation("Add AggregateCatalog", null);
            return true;
        }
    }
}
