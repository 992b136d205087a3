/*
 * Runs one composition point of a component and keeps the result of its latest run. Execute looks
 * up the component's implementation of the entry method and checks the stored arguments against
 * it. It then prepares a start instance and calls the method inside a fresh CrossCallData, whose
 * collected dependencies are registered with DependencyManager using invalidate as the callback.
 * invalidate marks that result stale once and raises Change. Handlers sort explicit points first
 * and then by entry signature, and each is named from its assembly, component, signature and
 * parameter count.
 */
using System;
using System.Linq;

using MEFEditor.ExtensionPoints;
using MEFEditor.Main.ChangesHandling;

using MEFEditor.Main.ObjectModel;
using MEFEditor.Main.Tools;

using MEFEditor.Main.TypeSystem.MSIL;
using MEFEditor.Main.ObjectModel.Executing;
using System.Windows.Threading;
using MEFEditor.Main.DependencyHandling;

namespace MEFEditor.Main.ComponentModel
{
    /// <summary>
    /// implementation of ICompositionPointHandler
    /// <see cref="ICompositionPointHandler"/>
    /// </summary>
    class CompositionPointHandler : ICompositionPointHandler, IComparable<CompositionPointHandler>
    {
        #region ICompositionPointHandler Members
        /// <summary>
        /// This component type is searched for the entry's implementation, and it is also the type
        /// instantiated as the start instance.
        /// </summary>
        private IType _component;

        private ICompositionPoint _point;

        /// <summary>
        /// This field stays null until the first Execute. invalidate reads it without a null check,
        /// but it is only registered as a callback after Execute has assigned it.
        /// </summary>
        private ExecutionData _execData;

        public event CompositionPointChange Change;

        string name;
        public string Name
        {
            get { return this.name; }
            private set { this.name = value; }
        }

        /// <summary>
        /// main execution of entry
        /// invalidates previous execution data and uses the one from CrossCallData
        /// if error: returns executionData with error log entry
        /// <see cref="MEFEditor.Main.ObjectModel.InstanceCreator" />
        /// <see cref="MEFEditor.Main.ObjectModel.CallInfo"/>
        /// <see cref="MEFEditor.Main.ObjectModel.Instance"/>
        /// <see cref="MEFEditor.Main.ObjectModel.Executing.ExecutionData"/>
        /// <see cref="MEFEditor.ExtensionPoints.ICompositionPointHandler.Execute"/>
        /// </summary>
        /// <returns></returns>
        public IExecutionData Execute()
        {
            // metH is null when the component has no implementation of the entry. In that case
            // getPosition also yields null, and the check below turns it into an error entry.
            IMethod metH = _component.GetMethod(_point.EntryMethod);
            IPosition position = getPosition(metH);

            var ccData = new CrossCallData();

            // The previous result is invalidated before it is replaced, so anything still holding
            // the old IExecutionData sees it as stale.
            if (_execData != null) _execData.Invalidator();
            _execData = ccData.ExecutionData;
            ILogEntry error = null;

            // A Match result of int.MaxValue is taken to mean the stored arguments cannot be
            // passed to the method.
            if (metH == null)
                error = ExceptionTools.CreateErrorEntry("Cannot find composition point implementation",
                "Component.Type returned null on compositionPoint.MethodInfo", position);
            else if (metH.MethodInfo.Match(_point.Arguments) == int.MaxValue)
                error = ExceptionTools.CreateErrorEntry("Cannot call composition point",
                "CompositionPointAttribute parameters doesn't match to attributed method, interpreting of CompositionPoint cannot start", position);

            // On either error the new execution data is returned carrying the error. Nothing is
            // run and no dependencies are registered, so no invalidate callback exists for this
            // result.
            if (error != null)
            {
                _execData.Error = error;
                return _execData;
            }

            // Marks the prepared receiver as the starting instance of this run.
            IInstance startObj = prepareStartInstance(ccData);
            (startObj as Instance).IsStartingInstance = true;

            ccData.ExecutionData.EntryMethod = null;
            ccData.ShiftLimit();

            CallInfo call = new CallInfo(_point.Arguments);
            startObj.Editations.SetCreationPosition(position);
            // Exceptions raised by the call become a log entry instead of propagating. A run that
            // does not throw yields null, so Error ends up null.
            error = ExceptionTools.ExecutingExceptions(() => startObj.CallMethod(metH.MethodInfo, call), "executing composition point");
            _execData.Error = error;

            // The entry method's own instructions are added as a declaration dependency alongside
            // those gathered during the run, so all of them are registered together below.
            IDependency compositionDep = ccData.CreateDependency(DependencyType.Declaration, metH.InvokeInfo.Instructions);
            ccData.AddDependencies(compositionDep);

            ccData.IsRunning = false;

            // invalidate is handed over as the callback for every dependency collected in this
            // run.
            DependencyManager.Add(invalidate, ccData.Dependencies);

            return _execData;
        }

