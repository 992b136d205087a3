/*
 * Runs a semantic-tree method, or a single expression, by stepping through its instructions one at
 * a time. Control flow lives on a stack of block contexts held by BlocksManager. Entering an if,
 * while, do, for or switch case pushes a context that remembers where to resume after the block;
 * loops also store a callback that yields the first instruction of the next pass. Block statements
 * never run their bodies directly: they push a context and leave a pending jump, which
 * nextInstruction takes on the following step. break, continue and return work by popping
 * contexts, clearing a loop callback or raising a stop flag, and with an analyzer present every
 * produced instance and executed line is reported to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using MEFEditor.ExtensionPoints;
using Extensions.Globals.Interfaces;

using Extensions.Globals.Primitives;
using Extensions.Interpreting.Editations;
using Mono.Cecil;
using System.ComponentModel.Composition.Primitives;

namespace Extensions.Interpreting
{
    internal class InterpretingWorker
    {
        /// <summary>
        /// Upper bound on executed "nop" keywords for one worker: the 501st raises an
        /// InterpretingException, which ends an empty loop that would otherwise never stop.
        /// </summary>
        private const int NoOperationCountLimit = 500;
        private BlocksManager _blocks;
        private IExecInfo _execInfo;
        private IInstanceCreator _creator;
        private IAnalyzing _analyzing;
        /// <summary>
        /// Set once in the constructor when the exec info carries an analyzer; every reporting call
        /// below checks it first.
        /// </summary>
        private readonly bool analyze;
        /// <summary>
        /// Counts "nop" keywords over the whole run of this worker and is not reset anywhere in
        /// this class, so the limit applies to the method as a whole rather than to each loop.
        /// </summary>
        private int _noOperationCount = 0;
        
        /// <summary>
        /// Tells forCondition to skip Increment on the first condition check after a for loop's
        /// Init. One field serves all for loops: that first check happens on the very next step
        /// after Init, before any nested for loop can set the flag again.
        /// </summary>
        private bool _isFirstForLoop;

        /// <summary>
        /// Guards against a second execInstructions run on the same worker, since jump, block and
        /// return state are fields shared by the whole worker.
        /// </summary>
        private bool _isExecuting = false;
        /// <summary>
        /// Raised by a return statement; execInstructions checks it after each statement and leaves
        /// its loop without popping the remaining contexts.
        /// </summary>
        private bool _stopExecuting = false;
        /// <summary>
        /// Result of the method: preset for constructors and void methods when analyzing, otherwise
        /// null until a return statement sets it.
        /// </summary>
        private IInstance _returnValue = null;

        /// <summary>
        /// A pending jump: _isJump says one is set and _jumpInstr is its target, which may be null
        /// to mean that the current block ends and the contexts decide what runs next.
        /// </summary>
        private ICodeInstruction _jumpInstr = null;
        private bool _isJump = false;

        /// <summary>
        /// The instruction now executing; pushBlock reads it to compute where execution resumes
        /// once a block ends.
        /// </summary>
        private ICodeInstruction _currInstr = null;

        public InterpretingWorker(IExecInfo execInfo)
        {
            _execInfo = execInfo;
            _creator = _execInfo.InstanceCreator;
            _analyzing = _execInfo.Analyzing;

            _blocks = new BlocksManager(_execInfo);

            if (_analyzing != null) analyze = true;
        }

        public IInstance InterpretMethod(ICodeMethod method)
        {
            // Each local name is registered before the first instruction runs.
            foreach (var local in method.Locals)
                _execInfo.AddDeclaredVariable(local.Name);
            
            // With an analyzer, the return value is preset: a constructor yields This and a method
            // declared System.Void yields the Void instance, so a body that ends without a return
            // statement still has a value to report.
            if (_execInfo.Analyzing != null)
            {
                var minfo = _execInfo.Analyzing.ExecutedMethod.MethodInfo;
                if (minfo.IsConstructor)
                    _returnValue = _execInfo.This;
                else if (minfo.ReturnType == "System.Void")
                    _returnValue = _execInfo.InstanceCreator.Void;
            }

            // The root block has no BlockInfo and no loop callback. With its resume point cleared,
            // the run ends after the method's last instruction, because nextInstruction then pops
            // the root context and has nothing left to continue with.
            pushBlock(null, method.FirstInstruction, null);
            _blocks.CurrentContext.AfterBlockInstruction = null;
            execInstructions();

            // The final result is reported as affected, with no remove editation.
            if (analyze && _returnValue != null)
                _analyzing.AffectedInstance(_returnValue, null);
            
            return _returnValue;
        }
        /// <summary>
        /// Evaluates one expression straight through getInstance, without pushing a block or
        /// running the instruction loop.
        /// </summary>
        public IInstance InterpretInline(ICodeValueProvider provider)
        {
            return getInstance(provider);
        }

        private void execInstructions()
        {
            // Only one instruction loop may run per worker at a time.
            if (_isExecuting) throw new NotSupportedException("Cannot execInstructions() more times at once");
            _isExecuting = true;

            ICodeInstruction lastExInstr = null;
            while( (lastExInstr = nextInstruction(lastExInstr)) != null )
            {
                var lastStatement = lastExInstr.Statement;

                // Block statements are not reported as lines; only the statements inside them are,
                // once the pushed block runs them.
                if (analyze && !isBlock(lastStatement))
                    _analyzing.SetLine(lastStatement.Start, lastStatement.End);

                // The side-effect flag is reset every time the statement executes, so each pass of
                // a loop body starts from false.
                lastStatement.Remove.HasSideEffect = false;
                execStatement(lastStatement);
                if (_stopExecuting)
                {
                    #region evaluate "return" EvaluatedValue
                    // return has been found while evaluating current blockLabel
                    break; // end while
                    #endregion
                }
            }
            _isExecuting = false;
        }

        /// <summary>
        /// Statements that only push a block context instead of doing work themselves;
        /// execInstructions skips line reporting for them.
        /// </summary>
        private bool isBlock(ICodeStatement statement)
        {
            switch (statement.Kind)
            {
                case NodeKind.condBlock:
                case NodeKind.forBlock:
                case NodeKind.switchBlock:
                    return true;
                default: 
                    return false;
            }
        }

        /// <summary>
        /// Opens a block whose resume point is the instruction after the one now executing (null at
        /// method start), so the statement that follows the block runs when it ends. The context is
        /// pushed and the jump is only recorded; the block's first instruction runs on the next
        /// step of execInstructions. A null jmpInstr, as for loops pass, sends that step straight
        /// to the loop callback.
        /// </summary>
        private void pushBlock(BlockInfo blockInfo, ICodeInstruction jmpInstr, ConditionalInstruction loopInstr = null)
        {
            var lastInstr = _currInstr;
            if (lastInstr != null)
                lastInstr = lastInstr.Next;
            var context = new BlockContext(_execInfo, lastInstr, loopInstr);
            _blocks.Push(blockInfo, context);

            jump(jmpInstr); // go to first instruction of this block
        }
        /// <summary>
        /// Only one jump may be pending between two steps; a second jump before nextInstruction
        /// consumes the first one throws.
        /// </summary>
        private void jump(ICodeInstruction jmpInstr)
        { // jump(null) == end of block
            if (_isJump)
                throw new NotSupportedException("Cannot jump inside another jump");
            _jumpInstr = jmpInstr;
            _isJump = true;
        }

        /// <summary>
        /// Chooses the next instruction. A pending jump wins and discards the last instruction;
        /// otherwise the sequence continues with Next. When that is null, contexts are asked from
        /// the innermost outward: a loop callback that returns an instruction starts another pass
        /// in the same context; otherwise the context's resume point is used and the context
        /// popped; with neither, the context is popped and the next one is asked. Example: a while
        /// that is the last statement of an if branch ends, its callback returns null, its resume
        /// point is null, so it is popped and the if context resumes after the if.
        /// </summary>
        private ICodeInstruction nextInstruction(ICodeInstruction lastExInstr)
        {
            ICodeInstruction nextInstr = null;
            if (_isJump)
            {
                nextInstr = _jumpInstr;
                _isJump = false;
                lastExInstr = null; // because we are jumping outside
            }
            if (lastExInstr != null)
                nextInstr = lastExInstr.Next;

            while (nextInstr == null && _blocks.CanPop)
            {
                var context = _blocks.CurrentContext;
                var loopInstr = context.LoopInstruction;
                if (loopInstr != null)
                    nextInstr = loopInstr.Invoke();
                if (nextInstr == null)
                {
                    nextInstr = context.AfterBlockInstruction;
                    if (nextInstr != null)
                        _blocks.Pop();
                }
                if (nextInstr != null)
                    break; // continue
                _blocks.Pop();
            }

            // Stored in _currInstr so pushBlock can compute resume points; a null result ends
            // execInstructions.
            return _currInstr = nextInstr;
        }

        /// <summary>
        /// Dispatches one statement by kind. A return evaluates its value, stores it and raises the
        /// stop flag. Any other node that produces a value is evaluated for its effects and the
        /// result dropped; anything else throws.
        /// </summary>
        private void execStatement(ICodeStatement statement)
        {
            switch (statement.Kind)
            {
                case NodeKind.keyword:
                    execKeyword(statement as ICodeKeyword);
                    break;
                case NodeKind.switchBlock:
                    execSwitchBlock(statement as ISwitchBlock);
                    break;
                case NodeKind.forBlock:
                    execForBlock(statement as IForBlock);
                    break;
                case NodeKind.condBlock:
                    execCondBlock(statement as ICodeConditionBlock);
                    break;
                case NodeKind.declaration:
                    execDeclaration(statement as ICodeDeclaration);
                    break;
                case NodeKind.assign:
                    execAssign(statement as ICodeAssign);
                    break;
                case NodeKind.fCall:
                    execCall(statement as ICodeCall);
                    break;
                case NodeKind.fReturn:
                    var returnStat = statement as ICodeReturn;
                    _returnValue = getInstance(returnStat.ReturnValue);
                    _stopExecuting = true;
                    break;
                default:
                    {
                        var valueProvider = statement as ICodeValueProvider;
                        if (valueProvider != null)
                            getInstance(valueProvider);
                        else
                            throw new InterpretingException("Unexpected statement kind: "
                                                        + statement.Kind, statement.Start);
                        break;
                    }
            }
        }

        /// <summary>
        /// Evaluates the switched value once, then the case values in order, calling
        /// SwitchPredicate on the switched value with the case value as the only argument. The
        /// first match pushes its case and the case values after it are never evaluated; with no
        /// match the default case runs if there is one, otherwise nothing is pushed.
        /// </summary>
        private void execSwitchBlock(ISwitchBlock switchBlock)
        {
            IInstance switchedValue = getInstance(switchBlock.SwitchedValue);
            BlockInfo blockInfo = switchBlock.BlockInfo;

            foreach (var caseBl in switchBlock.CaseBlocks)
            {
                if (resolveSwitchMatch(switchedValue, caseBl.Value, switchBlock.SwitchPredicate))
                {
                    execSwitchCase(blockInfo, caseBl);
                    return; // evaluate only one case
                }
            }
            if (switchBlock.DefaultBlock != null)
                execSwitchCase(blockInfo, switchBlock.DefaultBlock);
        }

        /// <summary>
        /// A loop instruction that never repeats still marks a case as a loop context, so "break"
        /// stops at the case; "continue" recognises the case by it and goes on outward.
        /// </summary>
        private static readonly ConditionalInstruction SwitchCaseInstruction = () => null;

        /// <summary>
        /// The case body gets the never-repeating loop instruction, so after its last instruction
        /// the callback returns null and execution resumes after the switch statement.
        /// </summary>
        private void execSwitchCase(BlockInfo info, CaseBlock caseBl)
        {
            pushBlock(info, caseBl.FirstInstruction, SwitchCaseInstruction);
        }

        /// <summary>
        /// The predicate's result must hold a non-null Boolean; otherwise resolveBool throws, with
        /// no source position because none is passed.
        /// </summary>
        private bool resolveSwitchMatch(IInstance switchedValue, ICodeValueProvider caseValue, IMethodInfo comparer )
        {
            var instance = getInstance(caseValue);
            var args = new IArgumentInfo[] { new ArgumentInfo(instance, null) };
            var info = new CallInfo(args, null, _execInfo.Context);
            return resolveBool(switchedValue.CallMethod(comparer, info), null);
        }

        /// <summary>
        /// Only nop, break and continue are recognised; any other keyword throws.
        /// </summary>
        private void execKeyword(ICodeKeyword node)
        {
            string keyword = node.Keyword;

            switch (keyword)
            {
                case "nop":
                    _noOperationCount++; // handle infinite cycle
                    if (_noOperationCount > InterpretingWorker.NoOperationCountLimit)
                        throw new InterpretingException("Instruction limit was reached, maybe infinite empty loop ?", node.Start);
                    break;
                case "break":
                    blockBreak();
                    break;
                case "continue":
                    blockContinue();
                    break;
                default:
                    throw new InterpretingException("Unknown keyword " + keyword, node.Start);
            }
        }

        /// <summary>
        /// Pops contexts until a loop context, a real loop or a switch case, is on top or the stack
        /// is empty.
        /// </summary>
        private void popUntilLoop()
        {
            while (_blocks.CanPop && !(_blocks.CurrentContext.IsLoop))
                _blocks.Pop(); // pop everything (include continuousBlock with dependence and so on) until loop has been found
        }
        /// <summary>
        /// Jumping to null ends the loop body; the loop's condition then decides whether to run
        /// again. Switch cases are left on the way, since continue acts on the enclosing loop.
        /// </summary>
        private void blockContinue()
        {
            popUntilLoop();
            while (_blocks.CanPop && _blocks.CurrentContext.LoopInstruction == SwitchCaseInstruction)
            {
                _blocks.Pop();
                popUntilLoop();
            }
            jump(null); // will go to go to next instruction
        }

        /// <summary>
        /// Leaves the innermost loop context: its loop callback is cleared, so the pending
        /// jump(null) skips any further pass and continues at the loop's resume point. Inside a
        /// switch case the case context is the one cleared, so break ends only the case.
        /// </summary>
        private void blockBreak()
        {
            popUntilLoop();

            BlockContext context = _blocks.CurrentContext;
            if (context != null)
                _blocks.CurrentContext.LoopInstruction = null; // end all loops in current block

            jump(null); // go to next instruction after break
        }

        private void execForBlock(IForBlock block)
        {
            execForBlockInit(block);
        }
        /// <summary>
        /// Loop callback of a for block: runs Increment on every check except the first, then
        /// returns the body's first instruction if Condition holds, or null to end the loop.
        /// Example: for i=0; i&lt;2; i++ checks i=0 without incrementing, then increments to 1 and
        /// checks, then to 2, where the check fails and null comes back.
        /// </summary>
        private ICodeInstruction forCondition(IForBlock block)
        {
            if (_isFirstForLoop) _isFirstForLoop = false;
            else
                execStatement(block.Increment);

            return resolveCondition(block.Condition) ? block.FirstInstruction : null;
        }

        /// <summary>
        /// Init runs here, after the context is pushed with a null jump; the next step then calls
        /// the loop callback, which makes the first condition check.
        /// </summary>
        private void execForBlockInit(IForBlock block)
        {
            _isFirstForLoop = true;

            Func<ICodeInstruction> nextInstruction = () => forCondition(block);
            ConditionalInstruction loopInstruction = new ConditionalInstruction(nextInstruction);

            pushBlock(block.BlockInfo, null, loopInstruction); // jump to ICondition
            execStatement(block.Init);
        }

        /// <summary>
        /// A block with no main branch does nothing, and its condition is not evaluated. while
        /// checks its condition before pushing and again through the loop callback after each pass;
        /// if pushes the chosen branch with no callback; do pushes the body unconditionally and
        /// checks the condition only after each pass. Any other command throws.
        /// </summary>
        private void execCondBlock(ICodeConditionBlock block)
        {
            if (block.MainBranch == null) return; // empty block

            var info = block.BlockInfo;
            ConditionalInstruction loopInstr = null;
            ConditionalInstruction doLoop = null;

            switch (block.Command)
            {
                case "while":
                    {
                        Func<ICodeInstruction> nextInstruction = () => resolveCondition(block.Condition) ? block.MainBranch : null;

                        if (resolveCondition(block.Condition))
                        {
                            if (loopInstr == null)
                                loopInstr = new ConditionalInstruction(nextInstruction);
                            pushBlock(info, block.MainBranch, loopInstr);
                        }
                        break;
                    }
                case "if":
                    {
                        if (resolveCondition(block.Condition))
                        {
                            pushBlock(info, block.MainBranch);
                        }
                        else if(block.ElseBranch != null)
                        {
                            pushBlock(info, block.ElseBranch);
                        }
                    }
                    break;
                case "do":
                    {
                        Func<ICodeInstruction> nextInstruction = () => resolveCondition(block.Condition) ? block.MainBranch : null;

                        if (doLoop == null)
                            doLoop = new ConditionalInstruction(nextInstruction);
                        pushBlock(info, block.MainBranch, doLoop);
                    }
                    break;
                default:
                    throw new InterpretingException("Block '" + block.Command + "' is not implemented in SemanticInterpreter", block.Start);
            }
        }

        /// <param name="condition">value provider whose instance holds System.Boolean value</param>
        private bool resolveCondition(ICodeValueProvider condition)
        {
            var conditionInstance = getInstance(condition);
            return resolveBool(conditionInstance, condition.Start);
        }

        /// <summary>
        /// The instance's Value must be a non-null bool; null raises an InterpretingException at
        /// errorPos.
        /// </summary>
        private bool resolveBool(IInstance boolInst, IPosition errorPos)
        {
            var value = boolInst.Value;

            if (value == null)
                throw new InterpretingException("Null in IInstance.Value for System.Boolean cause that " +
                    "SemanticInterpreter cannot resolve condition with current System.Bool type definition", errorPos);

            return (bool)value;
        }

        private ICodeVariable execDeclaration(ICodeDeclaration declaration)
        {
            return _blocks.Declare(declaration);
        }

        /// <summary>
        /// The right side is evaluated first, then assigned to an existing variable or to one the
        /// left side declares; the result of _blocks.Assign is returned, and other left-side kinds
        /// return null.
        /// </summary>
        private IInstance execAssign(ICodeAssign assign)
        {
            var instance = getInstance(assign.ValueProvider);
            var lValue = assign.LValue;
            switch (lValue.Kind)
            {
                case NodeKind.variable:
                    return _blocks.Assign(lValue as ICodeVariable, instance);
                case NodeKind.declaration:
                    {
                        var variable = execDeclaration(lValue as ICodeDeclaration);
                        return _blocks.Assign(variable, instance);
                    }
            }
            return null;
        }

        /// <summary>
        /// The called object is evaluated before the arguments. A null called object yields null
        /// instead of a call, but only after getCallInfo has already evaluated the arguments.
        /// </summary>
        private IInstance execCall(ICodeCall call)
        {
            var calledObj = getInstance(call.CalledObject);
            var callInfo = getCallInfo(calledObj, call);

            if (calledObj == null || callInfo == null)
                return null;

            return calledObj.CallMethod(call.MethodInfo, callInfo);
        }

        /// <summary>
        /// Call editations are attached only when analyzing.
        /// </summary>
        private ICallInfo getCallInfo(IInstance thisObj, ICodeArgumented call)
        {
            var args = getArgsInfo(call);
            CallEditations editations = null;
            if (analyze)
                editations = new CallEditations(call, _analyzing);
            return new CallInfo(args, editations, _execInfo.Context);
        }

        /// <summary>
        /// Arguments are evaluated left to right, each paired with its source node.
        /// </summary>
        private IArgumentInfo[] getArgsInfo(ICodeArgumented call)
        {
            var args = new List<IArgumentInfo>();

            for (var i = 0; i < call.Arguments.Length; i++)
            {
                var arg = call.Arguments[i];
                var info = new ArgumentInfo(getInstance(arg), arg);
                args.Add(info);
            }

            return args.ToArray();
        }

        /// <summary>
        /// Evaluates a value provider by kind. An argument node reads the instance the caller
        /// passed at that position. A conversion evaluates its source and, if a conversion method
        /// is given, calls it on that instance with the same instance as its only argument. Kinds
        /// not listed fall back to the type's shared instance when the provider is static and throw
        /// otherwise; each non-null result is reported to the analyzer with the provider's remove
        /// editation.
        /// </summary>
        private IInstance getInstance(ICodeValueProvider valueProvider)
        { // valueProvider != null
            IInstance instance;

            switch (valueProvider.Kind)
            {
                case NodeKind.value:
                    {
                        instance = (valueProvider as ICodeValue).Instance;
                        break;
                    }
                case NodeKind.variable:
                    {
                        var variable = valueProvider as ICodeVariable;
                        instance = _blocks.Get(variable);
                        break;
                    }
                case NodeKind.cCall:
                    instance = constructInstance(valueProvider as ICodeConstructorCall);
                    break;
                case NodeKind.fCall:
                    instance = execCall(valueProvider as ICodeCall);
                    break;
                case NodeKind.thisObj:
                    instance = _execInfo.This;
                    break;
                case NodeKind.argument:
                    {
                        var argValue = valueProvider as ICodeArgument;
                        instance = _execInfo.CallInfo.Arguments[argValue.ArgPos].Instance;
                        break;
                    }
                case NodeKind.conversion:
                    {
                        var conversion = (valueProvider as ICodeConversion);
                        instance = getInstance(conversion.ToConvert);
                        if (conversion.ConversionMethod != null)
                        {
                            var convertArgs = new IArgumentInfo[]{ new ArgumentInfo(instance, conversion.ToConvert) };
                            var callInfo = new CallInfo(convertArgs, null, _execInfo.Context);
                            instance = instance.CallMethod(conversion.ConversionMethod, callInfo);
                        }
                        break;
                    }
                case NodeKind.assign:
                    instance = execAssign((ICodeAssign)valueProvider);
                    break;
                default:
                    if (valueProvider.IsStatic)
                        instance = _execInfo.InstanceCreator.GetSharedInstance(valueProvider.ReturnedType);
                    else
                        throw new InterpretingException("Unexpected value provider kind: " + valueProvider.Kind, valueProvider.Start);
                    break;
            }
            if (analyze && instance != null)
                _analyzing.AffectedInstance(instance, valueProvider.Remove);

            return instance;
        }

        /// <summary>
        /// The new instance gets its creation position and is reported to the analyzer before its
        /// constructor runs; the constructor's own return value is dropped and the created instance
        /// is returned.
        /// </summary>
        private IInstance constructInstance(ICodeConstructorCall constructorCall)
        {
            var instance = _creator.CreateInstance(constructorCall.ConstructedType);
            instance.Editations.SetCreationPosition(constructorCall.Start);
            if (analyze)
            {
                _analyzing.AffectedInstance(instance, constructorCall.Remove);
            }

            var info = getCallInfo(instance, constructorCall);
            instance.CallMethod(constructorCall.MethodInfo, info);

            return instance;
        }
    }
}
