/*
 * Holds the state of one interpreted call: the "this" instance, the call arguments, the context
 * and the analyzing object. Environment info, instance creation, dependencies and line numbering
 * go through the CrossCallData shared across calls. GetData and SetData store data on the "this"
 * instance. Analyzing and Context can each be set once, and CloseMethod may run once, closing the
 * analyzing object if one was set. The stack depth is taken from the shared data when the object
 * is built.
 */
using MEFEditor.ExtensionPoints;
using MEFEditor.Main.ChangesHandling;
using System;

namespace MEFEditor.Main.ObjectModel.Executing
{
    class ExecInfo : IExecInfo, IParsingServices
    {
        #region fields

        private Analyzing _analyzing = null;

        private Instance _this;
        
        /// <summary>
        /// Stores reference to ExecManager cache.
        /// </summary>
        private CrossCallData _ccData;

        private bool _closed;

        #endregion

        #region properties

        public IEnvironmentInfo EnvironmentInfo
        {
            get { return _ccData.EnvironmentInfo; }
        }

        public ICallInfo CallInfo { get; private set; }

        public IInstanceCreator InstanceCreator
        {
            get { return _ccData.InstanceCreator; }
        }

        public IInstance This
        {
            get { return _this; }
        }

        public IContext Context { get; private set; }

        public IAnalyzing Analyzing
        {
            get { return _analyzing; }
        }

        internal int StackDepth { get; private set; }
        #endregion


        #region constructors

        /// <param name="ccData">ExecManager cache</param>
        public ExecInfo(
            CrossCallData ccData,
            Instance thisObject,
            ICallInfo callInfo)
        {
            _ccData = ccData;
            _this = thisObject;
            CallInfo = callInfo;
            // A snapshot taken at construction; later changes in the shared data don't update it.
            StackDepth = ccData.StackDepth();
        }

        #endregion

        #region methods


        #region IExecInfo Members

        public object GetData(string name)
        {
            // Data is kept on the "this" instance rather than on this object, so a null "this"
            // fails here.
            return _this.GetData(name);
        }

        public void SetData(string name, object data)
        {
            _this.SetData(name, data);
        }

        internal void SetAnalyzing(Analyzing analyzing)
        {
            // Set once; a second call throws instead of replacing the analyzing object.
            if (_analyzing != null)
                throw new NotSupportedException("Cannot set analyzing twice");
            _analyzing = analyzing;
        }

        internal void SetContext(IContext context)
        {
            // Same single-assignment rule as the analyzing object.
            if (Context != null)
                throw new NotSupportedException("Cannot set Context twice");
            Context = context;
        }
        #endregion


        internal void CloseMethod()
        {
            // A second close throws, so the analyzing object never gets two closing lines.
            if (_closed)
                throw new NotSupportedException("Method can be closed only once");

            if (_analyzing != null)
            {
                _analyzing.CloseMethod();
            }
            
            _closed = true;

        }

        public IDependency GetDependency(DependencyType type, object dependencyObject)
        {
            return _ccData.CreateDependency(type, dependencyObject);
        }

        public void SetFolderDependency(string folderPath)
        {
            AddDependencies(FileSystemChanges.GetFolderDependency(folderPath));
        }
        

        public void AddDependencies(params IDependency[] dependencies)
        {
            _ccData.AddDependencies(dependencies);
        }

        internal int NextIndex()
        {
            // Analyzing takes an index from this shared counter for each line it creates.
            return _ccData.NextIndex();
        }


        #endregion IExecInfo Members



        public void AddDeclaredVariable(string variable)
        {
            // Only the concrete Context type tracks declared variables; any other context ignores
            // the call.
            Context ctx = Context as Context;
            if (ctx == null)
                return;

            ctx.AddDeclaredVariable(variable);
        }
    }
}