        /// <summary>
        /// Returns a position at offset 0 of the method's instructions, used to attach errors to
        /// the entry. It is null when method is null or when no language definition exists for its
        /// language.
        /// </summary>
        private static IPosition getPosition(IMethod method)
        {
            if (method == null) return null;

            ILanguageDefinition langDef = ObjectModelManager.GetLanguageDefinition(method.InvokeInfo.Language);
            if (langDef != null)
                return new DefaultPosition(langDef, 0, method.InvokeInfo.Instructions);

            return null;
        }

        /// <summary>
        /// try to find most suitable start instance depends on composition point method
        /// <see cref="IMethodInfo.IsStatic"/>
        /// <see cref="IMethodInfo.IsConstructor"/>
        /// <see cref="TypeTools.GetParamLessCtor"/>
        /// </summary>
        IInstance prepareStartInstance(CrossCallData ccData)
        {
            // Static entries use the component's shared instance and fall back to a new instance
            // if obtaining it throws. Constructor entries get a bare new instance. Other instance
            // methods get a new instance that is first initialised by a parameterless constructor
            // when one exists.
            IMethodInfo metH = _point.EntryMethod;
            IInstance startObj = null;
            ILogEntry error = null;
            if (metH.IsStatic)
            {
                error = ExceptionTools.ExecutingExceptions(
                    () => startObj = ccData.InstanceCreator.GetSharedInstance(_component), "preparing shared instance");
                // The failure is only logged and not returned, so Execute still proceeds with a
                // freshly created instance.
                if (error == null) return startObj;
                else Log.Entry(error);
                return ccData.InstanceCreator.CreateInstance(_component);
            }
            else
            {
                startObj = ccData.InstanceCreator.CreateInstance(_component);
                if (metH.IsConstructor) return startObj;
                else
                {
                    var paramLess = TypeTools.GetParamLessCtor(_component, false);
                    if (paramLess == null) return startObj;
                    else
                    {
                        error = ExceptionTools.ExecutingExceptions(
                        () => startObj.CallMethod(paramLess, new CallInfo()), "preparing instance");
                        // A failing parameterless constructor is only logged, and the instance is
                        // still returned for the entry call.
                        if (error != null) Log.Entry(error);
                    }
                    return startObj;
                }
            }
        }
        #endregion

        public CompositionPointHandler(IType component, ICompositionPoint compositionPoint)
        {
            _component = component;
            _point = compositionPoint;
            // The name is computed once here and does not follow later changes to the component or
            // the entry.
            Name = getAbsoluteName(compositionPoint);
        }

        /// <summary>
        /// creates name of composition point from assembly name, component name, method signature and parameter count
        /// </summary>
        string getAbsoluteName(ICompositionPoint point)
        {
            var metH = point.EntryMethod;
            // PadLeft on an empty string yields one comma per parameter. For example, three
            // parameters give ",,,", and the name ends in "Sig(,,,)".
            var parametersNames = "".PadLeft(metH.ParametersInfo.Parameters.Length, ',');
            return string.Format("{0}.{1}.{2}({3})", _component.Assembly.Name, _component.FullName, metH.Signature, parametersNames);
        }

        /// <summary>
        /// sets up _execData to invalidated and invokes Change event
        /// </summary>
        void invalidate()
        {
            // This guard fires Change at most once per result; after that, repeated notifications
            // are ignored until Execute replaces _execData.
            var invalidated = _execData.Invalidated;
            if (invalidated) return;
            _execData.Invalidator();
            if (Change != null) Change();
        }

        #region IComparable Members
        /// <summary>
        /// explicit composition points go first, others are ordered by signature
        /// </summary>
        public int CompareTo(CompositionPointHandler o)
        {
            // Any handler sorts after null.
            if (o == null) return 1;
            // When exactly one handler is explicit, that one sorts first, for example -1 when this
            // is explicit and o is not. Equal flags fall through to a string comparison of the
            // signatures.
            if (this._point.IsExplicit != o._point.IsExplicit)
                return this._point.IsExplicit ? -1 : 1;

            return this._point.EntryMethod.Signature.CompareTo(o._point.EntryMethod.Signature);
        }
        #endregion
    }
}
