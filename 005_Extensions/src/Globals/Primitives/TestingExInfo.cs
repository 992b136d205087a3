using MEFEditor.ExtensionPoints;
using System;
using System.Collections.Generic;

namespace Extensions.Globals.Primitives
{
    /// <summary>
    /// Test stub for execution and parsing. Only This, Context and GetDependency work, and every
    /// other member throws NotImplementedException.
    /// </summary>
    class TestingExInfo : IExecInfo, IParsingServices
    {
        /// <summary>
        /// Types are indexed by full name, so two types sharing a FullName make this constructor
        /// throw.
        /// </summary>
        public TestingExInfo(IEnumerable<IType> types)
        {
            this.Context = new TestingContext(types);
            this.This = new TestingInst();
        }



        public void AddDependencies(params IDependency[] iDependency)
        {
            throw new NotImplementedException();
        }

        public IAnalyzing Analyzing
        {
            get { throw new NotImplementedException(); }
        }

        public ICallInfo CallInfo
        {
            get { throw new NotImplementedException(); }
        }

        public IEnvironmentInfo EnvironmentInfo
        {
            get { throw new NotImplementedException(); }
        }

        public object GetData(string name)
        {
            throw new NotImplementedException();
        }

        public IDependency GetDependency(DependencyType type, object dependencyObject)
        {
            // Answers null for every request instead of throwing, so callers proceed without a
            // dependency.
            return null;
        }

        public bool IsException
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Throws, so DirectLoad of the type definitions here cannot run against this stub.
        /// </summary>
        public void SetData(string name, object data)
        {
            throw new NotImplementedException();
        }

        public IInstance This
        {
            get;
            set;
        }

        public void ThrowException(string message)
        {
            throw new NotImplementedException();
        }

        public IContext Context
        {
            get;
            set;
        }

        public IInstanceCreator InstanceCreator
        {
            get { throw new NotImplementedException(); }
        }


        public void AddDeclaredVariable(string variable)
        {
            throw new NotImplementedException();
        }

        public void SetFolderDependency(string folderPath)
        {
            throw new NotImplementedException();
        }
    }
}
