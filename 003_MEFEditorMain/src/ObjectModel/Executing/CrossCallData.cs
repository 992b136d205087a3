/*
 * Tracks state shared across one interpreted run: a stack of call frames, how many calls were
 * made, and the dependencies gathered along the way. Push counts each call against a limit. When a
 * method is given, Push links the new frame's analysis to the current line of the frame below it.
 * Pop closes the top frame. FindType and Context read the top frame. When the stack is empty,
 * FindType falls back to the runtime's type lookup. ShiftLimit moves the starting point for both
 * the call limit and the instance limit.
 */
using System.Linq;
using System.Collections.Generic;
using MEFEditor.ExtensionPoints;
using MEFEditor.Main.Interpreting;
using MEFEditor.Main.TypeSystem;
using MEFEditor.Main.TypeSystem.Internals;

namespace MEFEditor.Main.ObjectModel.Executing
{
    /// <summary> Storage of cross call data </summary>
    internal class CrossCallData
    {
        /// <summary>
        /// Frames of the interpreted calls; the top is the call now running.
        /// </summary>
        private Stack<ExecInfo> _callStack = new Stack<ExecInfo>();
        /// <summary>
        /// Every dependency added during the whole run.
        /// </summary>
        private HashSet<IDependency> _dependencies = new HashSet<IDependency>();
        /// <summary>
        /// The dependencies added since the last ClearPartialDeps call.
        /// </summary>
        private HashSet<IDependency> _partialDeps = new HashSet<IDependency>();
        /// <summary>
        /// Counter read only through NextIndex, so the first index handed out is 1.
        /// </summary>
        private int _execIndex;
        /// <summary>
        /// CallCount at the last ShiftLimit; the call limit is measured from this value.
        /// </summary>
        private int _shiftCallCount = 0;

        /// <summary> True if calls can be pushed </summary>
        public bool IsRunning { get; internal set; }
        /// <summary> True if the calls stack is empty </summary>
        public bool Empty { get { return _callStack.Count == 0; } }
        public readonly IEnvironmentInfo EnvironmentInfo;
        public readonly InstanceCreator InstanceCreator;
        public readonly ExecutionData ExecutionData;
        public readonly InterpretingInfo InterpretingInfo;

        public CrossCallData()
        {
            InterpretingInfo = new InterpretingInfo();
            EnvironmentInfo = SourceCodeEnvironment.EnvironmentInfo;
            ExecutionData = new ExecutionData();
            // ExecutionData must already be assigned here, because the InstanceCreator constructor
            // reads it from this object and throws if it is null.
            InstanceCreator = new InstanceCreator(500, this);
            IsRunning = true;
            // Creates the Null and Void instances, which already count toward InstanceCount.
            InstanceCreator.Initialization();
        }

        /// <summary> Add new call on the top of the stack </summary>
        internal void Push(ExecInfo execInfo, IMethod method = null)
        {
            ExecutionData.CallCount++;
            // The limit is relative to the last ShiftLimit. With a baseline of 1000, call number
            // 1501 throws.
            if (ExecutionData.CallCount - _shiftCallCount > 500) throw new CallLimitReachedException();
            if (method != null) setAnalyzing(execInfo, method);
            if (!IsRunning) throw new System.NotSupportedException("Cannot push call when IsRunning==false");

            // The first analysed call pushed becomes the entry method, and it is never replaced
            // afterwards.
            if (ExecutionData.EntryMethod == null && execInfo.Analyzing != null)
                ExecutionData.EntryMethod = execInfo.Analyzing.InterpretedMethod;

            _callStack.Push(execInfo);
        }

        /// <summary> Remove the top </summary>
        internal void Pop()
        {
            var execInfo = _callStack.Pop();
            // Closes the method of the removed frame.
            execInfo.CloseMethod();
        }

        internal IDependency[] Dependencies
        {
            // Returns a new array, so callers cannot change the set.
            get { return _dependencies.ToArray(); }
        }

        internal IEnumerable<IDependency> PartialDeps
        {
            // Returns the live set, so it changes on later adds or on ClearPartialDeps.
            get { return _partialDeps; }
        }

        /// <summary> Set analyzing of the given call </summary>
        /// <param name="info"> The call to be analyzed </param>
        /// <param name="method"> The analyzed method </param>
        private void setAnalyzing(ExecInfo info, IMethod method)
        {
            if (info.Context == null) throw new System.NullReferenceException("execInfo.Context has to be setted");
            var analyzing = new Analyzing(method, info, InterpretingInfo);

            // Runs before the new frame is pushed, so Peek here is the caller's frame.
            if (!Empty)
            {
                var prev = _callStack.Peek();
                if (prev.Analyzing != null)
                    analyzing.SetCallLine(prev.Analyzing.CurrentLine as InterpretedLine);
            }

            info.SetAnalyzing(analyzing);
        }

        /// <summary> Find internal type with full name </summary>
        /// <param name="typeName"> Full name of the type </param>
        internal IType FindType(string typeName)
        {
            var ctx = Context;
            // A type that is found but is not an InternalType comes back as null.
            if (ctx != null) return Context.FindType(typeName) as InternalType;
            return AssemblyLoader.Runtime.FindType(typeName);
        }

        /// <summary> The actual context for <see cref="ExecInfo"/> object </summary>
        public IContext Context
        {
            get
            {
                var top = Peek;
                if (top == null) return null;
                else return _callStack.Peek().Context;
            }
        }

        /// <summary> Currently top of the stack </summary>
        internal IExecInfo Peek
        {
            get
            {
                if (_callStack.Count < 1) return null;
                return _callStack.Peek();
            }
        }

        /// <summary> Number of frames on the stack </summary>
        internal int StackDepth()
        {
            return _callStack.Count;
        }

        internal IDependency CreateDependency(DependencyType type, object dependencyTarget)
        {
            object source = dependencyTarget;
            // A string target is recorded with NonPersistDepOwner as its source, while the string
            // itself stays the target.
            if (source is string) source = ExecutionData.NonPersistDepOwner;
            return DependencyHandling.DependencyManager.CreateDependency(source, "crossCallData.GetDependency()", type, dependencyTarget);
        }

        internal void AddDependencies(IInvokeInfo invokeInfo)
        {
            if (invokeInfo.Dependencies == null) return;
            AddDependencies(invokeInfo.Dependencies);
        }

        internal void AddDependencies(params IDependency[] deps)
        {
            foreach (var dep in deps)
            {
                // Throws on the first invalid dependency; the items before it remain added to both
                // sets.
                if (!dep.IsValid) throw new System.NotSupportedException("Cant add invalid dependency: " + dep);
                _dependencies.Add(dep);
                _partialDeps.Add(dep);
            }
        }

        internal void ClearPartialDeps()
        {
            _partialDeps.Clear();
        }

        internal int NextIndex()
        {
            return ++_execIndex;
        }

        internal void ShiftLimit()
        {
            // Takes the current counts as the new starting point, so each limit allows another 500
            // from here.
            _shiftCallCount = ExecutionData.CallCount;
            InstanceCreator.ShiftLimit();
        }
    }
}
