/*
 * Registers the built-in type definitions and a native-method interpreter with the application's
 * services. Start hands each definition to Main.Services.Export one at a time.
 * NativeMethodInterpreter runs routines whose instructions are native delegates by invoking them
 * with the current execution info.
 */
using MEFEditor.Analysis;
using MEFEditor.ExtensionPoints;
using MEFEditor.Interpreting.ObjectModel;
using System;
using System.ComponentModel.Composition;

namespace MEFEditor.Interpreting
{
    public static class Services
    {
        public static void Start()
        {
            Main.Services.Export(new ObjectDefinition());
            Main.Services.Export(new ArrayDefinition());
            Main.Services.Export(new VoidDefinition());
            Main.Services.Export(new NullDefinition());
            Main.Services.Export(new ImportAttributeDefinition());
            Main.Services.Export(new ImportManyAttributeDefinition());
            Main.Services.Export(new ExportAttributeDefinition());
            Main.Services.Export(new ExportMetadataAttributeDefinition());
            Main.Services.Export(new CompositionPointAttributeDefinition());
            Main.Services.Export(new ProxyDefinition());
            Main.Services.Export(new NativeMethodInterpreter());
        }
    }
    [Export(typeof(IInterpreter))]
    class NativeMethodInterpreter : IInterpreter
    {
        public IInstance InterpretMethod(IInvokeInfo invokeInfo, IExecInfo execInfo)
        {
            // Instructions are expected to be NativeInstructions; the as-cast gives null for
            // anything else.
            var nativeInstruction = invokeInfo.Instructions as NativeInstructions;
            var r = nativeInstruction.Invoke(execInfo);
            // A native routine that returns null is turned into the interpreter's Null instance,
            // so callers always get an instance back.
            if (r == null)
                r = execInfo.InstanceCreator.Null;
            return r;
        }

        public string[] Languages
        {
            // The only language name this interpreter reports.
            get { return new string[] { "native_method" }; }
        }

        public IInstance InterpretInline(IInvokeInfo invokeInfo, IExecInfo execInfo)
        {
            throw new NotSupportedException("Native method interpreter doesn't support InterpretInline");
        }
    }
}
