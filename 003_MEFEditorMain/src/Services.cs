/*
 * Sets up the editor from MEF extensions. Objects passed to Export and a private connector go into
 * one composition batch. Start composes that batch against a catalog of extension DLLs, which
 * fills the connector's ImportMany fields. The imported parsers, interpreters, languages, drawing
 * definitions and type definitions are then handed to ObjectModelManager,
 * DrawingDefinitionsProvider and AssemblyLoader. An exception in either phase becomes a
 * termination error that stops the type system. SetDTE must follow Start and is ignored after
 * termination.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.IO;

using MEFEditor.Main.ObjectModel;
using MEFEditor.Main.ChangesHandling;
using MEFEditor.Main.Drawing;
using MEFEditor.Main.TypeSystem;
using MEFEditor.ExtensionPoints;
using MEFEditor.Main.Tools;

namespace MEFEditor.Main
{
    /// <summary>
    /// Methods for initializing the editor given the extensions etc
    /// </summary>
    public static class Services
    {

        static bool _started               = false;
        /// <summary>
        /// Collects every part given to Export until Start composes it.
        /// </summary>
        static CompositionBatch _batch     = new CompositionBatch();

        public static ILogEntry TerminationError { get; private set; }


        /// <summary>
        /// Loads extensions located in directory - on error sets TerminationError
        /// and the editor wont be able to open files (TypeSystem isnt initialized)
        /// </summary>
        /// <param name="extensionPath"></param>
        public static void Start(string extensionPath)
        {
            // Set first, so Export throws from here on even if loading fails.
            _started = true;

            globalsConnector connector = new globalsConnector();

            AttributedModelServices.AddPart(_batch, connector);

            ILogEntry error = ExceptionTools.EditorLoadingExceptions( () =>
                {
                    AggregateCatalog catalog = new AggregateCatalog();
                    // A missing directory only logs a warning; composition still runs on the empty
                    // aggregate catalog.
                    if (Directory.Exists(extensionPath))
                        catalog.Catalogs.Add(new DirectoryCatalog(extensionPath, "*.dll"));
                    else
                        Log.Warning("User extension directory '{0}' doesnt exist", extensionPath);

                    CompositionContainer container = new CompositionContainer(catalog);
                    container.Compose(_batch);
                },
                "Loading user extensions"
                            );

            // Integration runs only when loading succeeded; an error from either phase is passed
            // to TerminateEditor.
            if(error == null)
                error = ExceptionTools.EditorLoadingExceptions( () => 
                    {
                        // Each collection stays null until composition fills it, hence the checks.
                        if(connector.parsers != null) addParsers(connector);
                        if(connector.interpreters != null) addInterpreters(connector);
                        if(connector.languages  != null) addLanguages(connector);
                        // Drawings come before the type definitions, because loading the runtime
                        // already looks up drawings and caches the types found without one.
                        if(connector.drawingDefinitions != null) addDrawingDefinitions(connector);
                        if(connector.typeDefinitions != null) addTypeDefinitions(connector);
                    },
                    "Integrating user extensions into editor");

            if(error != null)
                TerminateEditor(error);
        }

        /// <summary>
        /// Stores the termination error and terminates the type system
        /// </summary>
        public static void TerminateEditor(ILogEntry terminationError)
        {
            TerminationError = terminationError;
            VSEventManager.TerminateTypeSystem();
        }

        public static void FlushLanguages()
        {
            ObjectModelManager.FlushLanguages();
        }

        static void addDrawingDefinitions(globalsConnector connector)
        {
            foreach (IDrawingDefinition definition in connector.drawingDefinitions)
                DrawingDefinitionsProvider.AddDefinition(definition);
        }

        static void addTypeDefinitions(globalsConnector connector)
        {
            AssemblyLoader.LoadRuntime(connector.typeDefinitions);
        }

        static void addLanguages(globalsConnector connector)
        {
            foreach (ILanguageDefinition language in connector.languages)
                ObjectModelManager.RegisterLanguage(language);
        }

        static void addInterpreters(globalsConnector connector)
        {
            foreach (IInterpreter interpreter in connector.interpreters)
                ObjectModelManager.RegisterInterpreter(interpreter);
        }

        static void addParsers(globalsConnector connector)
        {
            foreach (IParser parser in connector.parsers)
                ObjectModelManager.RegisterParser(parser);
        }


        /// <exception cref="NotSupportedException">
        /// If Services are already started. Export method cannot be called after Start.
        /// </exception>
        public static void Export(object exportedObject)
        {
            if (_started)
                throw new NotSupportedException("Export cannot be changed after services has stared");
            AttributedModelServices.AddPart(_batch, exportedObject);
        }

        public static void SetDTE(EnvDTE.DTE dte)
        {   
            // Once a termination error is stored, the DTE is ignored instead of throwing.
            if (TerminationError != null)
                return;

            if (!_started)
                throw new NotSupportedException("DTE has to be set after Globas.Services.Start is called");
            
            VSEventManager.SetDTE(dte);
            SourceCodeEnvironment.SetDTE(dte);
        }

        public static void StopTypeSystem(string message)
        {
            VSEventManager.Reload(message);
        }


        /// <summary>
        /// Its fields stay null until container.Compose satisfies the imports of this part in the
        /// batch.
        /// </summary>
        private class globalsConnector
        {
            [ImportMany(typeof(IParser))]
            public IEnumerable<IParser> parsers = null;

            [ImportMany(typeof(IInterpreter))]
            public IEnumerable<IInterpreter> interpreters = null;

            [ImportMany(typeof(ILanguageDefinition))]
            public IEnumerable<ILanguageDefinition> languages = null;

            [ImportMany(typeof(ITypeDefinition))]
            public IEnumerable<ITypeDefinition> typeDefinitions = null;

            [ImportMany(typeof(IDrawingDefinition))]
            public IEnumerable<IDrawingDefinition> drawingDefinitions = null;
        }
    }
}
