/*
 * Supplies an execution info whose Context resolves types from the given set and whose This is a
 * TestingInst; both are created in the constructor and can be replaced through their setters. Of
 * the remaining members only GetDependency returns a value, and it returns null for any input.
 */
using MEFEditor.ExtensionPoints;
using System;
using System.Collections.Generic;

namespace Extensions.Globals.Primitives
{
    internal class TestingExInfo : IExecInfo, IParsingServices
    {
        public TestingExInfo(IEnumerable<IType> types)
        {
            // The type sequence is enumerated here, once, into the TestingContext dictionary, so a
            // duplicate FullName makes construction fail.
            Context = new TestingContext(types);
            This = new TestingInst();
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

        /// <summary>
        /// Returns null whatever the dependency type or object, so callers receive no dependency to
        /// attach.
        /// </summary>
        public IDependency GetDependency(DependencyType type, object dependencyObject)
        {
            return null;
        }

        public bool IsException
        {
            get { throw new NotImplementedException(); }
        }

        public void SetData(string name, object data)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Starts as the TestingInst created in the constructor.
        /// </summary>
        public IInstance This { get; set; }

        public void ThrowException(string message)
        {
            throw new NotImplementedException();
        }

        public IContext Context { get; set; }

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
