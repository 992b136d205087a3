/*
 * Loads assemblies from files, Visual Studio projects or project references, and holds the shared
 * Runtime of type definitions. Each loaded assembly is stored in the data cache under its path or
 * project. A cached entry is reused only while all its dependencies are valid; otherwise it is
 * evicted and rebuilt. A new assembly is cached before it is built and evicted again if building
 * fails, so a failure leaves no entry behind.
 */
namespace MEFEditor.Main.TypeSystem
{
    using System;
    using System.Collections.Generic;
    using EnvDTE;
    using System.Security.Cryptography;
    using System.IO;
    using MEFEditor;
    using MEFEditor.Main.TypeSystem;
    using MEFEditor.Main.TypeSystem.UsrDefinitions;

    /// <summary>
    /// Class that handle loading of assembly, managing MSIL interpreter and IL anonymous parser.
    /// </summary>
    public static class AssemblyLoader
    {
        /// <summary>
        /// Gets or sets Cached runtime for all loaded assemblies.
        /// </summary>
        internal static Runtime Runtime { get; private set; }
        /// <summary>
        /// Loads assembly from path.
        /// </summary>
        /// <param name="assemblyPath">Path to a assembly file.</param>
        /// <returns>Cached IL library.</returns>
        internal static ExtensionPoints.IAssembly LoadAssembly(string assemblyPath, bool componentTest, bool dirty)
        {
            ExtensionPoints.IAssembly cachedAssembly = getCachedAssembly(assemblyPath);
            if (cachedAssembly != null)
                return cachedAssembly;
            // Empty or null paths that were not found in the cache give null without a load
            // attempt.
            if (assemblyPath == null || assemblyPath == "")
                return null;
            MSIL.MSILAssembly retVal;
            try
            {
                retVal = new MSIL.MSILAssembly(assemblyPath);
                // Because the entry is cached before BuildAssembly, a lookup of the same path made
                // while the build runs can find this instance instead of starting another load.
                cacheAssembly(assemblyPath, retVal);
                retVal.BuildAssembly(componentTest, dirty);
            }
            catch (BadImageFormatException)
            {
                // A file that is not a valid assembly is evicted and reported as null. Other
                // exceptions evict the partly built entry too, and propagate.
                unCacheAssembly(assemblyPath);
                return null;
            }
            catch
            {
                unCacheAssembly(assemblyPath);
                throw;
            }

            return retVal;
        }

        internal static UsrAssembly LoadAssembly(Project project)
        {
            UsrAssembly cachedAssembly = getCachedAssembly(project) as UsrAssembly;
            if (cachedAssembly != null)
                return cachedAssembly;
            UsrAssembly retVal = new UsrAssembly(project);
            cacheAssembly(project, retVal);
            try
            {
                retVal.BuildAssembly();
            }
            catch
            {
                // As for a file, a failed build leaves no partly built assembly in the cache.
                unCacheAssembly(project);
                throw;
            }
            return retVal;
        }
        internal static ExtensionPoints.IAssembly LoadAssembly(VSLangProj.Reference reference)
        {
            ExtensionPoints.IAssembly retVal = null;
            // A reference to another project in the solution loads that project; any other
            // reference loads the file at its path with componentTest false and dirty true.
            if (reference.SourceProject != null)
                retVal = LoadAssembly(reference.SourceProject);
            else
                retVal = LoadAssembly(reference.Path, false, true);
            return retVal;
        }

        internal static void LoadRuntime(IEnumerable<ExtensionPoints.ITypeDefinition> definitions)
        {
            // Runtime can be loaded only once; a second call throws, even if the first one logged
            // errors.
            if (Runtime != null)
                throw new NotSupportedException("Cannot load runtime twice");
            Runtime = new Runtime();
            foreach (ExtensionPoints.ITypeDefinition def in definitions)
            {
                Log.Message("Loading type definition {0} for RawName {1}", def, def.RawName);
                Runtime.AddDefinition(def);
            }
            // A failed check is only logged; the Runtime stays in place with every definition
            // added.
            if (!Runtime.CheckNonGenericTypes())
                Log.Error("Not all type definitions were succesfully builded");
        }

        static ExtensionPoints.IAssembly getCachedAssembly(object assemblyID)
        {
            ExtensionPoints.IAssembly cachedAssembly = CacheSystem.DataCache.GetCached(assemblyID) as ExtensionPoints.IAssembly;
            if (cachedAssembly == null)
                return null;
            // One invalid dependency is enough to evict the entry and return null, so the caller
            // builds it again. Example: an assembly with three dependencies, one of them no longer
            // valid, is dropped from the cache.
            foreach (ExtensionPoints.IDependency dep in cachedAssembly.Dependencies)
            {
                if (!dep.IsValid)
                {
                    CacheSystem.DataCache.UnCache(assemblyID);
                    return null;
                }
            }
            return cachedAssembly;
        }

        static void cacheAssembly(object assemblyID, ExtensionPoints.IAssembly assembly)
        {
            // The assembly's dependencies are stored with it, and getCachedAssembly checks that
            // same Dependencies list.
            CacheSystem.DataCache.Cache(assemblyID, assembly, assembly.Dependencies);
        }

        static void unCacheAssembly(object assemblyID)
        {
            CacheSystem.DataCache.UnCache(assemblyID);
        }
    }
}
