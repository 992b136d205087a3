using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.Composition;
using MEFEditor;
using MEFEditor.ExtensionPoints;
using System.Diagnostics;

namespace UserExtensions
{
    /// <summary>
    ///     A RuntimeTypeDefinition which offers the creation of a Diagnostic
    ///     creates: Diagnostic
    ///     methods: ctor, Start, Stop, Accept
    ///  
    /// ctor   :  creates a Stopwatch instance which will be saved in an instance's context
    ///                                a List of every accepted instance will be saved in an instance's context
    ///                                a fitting instance accepter is registered for the instance
    ///                                the instance itself will be returned
    /// Start  :  fetches the instances Stopwatch instance from the context and starts it
    ///                                returns void instance to end the parsing process
    /// Stop   :  fetches the instances Stopwatch instance from the context and stops it
    ///                                returns void instance to end the parsing process
    /// Accept :  fetches the instances List of instances
    ///                                adds its arguments to it along with a child which will check if it is still existent
    ///                                returns the number of accepted instances
    /// </summary>
    [Export(typeof(ITypeDefinition))]
    public class DiagnosticDefinition : RuntimeTypeDefinition
    {
        /// <summary>
        /// Every routine registered here reads its state through the keys "watch" and "instances",
        /// so those keys must match the ones the drawing definition reads.
        /// </summary>
        public DiagnosticDefinition()
        {
            // The type name is taken from Diagnostic itself so that the runtime definition and the
            // drawing definition resolve to the same full name.
            _rawName = typeof(Diagnostic).FullName;

            NativeInvokeInfo ctor = Create(_ctor, _rawName);
            ctor.IsConstructor = true;

            NativeInvokeInfo Start = Create(_start, "System.Void");
            NativeInvokeInfo Stop = Create(_stop, "System.Void");

            // Accept takes a variable number of object arguments, which is why it is made
            // parametric; the ctor, Start and Stop keep fixed signatures.
            NativeInvokeInfo Accept = Create(_accept, "System.Int32", "System.Object");
            Accept.SetParametric();

            AddMethod("Diagnostic", ctor);
            AddMethod("Start", Start);
            AddMethod("Stop", Stop);
            AddMethod("Accept", Accept);
        }

        private IInstance _ctor(IExecInfo info)
        {
            // save a stopwatch and a new list in the instance's context
            info.SetData("watch", new Stopwatch());
            // The list is created once per instance and grows with each Accept call, so an
            // instance accepting twice keeps every earlier argument.
            info.SetData("instances", new List<IInstance>());

            // create and add an fitting instance accepter
            InstanceAccepter acc = new InstanceAccepter(info.This, "Accept");
            // The accepter lets the editor hand a dropped object to this instance as a new Accept
            // call.
            info.This.Editations.AddInstanceAccepter("System.Object", acc);

            return info.This;
        }
        private IInstance _start(IExecInfo info)
        {
            Stopwatch watch = info.GetData("watch") as Stopwatch;
            // Start and Stop assume the constructor has already run; on an instance without the
            // "watch" data the cast yields null and these calls throw.
            watch.Start();

            return info.InstanceCreator.Void;
        }
        private IInstance _stop(IExecInfo info)
        {
            Stopwatch watch = info.GetData("watch") as Stopwatch;
            watch.Stop();

            return info.InstanceCreator.Void;
        }

        private IInstance _accept(IExecInfo info)
        {
            // fetch the editations of the current call
            ICallEditations editations = info.CallInfo.CallEditations;
            // Call editations are null when the call cannot be edited; the accepter and the child
            // removers are then left untouched.
            if(editations != null)
            {
                // replace the accepter with the one provided by the call editations
                info.This.Editations.RemoveAccepter("System.Object");
                IInstanceAccepter acc = editations.ArgumentAccepter();
                info.This.Editations.AddInstanceAccepter("System.Object", acc);
            }

            List<IInstance> instances = info.GetData("instances") as List<IInstance>;

            // save every argument instance and, when editable, add it as child with an optional remover
            int counter = 0;
            foreach(IArgumentInfo arg in info.CallInfo.Arguments)
            {
                instances.Add(arg.Instance);
                if (editations != null)
                {
                    IRemoveProvider rProv = editations.ArgumentRemover(counter);
                    // Marking the remover optional lets the argument be removed without removing
                    // the whole Accept call.
                    rProv.IsOptional = true;
                    info.This.Editations.AddChild(arg.Instance, rProv);
                }

                counter++;
            }
            
            // The count covers every instance accepted so far on this object, not only this call's
            // arguments, so two calls of two arguments return 4.
            return info.InstanceCreator.CreateInstance("int", instances.Count);
        }

        public override bool PreloadRoutines(ITypeLoadingConnector connector, IAssembly runtime)
        {
            // The returned count is created as an "int" instance, so loading fails with a warning
            // when no compatible Int32 definition is present.
            if (TestValueField<int>(0, connector))
                return true;
            connector.Log(LogLevels.Warning, "Missing compatible System.Int32 definition");
            return false;
        }
        
    }
}
