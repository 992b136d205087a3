/*
 * Routes code of any language through a chain of registered parsers and finally to an interpreter.
 * RunMethod and InterpretInline each build a Context and ExecInfo and push the CrossCallData. They
 * then parse: while a parser exists for the current language, the invoke info is replaced by the
 * parser's output, reusing a cache of earlier conversions when possible. The last info goes to the
 * interpreter registered for its language, and the CrossCallData is popped in a finally block.
 * Parsers, interpreters and language definitions are registered per language name, and the first
 * registration wins.
 */
namespace MEFEditor.Main.ObjectModel
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using MEFEditor.Main.ObjectModel.Executing;

    /// <summary>
    /// Class that Manages execution and registration of ILInterpreter and ILAnonymousParsers for specific
    /// IL classes. Used by IL constructs.
    /// </summary>
    internal static class ObjectModelManager
    {
        /// <summary>
        /// Dictionary containing registered IL parsers for their ExtensionPoints.
        /// </summary>
        static Dictionary<string, ExtensionPoints.IParser> _parsers = new Dictionary<string, ExtensionPoints.IParser>(StringComparer.Ordinal);

        /// <summary>
        /// Dictionary containing registered IL interpreters for their ExtensionPoints.
        /// </summary>
        static Dictionary<string, ExtensionPoints.IInterpreter> _interpreters = new Dictionary<string, ExtensionPoints.IInterpreter>(StringComparer.Ordinal);

        /// <summary>
        /// Language definitions by language name, compared ordinally, so names are case-sensitive;
        /// filled by RegisterLanguage and read by FlushLanguages and GetLanguageDefinition.
        /// </summary>
        static Dictionary<string, ExtensionPoints.ILanguageDefinition> _languages = new Dictionary<string, ExtensionPoints.ILanguageDefinition>(StringComparer.Ordinal);

        /// <summary>
        /// One entry per execution in progress, with the innermost on top. Nested runs push on top
        /// and pop in a finally block, so the stack stays balanced when a parser or interpreter
        /// throws.
        /// </summary>
        static Stack<CrossCallData> _ccDataStack = new Stack<CrossCallData>();
        public static CrossCallData ActiveCrossCallData 
        { 
            get
            {
                // Null when no RunMethod or InterpretInline call is active.
                if (_ccDataStack.Count == 0)
                    return null;
                return _ccDataStack.Peek();
            } 
        }

        internal static ExtensionPoints.IInstance RunMethod(Executing.ExecInfo execInfo, ExtensionPoints.IMethodInfo methodDecl, ExtensionPoints.IMethod method, CrossCallData ccData)
        {
            ExtensionPoints.IInstance retVal = null;
            Context ctx = new Context(method.ContainingType, method.InvokeInfo, ccData);
            ctx.SetInvokeDetails(method, methodDecl, method.InvokeInfo);
            execInfo.SetContext(ctx);

            // Called before the try, so the finally block pops only what this call pushed.
            prepareExecuting(ccData, execInfo, method);
            ExtensionPoints.IInvokeInfo invokeInfo = method.InvokeInfo;
            try
            {
                // A null result means initialization of some invoke info failed; then nothing is
                // interpreted and null is returned. A null from interpret means no interpreter
                // handles the final language.
                invokeInfo = parse(execInfo, invokeInfo, ccData, false);
                if (invokeInfo != null)
                    retVal = interpret(execInfo, invokeInfo, ccData, false);
                return retVal;
            }
            finally
            {
                finishExecuting(ccData);
            }
        }

        internal static ExtensionPoints.IInstance InterpretInline(ExtensionPoints.IType contextType, ExtensionPoints.IInvokeInfo invokeInfo, CrossCallData ccData)
        {
            // Inline code has no method or method declaration, so both are passed as null, and the
            // parser's and interpreter's inline entry points are used.
            Executing.ExecInfo execInfo = new Executing.ExecInfo(ccData, null, null);
            Context ctx = new Context(contextType, invokeInfo, ccData);
            ctx.SetInvokeDetails(null, null, invokeInfo);
            execInfo.SetContext(ctx);
            ExtensionPoints.IInstance retVal = null;

            prepareExecuting(ccData, execInfo);

            try
            {
                invokeInfo = parse(execInfo, invokeInfo, ccData, true);
                if (invokeInfo != null)
                    retVal = interpret(execInfo, invokeInfo, ccData, true);
                return retVal;
            }
            finally
            {
                finishExecuting(ccData);
            }
        }

        static void prepareExecuting(CrossCallData ccData, ExecInfo execInfo, ExtensionPoints.IMethod method = null)
        {
            // Pushed in this order and popped in reverse by finishExecuting, which keeps
            // ActiveCrossCallData and the CrossCallData's own stack in step.
            _ccDataStack.Push(ccData);
            ccData.Push(execInfo, method);
        }
        static void finishExecuting(CrossCallData ccData)
        {
            ccData.Pop();
            _ccDataStack.Pop();
        }

        static ExtensionPoints.IInvokeInfo translateFromCache(ExtensionPoints.IInvokeInfo invokeInfo, CrossCallData ccData)
        {
            // On a cache hit, the dependencies stored with the conversion are added to ccData as
            // well, and the parser is not run.
            MEFEditor.Main.CacheSystem.CachedInvokeInfo depInf = MEFEditor.Main.CacheSystem.InvokeInfoCache.ConvertInvokeInfo(invokeInfo);
            if (depInf == null)
                return null;

            ccData.AddDependencies(depInf.Dependencies);
            return depInf.InvokeInfo;
        }
        static void registerTranslation(ExtensionPoints.IInvokeInfo originInfo, ExtensionPoints.IInvokeInfo parsedInfo, CrossCallData ccData)
        {
            // Stores the conversion together with the partial dependencies collected in ccData,
            // then clears them so they are not attached to the next conversion.
            MEFEditor.Main.CacheSystem.InvokeInfoCache.SetConversion(originInfo, parsedInfo, ccData.PartialDeps);
            ccData.ClearPartialDeps();
        }

        static bool initializeInvokeInfo(ExecInfo execInfo, ExtensionPoints.IInvokeInfo invokeInfo)
        {
            // Invoke infos that do not provide an initializer count as initialized.
            ExtensionPoints.IInitilizerProvider initer = invokeInfo as ExtensionPoints.IInitilizerProvider;
            if (initer != null)
            {
                if (!initer.Initialize(execInfo))
                {
                    Log.Error("Initialization failed");
                    return false;
                }
            }
            return true;
        }

        static ExtensionPoints.IInvokeInfo parse(ExecInfo execInfo, ExtensionPoints.IInvokeInfo  invokeInfo, CrossCallData ccData, bool inline)
        {
            // Each pass converts one language into another until no parser is registered for the
            // current one. Example: a parser for some language X that returns an MSILInvokeInfo
            // ends the loop after one pass when no parser handles "MSIL", and interpret then looks
            // up the MSIL interpreter.
            while (_parsers.ContainsKey(invokeInfo.Language))
            {
                Stopwatch sw = Stopwatch.StartNew();
                // Dependencies of every intermediate info are recorded, not only those of the
                // final one.
                ccData.AddDependencies(invokeInfo);
                if (!initializeInvokeInfo(execInfo, invokeInfo))
                    return null;
                ExtensionPoints.IInvokeInfo outInfo = translateFromCache(invokeInfo, ccData);
                if (outInfo == null)
                {
                    ExtensionPoints.IParser parser = _parsers[invokeInfo.Language];
                    if (inline)
                        outInfo = parser.ParseInline(execInfo, invokeInfo);
                    else
                        outInfo = parser.ParseMethod(execInfo, invokeInfo);
                    // A registered parser must produce output; a null result becomes a
                    // ParsingException.
                    if (outInfo == null)
                        throw new ExtensionPoints.ParsingException(string.Format("Parser {0} returned null on language {1}", parser.ToString(), invokeInfo.Language), null);
                    registerTranslation(invokeInfo, outInfo, ccData);
                }

                System.Diagnostics.Debug.WriteLine("Parsing time {0}ms, conversion from: '{1}' to: '{2}'", sw.ElapsedMilliseconds, invokeInfo.Language, outInfo.Language);
                invokeInfo = outInfo;
            }
            return invokeInfo;
        }

        static ExtensionPoints.IInstance interpret(ExecInfo execInfo, ExtensionPoints.IInvokeInfo invokeInfo, CrossCallData ccData, bool inline)
        {
            // With no interpreter for the final language, the result is null rather than an
            // exception.
            if (!_interpreters.ContainsKey(invokeInfo.Language))
                return null;
            ccData.AddDependencies(invokeInfo);
            initializeInvokeInfo(execInfo, invokeInfo);
            ExtensionPoints.IInterpreter interpreter = _interpreters[invokeInfo.Language];
            ExtensionPoints.IInstance retVal;
            if (inline)
                retVal = interpreter.InterpretInline(invokeInfo, execInfo);
            else
                retVal = interpreter.InterpretMethod(invokeInfo, execInfo);
            // An interpreter that runs must return an instance; null becomes an
            // InterpretingException.
            if (retVal == null)
                throw new ExtensionPoints.InterpretingException(string.Format("Interpreter returned null for language {0}", invokeInfo.Language), null);
            return retVal;
        }

        //Registrations and loading
        public static void RegisterParser(ExtensionPoints.IParser parser)
        {
            // Each language of the parser is registered separately. A language already taken keeps
            // its first parser and only logs an error, while the parser's other languages are
            // still added. RegisterInterpreter and RegisterLanguage follow the same rule.
            foreach (string lang in parser.Languages)
            {
                if (_parsers.ContainsKey(lang))
                {
                    logDuplicity("parser", parser, lang);
                    continue;
                }
                Log.Message("Registering parser {0} with language {1}", parser, lang);
                _parsers.Add(lang, parser);
            }
        }

        public static void RegisterInterpreter(ExtensionPoints.IInterpreter interpreter)
        {
            foreach (string lang in interpreter.Languages)
            {
                if (_interpreters.ContainsKey(lang))
                {
                    logDuplicity("interpreter", interpreter, lang);
                    continue;
                }
                Log.Message("Registering interpreter {0} with language {1}", interpreter, lang);
                _interpreters.Add(lang, interpreter);
            }
        }

        public static void RegisterLanguage(ExtensionPoints.ILanguageDefinition langDef)
        {
            foreach (string lang in langDef.Languages)
            {
                if (_languages.ContainsKey(lang))
                {
                    logDuplicity("language definition", langDef, lang);
                    continue;
                }
                Log.Message("Registering languageDefinition {0} with language {1}", langDef, lang);
                _languages.Add(lang, langDef);
            }
        }

        static void logDuplicity(string duplicityRegion, object keyedObject, string key)
        {
            Log.Error("Cannot add {0} {1} for {2}, because another {0} is already present.", duplicityRegion, keyedObject, key);
        }

        internal static void FlushLanguages()
        {
            // Flush is called once per registered language name, so a definition registered under
            // two names is flushed twice.
            foreach (ExtensionPoints.ILanguageDefinition langDef in _languages.Values)
            {
                langDef.Flush();
            }
        }

        public static ExtensionPoints.ILanguageDefinition GetLanguageDefinition(string language)
        {
            ExtensionPoints.ILanguageDefinition retVal;
            // TryGetValue leaves null when the language is not registered, so callers get null
            // instead of an exception.
            _languages.TryGetValue(language, out retVal);
            return retVal;
        }
    }
}
