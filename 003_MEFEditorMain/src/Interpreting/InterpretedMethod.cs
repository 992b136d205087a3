/*
 * Tracks, for one interpreted method, the ranges of lines over which instances are bound to
 * variables. BeginScope opens a scope for a variable, EndScope closes it and files it under its
 * instance, and GetScopes returns the closed scopes of an instance. EndMethod must come last: it
 * closes every scope still open and sets CloseIndex. OpenIndex is taken from the execution info's
 * counter when the method is created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MEFEditor.ExtensionPoints;
using MEFEditor.Main.Tools;
using MEFEditor.Main.ObjectModel.Executing;

namespace MEFEditor.Main.Interpreting
{
    internal class InterpretedMethod : IInterpretedMethod
    {
        /// <summary>
        /// Finished scopes per instance; one instance may gather several scopes, from several
        /// variables or from repeated bindings.
        /// </summary>
        private Dictionary<IInstance, List<IInstanceScope>> _scopes = new Dictionary<IInstance, List<IInstanceScope>>();
        /// <summary>
        /// Open scopes keyed by variable name; at most one open scope per variable.
        /// </summary>
        private Dictionary<string, InstanceScope> _createdScopes = new Dictionary<string, InstanceScope>();

        public InterpretedMethod(ExecInfo info, IMethod method)
        {
            Context = info.Context;
            Language = Context.Language;
            OpenIndex = info.NextIndex();
            StackDepth = info.StackDepth;
            // Interpretation starts at index 0 of the method's instructions.
            Start = new DefaultPosition(Context.Language, 0, method.InvokeInfo.Instructions);
        }

        public IPosition Start
        {
            get;
            internal set;
        }

        public ILanguageDefinition Language
        {
            get;
            private set;
        }

        public IContext Context
        {
            get;
            private set;
        }

        public int CloseIndex
        {
            get;
            private set;
        }

        public int OpenIndex
        {
            get;
            private set;
        }

        public int StackDepth
        {
            get;
            private set;
        }

        public IInstanceScope[] GetScopes(IInstance instance)
        {
            List<IInstanceScope> m;
            if (_scopes.TryGetValue(instance, out m))
                return m.ToArray();
            // Returns a new array, so callers cannot alter the stored list; an instance with no
            // finished scope gives an empty array.
            return new IInstanceScope[0];
        }

        public void BeginScope(IInstance instance, string variable, IInterpretedLine scopeStart)
        {
            // A variable that already holds an open scope throws; that scope must be ended first.
            if (_createdScopes.ContainsKey(variable))
                throw new NotSupportedException(variable + " cannot contains more instances");
            _createdScopes[variable] = new InstanceScope(instance, variable, scopeStart);
        }

        public IInstance EndScope(string variable, IInterpretedLine scopeEnd)
        {
            InstanceScope data;
            if(!_createdScopes.TryGetValue(variable,out data))
                    throw new NotSupportedException("Scope has to start before it can be ended in " + variable);
            // The scope moves from open to finished, so a later BeginScope on the same variable is
            // allowed. Without an end line (a method ended without one) the scope keeps no end and
            // lasts to the method's end.
            if (scopeEnd != null)
                data.ScopeEnd = scopeEnd;
            _createdScopes.Remove(variable);
            IInstance instance = data.Instance;
            if (!_scopes.ContainsKey(instance))
                _scopes[instance] = new List<IInstanceScope>();
            _scopes[instance].Add(data);
            return instance;
        }

        public void EndMethod(IInterpretedLine methodEnd)
        {
            if (Start == null)
                throw new NotSupportedException("Start cannot be null");
            // The open scopes are copied first because EndScope removes entries from
            // _createdScopes, and removing while enumerating the dictionary itself would throw.
            var removeScopes = _createdScopes.Values.ToArray();
            foreach (InstanceScope scope in removeScopes)
            {
                // Scopes still open when the method ends are closed at the method end line, if any.
                EndScope(scope.VariableName, methodEnd);
            }
            // With no end line, the method is treated as closing where it opened.
            if (methodEnd != null)
                CloseIndex = methodEnd.Index;
            else
                CloseIndex = OpenIndex;
        }
    }
}
