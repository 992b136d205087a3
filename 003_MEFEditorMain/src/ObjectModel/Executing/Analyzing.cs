/*
 * Builds an InterpretedMethod while a method executes. Each SetLine creates an InterpretedLine
 * linked to the previous current line and to the innermost open block, numbered from the shared
 * ExecInfo counter. The first SetLine opens the method, beginning scopes for the parameters and
 * "this" on that line. PushBlock stores a block's line on a stack and starts the inner lines at
 * the block's start; PopBlock makes the block line current again. Borders for affected instances
 * go to the current line and to every open block line. CloseMethod adds a closing line and ends
 * the method.
 */
using System;
using System.Collections.Generic;
using MEFEditor.ExtensionPoints;
using MEFEditor.ExtensionPoints.ObjectModel;
using MEFEditor.Main.Interpreting;

namespace MEFEditor.Main.ObjectModel.Executing
{
    class Analyzing : IAnalyzing
    {
        /// <summary>
        /// Determines whether method has already been opened.
        /// </summary>
        private bool _methodOpened = false;

        private InterpretedMethod _intMethod;
        private InterpretingInfo _info;

        /// <summary>
        /// Stack of open block lines; the last element is the innermost block.
        /// </summary>
        private List<InterpretedLine> _blockStack = new List<InterpretedLine>();


        public IMethod ExecutedMethod { get; private set; }

        public IInterpretedMethod InterpretedMethod
        {
            get { return _intMethod; }
        }

        InterpretedLine _currLine;
        InterpretedLine _callLine;
        ExecInfo _execInfo;

        public Analyzing(IMethod executedMethod, ExecInfo execInfo, InterpretingInfo interpretingInfo)
        {
            _info = interpretingInfo;
            _execInfo = execInfo;
            _intMethod = new InterpretedMethod(_execInfo, executedMethod);
            ExecutedMethod = executedMethod;
        }

        public IInterpretedLine CurrentLine
        {
            get { return _currLine; }
        }


        /// <summary>
        /// The call line only becomes the current line when no line has been set yet, so the first
        /// SetLine links to it as its previous line.
        /// </summary>
        internal void SetCallLine(InterpretedLine currLine)
        {
            _callLine = currLine;
            if (_currLine == null)
                _currLine = _callLine;
        }

        public void SetLine(IPosition start, IPosition end)
        {
            if (start == null || end == null)
                throw new ArgumentNullException("SetLine doesn't accept null positions");

            // The new line's previous line is the old current line and its parent is the innermost
            // open block, or null outside blocks.
            _currLine = new InterpretedLine(_intMethod, start, end, _currLine, PeekBlock,_execInfo.NextIndex());
            // Opening happens once, so the parameter and "this" scopes start on the first line.
            if (!_methodOpened)
                openMethod(start);
        }

        public void SetJump()
        {
            // After a jump the next line has no previous line and no block parent.
            _blockStack.Clear();
            _currLine = null;
        }

        public void PushBlock(IPosition start, IPosition end)
        {
            // For PushBlock(a, b): line L1 spanning a to b is pushed, the current line is cleared,
            // then L2 spanning a to a is made with parent L1 and no previous line.
            SetLine(start, end);
            _blockStack.Add(_currLine);
            _currLine = null;
            SetLine(start,start);
        }

        public void PopBlock()
        {
            int index = _blockStack.Count - 1;
            if (index < 0)
                return;

            // The block line becomes current so the line after the block follows it; popping with
            // no open block does nothing.
            _currLine = _blockStack[index];
            _blockStack.RemoveAt(index);

        }

        public IInterpretedLine PeekBlock
        {
            get
            {
                int index = _blockStack.Count - 1;
                if (index < 0)
                    return null;
                return _blockStack[index];
            }
        }

        void openMethod(IPosition start)
        {
            IParameter[] pars = ExecutedMethod.ParametersInfo.Parameters;
            for (int i = 0; i < pars.Length; i++)
            {
                // Arguments are matched to parameters by index, so CallInfo.Arguments must have at
                // least as many entries as the method has parameters.
                BeginScope(_execInfo.CallInfo.Arguments[i].Instance, pars[i].Name);
            }

            // "this" is begun after the parameters, on the same line.
            BeginScope(_execInfo.This, "this");

            _methodOpened = true;
            _intMethod.Start = start;
        }

        public void CloseMethod()
        {
            if (_currLine != null)
            {
                // Adds a closing line where the last line ends (still in the body, as a line ends
                // where the next token starts), so scopes ending at method close have a line to
                // end on.
                IPosition end = _currLine.LineEnd;
                _currLine = new InterpretedLine(_intMethod, end, end, _currLine, null, _execInfo.NextIndex());
            }

            // If no line was ever set, the method ends on the call line, or on null when there is
            // none.
            _intMethod.EndMethod(_currLine);
        }

        public void BeginScope(IInstance instance, string variableName)
        {
            _intMethod.BeginScope(instance, variableName, _currLine);
            _info.InstanceAppeared(instance, _intMethod);
        }

        public void EndScope(string variableName)
        {
            // A border is added only when the name matched an open scope.
            IInstance inst = _intMethod.EndScope(variableName,_currLine);
            if (inst != null)
                _currLine.AddBorder(inst);
        }

        public void AffectedInstance(IInstance instance, IRemoveProvider removeProvider)
        {
            // Ignored before the first line or right after a jump, when there is no line to mark.
            if (_currLine == null)
                return;
            AddBorder(instance);
            instance.Editations.AddRemoveProvider(removeProvider,_currLine);
        }

        public void AddBorder(object border)
        {
            // Every open block, outermost to innermost, gets the border as well as the current
            // line.
            for (int i = 0; i <_blockStack.Count; i++)
                _blockStack[i].AddBorder(border);

            _currLine.AddBorder(border);
        }
    }
}
