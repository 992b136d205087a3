/*
 * Tracks declared variables for one execution context. Variables maps each IVariableInfo to a
 * Variable holding its current instance, and each Variable reports scope changes to the IAnalyzing
 * taken from the IExecInfo when one is present. Enumeration yields the variable infos from the
 * dictionary keys.
 */
using Extensions.Globals.CodeInstructions;
using Extensions.Globals.Interfaces;
using MEFEditor;
using MEFEditor.ExtensionPoints;
using System.Collections.Generic;

namespace Extensions.Globals.Primitives
{
    class Variables : IEnumerable<IVariableInfo>
    {
        IExecInfo _info;

        Dictionary<IVariableInfo, Variable> _variables = new Dictionary<IVariableInfo, Variable>();

        public Variables(IExecInfo info)
        {
            _info = info;
        }

        /// <summary>
        /// A repeated declaration returns the variable without creating a new Variable, so the
        /// already assigned instance is kept.
        /// </summary>
        public ICodeVariable Declare(ICodeDeclaration declaration)
        {
            Variable var = Get(declaration.Variable);
            if (var != null)
            { // variable is already declared
                return declaration.Variable;
            }

            // Analyzing is captured when the variable is declared, and a null value turns off
            // scope reporting for this variable.
            _variables[declaration.VariableInfo] = new Variable(declaration, _info.Analyzing);

            return declaration.Variable;
        }

        // get variable or null if variable is not declared
        public Variable Get(ICodeVariable variable)
        {
            Variable var;
            if (!_variables.TryGetValue(variable.VariableInfo, out var))
            {
                return null; 
            }
            return var;
        }

        public IEnumerator<IVariableInfo> GetEnumerator()
        {
            return _variables.Keys.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    class Variable
    {
        IInstance _data;
        IVariableInfo _varInfo;
        bool analyze;
        IAnalyzing _analyzing; // needed only if analyzing is on

        public Variable(ICodeDeclaration declaration, IAnalyzing analyzing)
        {
            _varInfo = declaration.VariableInfo;
            _analyzing = analyzing;
            analyze = _analyzing != null;
        }

        /// <summary>
        /// Assigning the same instance again reports nothing. Otherwise the old instance's scope
        /// ends before the new one begins; for example, assigning b after a ends a's scope and
        /// opens b's under the variable name, and assigning null only ends a's scope.
        /// </summary>
        public IInstance Assign(IInstance assignedData)
        {
            if (_data != assignedData && analyze)
            {
                string var = _varInfo.Name;
                if (_data != null)
                    _analyzing.EndScope(var);
                
                if (assignedData != null)
                {
                    // The new instance is given the variable's name as an id hint before its scope
                    // opens.
                    assignedData.HintID(_varInfo.Name);
                    _analyzing.BeginScope(assignedData, var);
                }
                
            }

            // The value is stored and returned whether or not analysis is on.
            return _data = assignedData;
        }

        public IInstance Data { get { return _data; } }

    }

    class ArgumentInfo : IArgumentInfo
    {
        public ArgumentInfo(IInstance instance, ICodeValueProvider node = null)
        {
            Instance = instance;
        }

        public IInstance Instance { get; private set; }
    }
}
