using System;
using System.Collections.Generic;
using System.Linq;
using Extensions.Globals.Primitives;
using MEFEditor.ExtensionPoints;
using Extensions.Globals.Interfaces;
using Extensions.Globals.CodeInstructions;
using Extensions.Interpreting.Editations;
using Extensions.Globals;

namespace Extensions.Interpreting
{
    /// <summary>
    /// Executes one method body as a flat instruction stream, using a block stack to resolve loops,
    /// switches, break and continue.
    /// </summary>
    internal class InterpretingWorker
    {
        private BlocksManager _blocks;
        private IExecInfo _execInfo;
        private IInstanceCreator _creator;
        private IAnalyzing _analyzing;
        private readonly bool analyze;
        /// <summary>
        /// Counts "nop" keywords across the whole run, so an empty loop that spins more than 500
        /// times raises an error instead of hanging.
        /// </summary>
        private const int NoOperationCountLimit = 500;

        public InterpretingWorker(IExecInfo execInfo)
        {
            _execInfo = execInfo;
            _creator = execInfo.InstanceCreator;
            _analyzing = execInfo.Analyzing;
            _blocks = new BlocksManager(_execInfo);
            if (_analyzing != null)
                analyze = true;
        }

        /// <summary>
        /// Constructors return This and void methods return the Void instance unless a return
        /// statement overrides _returnValue first.
        /// </summary>
        public IInstance InterpretMethod(ICodeMethod method)
        {
            foreach (IVariableInfo local in method.Locals)
                _execInfo.AddDeclaredVariable(local.Name);
            if (_execInfo.Analyzing != null)
            {
                IMethodInfo info = _execInfo.Analyzing.ExecutedMethod.MethodInfo;
                if (info.IsConstructor)
                    _returnValue = _execInfo.This;
                else if (info.ReturnType == "System.Void")
                    _returnValue = _execInfo.InstanceCreator.Void;
            }
            // The outermost block has no instruction to resume after it, so once its instructions
            // run out it is popped and execution ends.
            pushBlock(null,method.FirstInstruction);

            BlockContext b = _blocks.CurrentContext;
            b.AfterBlockInstruction = null;

            execInstructions();

            if (analyze && _returnValue != null)
                _analyzing.AffectedInstance(_returnValue, null);

            return _returnValue;
        }

        public IInstance InterpretInline(ICodeValueProvider provider)
        {
            return getInstance(provider);
        }

        /// <summary>
        /// Only one loop may run at a time, because _currInstr, the jump state and the stop flag
        /// are shared fields of this worker.
        /// </summary>
        private void execInstructions()
        {
            if (_isExecuting)
                throw new NotSupportedException("Cannot execInstructions() more times at once");
            _isExecuting = true;
            ICodeInstruction instr = null;
            while ((instr = nextInstruction(instr)) != null)
            {
                ICodeStatement statement = instr.Statement;
                // Block statements are not reported as lines, which keeps the highlight on the
                // statements inside them.
                if (analyze && !isBlock(statement))
                    _analyzing.SetLine(statement.Start, statement.End);
                execStatement(statement);
                // A return stops the loop immediately, even when blocks are still on the stack.
                if (_stopExecuting)
                    break;
            }
            _isExecuting = false;
        }

        private bool isBlock(ICodeStatement statement)
        {
            switch (statement.Kind)
            {
                case NodeKind.condBlock:
                    return true;
                case NodeKind.forBlock:
                    return true;
                case NodeKind.switchBlock:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The resume point is the instruction after the one being executed, so when the block
        /// finishes, execution continues past the block statement.
        /// </summary>
        private void pushBlock(BlockInfo blockInfo, ICodeInstruction jmpInstr, ConditionalInstruction loopInstr = null)
        {
            ICodeInstruction currEx = _currInstr;
            if (currEx != null)
                currEx = currEx.Next;
            BlockContext context = new BlockContext(_execInfo,currEx,loopInstr);
            _blocks.Push(blockInfo,context);
            jump(jmpInstr);
        }

        /// <summary>
        /// A jump is only recorded here and is taken by the next nextInstruction call; a second
        /// jump before that would overwrite the first, so it throws.
        /// </summary>
        private void jump(ICodeInstruction jmpInstr)
        {
            if(_isJump)
                throw new NotSupportedException("Cannot jump inside another jump");
            _jumpInstr = jmpInstr;
            _isJump = true;
        }

        private int _noOperationCount;
        private bool _isExecuting, _stopExecuting;
        private IInstance _returnValue;
        private ICodeInstruction _jumpInstr;
        private bool _isJump = false;
        private ICodeInstruction _currInstr;
        /// <summary>
        /// A pending jump replaces normal sequencing. A null jump target makes the loop ask the
        /// block stack instead, which is how break and continue work.
        /// </summary>
        private ICodeInstruction nextInstruction(ICodeInstruction lastExInstr)
        {
            ICodeInstruction next = null;
            if (_isJump)
            {
                next = _jumpInstr;
                _isJump = false;
                lastExInstr = null;
            }
            if (lastExInstr != null)
                next = lastExInstr.Next;
            // At the end of a block, a plain block resumes at its saved instruction, while a loop
            // asks its condition for the next pass; a null result pops the block and tries the
            // next outer one.
            while (next == null && _blocks.CanPop) 
            {
                BlockContext context = _blocks.CurrentContext;
                ConditionalInstruction loopInstr = context.LoopInstruction;
                if (loopInstr == null)
                {
                    next = context.AfterBlockInstruction;
                    if (next != null)
                        _blocks.Pop();
                }
                else
                    next = loopInstr.Invoke();
                if (next == null)
                    _blocks.Pop();
            }
            return _currInstr = next;
        }

        private static ConditionalInstruction bc;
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
                    ICodeReturn node = statement as ICodeReturn;
                    _returnValue = getInstance(node.ReturnValue);
                    _stopExecuting = true;
                    break;
                default:
                    ICodeValueProvider valueProvider = statement as ICodeValueProvider;
                    if (valueProvider != null)
                        getInstance(valueProvider);
                    else
                        throw new NotImplementedException();
                    break;
            }
        }

        /// <summary>
        /// Only the first matching case runs. Default runs only if no case matches.
        /// </summary>
        private void execSwitchBlock(ISwitchBlock switchBlock)
        {
            IInstance swValue = getInstance(switchBlock.SwitchedValue);
            BlockInfo info = switchBlock.BlockInfo;
            foreach (CaseBlock block in switchBlock.CaseBlocks)
            {
                if (resolveSwitchMatch(swValue,block.Value,switchBlock.SwitchPredicate))
                {
                    execSwitchCase(info,block);
                    return;
                }
            }
            if (switchBlock.DefaultBlock != null)
                execSwitchCase(info,switchBlock.DefaultBlock);
        }

        /// <summary>
        /// The case is pushed with a condition that always returns null, so it is treated as a loop
        /// and break leaves the case.
        /// </summary>
        private void execSwitchCase(BlockInfo info, CaseBlock caseBl)
        {
            pushBlock(info, caseBl.FirstInstruction, 
                new ConditionalInstruction(()=>null));
        }

        /// <summary>
        /// The switch predicate is called on the switched value with the case value as its one
        /// argument, and it must produce a bool.
        /// </summary>
        private bool resolveSwitchMatch(IInstance switchedValue, ICodeValueProvider caseValue, IMethodInfo comparer)
        {
            IInstance caseInstance = getInstance(caseValue);
            IArgumentInfo[] args = { new ArgumentInfo(caseInstance, null) };
            CallInfo info = new CallInfo(args, null, _execInfo.Context);
            return resolveBool(switchedValue.CallMethod(comparer, info), null);
        }

        private void execKeyword(ICodeKeyword node)
        {
            string keyword = node.Keyword;
            switch (keyword)
            {
                case "nop":
                    _noOperationCount++;
                    if (_noOperationCount > NoOperationCountLimit)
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
        /// Pops blocks until the nearest loop context, which stays on the stack; if no loop is
        /// found, the stack is popped as far as CanPop allows.
        /// </summary>
        private void popUntilLoop()
        {
            while (_blocks.CanPop && !_blocks.CurrentContext.IsLoop)
                _blocks.Pop();
        }

        private void blockContinue()
        {
            popUntilLoop();
            // A null jump makes nextInstruction call the loop condition again, just as when the
            // body ends normally.
            jump(null);
        }

        /// <summary>
        /// Clearing LoopInstruction turns the loop into a plain block, so it resumes at its saved
        /// instruction instead of testing the condition.
        /// </summary>
        private void blockBreak()
        {
            popUntilLoop();
            BlockContext block = _blocks.CurrentContext;
            if(block != null)
                _blocks.CurrentContext.LoopInstruction = null;
            jump(null);
        }
        
        /// <summary>
        /// Init runs once, and the body is pushed only if the first condition check is true. Later
        /// passes run Increment before each check.
        /// </summary>
        private void execForBlock(IForBlock block)
        {
            execStatement(block.Init);
            if (resolveCondition(block.Condition))
            {
                pushBlock(block.BlockInfo,block.FirstInstruction,
                    new ConditionalInstruction(()=>forCondition(block)));
            }
        }

        private ICodeInstruction forCondition(IForBlock block)
        {
            execStatement(block.Increment);
            if(!resolveCondition(block.Condition))
                return null;
            return block.FirstInstruction;
        }
        
        private void execCondBlock(ICodeConditionBlock block)
        {
            // A block without a main branch is skipped entirely, and its condition is never
            // evaluated.
            if (block.MainBranch == null)
                return;
            BlockInfo info = block.BlockInfo;
            ConditionalInstruction cycleH = null;
            ConditionalInstruction cycleF = null;
            switch (block.Command)
            {
                case "while":
                    if (resolveCondition(block.Condition))
                        pushBlock(info, block.MainBranch, cycleH ?? (cycleH = new ConditionalInstruction(
                            () => resolveCondition(block.Condition) ? block.MainBranch : null)));
                    break;
                case "if":
                    if (resolveCondition(block.Condition))
                        pushBlock(info, block.MainBranch);
                    else if (block.ElseBranch != null)
                        pushBlock(info, block.ElseBranch);
                    break;
                // A do-loop pushes its body without testing first, so the body always runs at
                // least once.
                case "do":
                    pushBlock(info, block.MainBranch, cycleF ?? (cycleF = new ConditionalInstruction(
                        () => resolveCondition(block.Condition) ? block.MainBranch : null)));
                    break;
                default:
                    throw new InterpretingException("Block '" + block.Command + "' is not implemented in SemanticInterpreter", block.Start);
            }
        }

        private bool resolveCondition(ICodeValueProvider condition)
        {
            IInstance boolInst = getInstance(condition);
            return resolveBool(boolInst, condition.Start);
        }

        /// <summary>
        /// Throws when Value is null, because a condition cannot be decided without a concrete
        /// bool.
        /// </summary>
        private bool resolveBool(IInstance boolInst, IPosition errorPos)
        {
            object boolVal = boolInst.Value;
            if (boolVal == null)
                throw new InterpretingException("Null in IInstance.Value for System.Boolean cause that SemanticInterpreter cannot resolve condition with current System.Bool type definition", errorPos);
            return (bool)boolVal;
        }

        private ICodeVariable execDeclaration(ICodeDeclaration declaration)
        {
            return _blocks.Declare(declaration);
        }

        //as code because if variable is implicit and values's ReturnedType is null, then cannot create variable
        private IInstance execAssign(ICodeAssign assign)
        {
            IInstance value = getInstance(assign.ValueProvider);
            ICodeLValue lvalue = assign.LValue;
            switch (lvalue.Kind)
            {
                case NodeKind.declaration:
                    ICodeVariable variable = execDeclaration(lvalue as ICodeDeclaration);
                    return _blocks.Assign(variable, value);
                case NodeKind.variable:
                    return _blocks.Assign(lvalue as ICodeVariable, value);
                // Left-hand sides other than declarations and variables are not assigned, and the
                // assignment yields null.
                default:
                    return null;
            }
        }

        private IInstance execCall(ICodeCall call)
        {
            IInstance thisObj = getInstance(call.CalledObject);
            ICallInfo cInfo = getCallInfo(thisObj, call);
            // A null target object makes the call evaluate to null instead of throwing; the
            // arguments have already been evaluated by then.
            return thisObj == null || cInfo == null ? null : thisObj.CallMethod(call.MethodInfo, cInfo);
        }

        private ICallInfo getCallInfo(IInstance thisObj, ICodeArgumented call)
        {
            IArgumentInfo[] args = getArgsInfo(call);
            CallEditations cEdits = null;
            if (analyze)
                cEdits = new CallEditations(call, _analyzing);
            CallInfo info = new CallInfo(args, cEdits, _execInfo.Context);
            return info;
        }

        private IArgumentInfo[] getArgsInfo(ICodeArgumented call)
        {
            List<IArgumentInfo> arguments = new List<IArgumentInfo>();
            for(int i = 0; i < call.Arguments.Length; i++)
            {
                ICodeValueProvider valProv = call.Arguments[i];
                ArgumentInfo ainfo = new ArgumentInfo(getInstance(valProv), valProv);
                arguments.Add(ainfo);
            }
            return arguments.ToArray();
        }

        private IInstance getInstance(ICodeValueProvider valueProvider)
        {
            IInstance instance;
            switch (valueProvider.Kind)
            {
                case NodeKind.value:
                    ICodeValue val = valueProvider as ICodeValue;
                    instance = val.Instance;
                    break;
                case NodeKind.variable:
                    ICodeVariable variable = valueProvider as ICodeVariable;
                    instance = _blocks.Get(variable);
                    break;
                case NodeKind.cCall:
                    ICodeConstructorCall cc = valueProvider as ICodeConstructorCall;
                    instance = constructInstance(cc);
                    break;
                case NodeKind.fCall:
                    ICodeCall call = valueProvider as ICodeCall;
                    instance = execCall(call);
                    break;
                case NodeKind.thisObj:
                    instance = _execInfo.This;
                    break;
                case NodeKind.argument:
                    ICodeArgument arg = valueProvider as ICodeArgument;
                    // ArgPos indexes straight into the current call's arguments, so it must be
                    // within their range.
                    instance = _execInfo.CallInfo.Arguments[arg.ArgPos].Instance;
                    break;
                case NodeKind.conversion:
                    ICodeConversion conv = valueProvider as ICodeConversion;
                    instance = getInstance(conv.ToConvert);
                    if (conv.ConversionMethod != null)
                    {
                        ArgumentInfo ainfo = new ArgumentInfo(instance, conv.ToConvert);
                        CallInfo info = new CallInfo(new IArgumentInfo[]{ainfo}, null, _execInfo.Context);
                        // The converted instance is passed both as the receiver and as the single
                        // argument of the conversion method.
                        instance = instance.CallMethod(conv.ConversionMethod, info);
                    }
                    break;
                case NodeKind.assign:
                    instance = execAssign(valueProvider as ICodeAssign);
                    break;
                default:
                    // Static member accesses resolve to the one shared instance of their returned
                    // type.
                    if (valueProvider.IsStatic)
                        instance = _execInfo.InstanceCreator.GetSharedInstance(valueProvider.ReturnedType);
                    else
                        throw new NotImplementedException();
                    break;
            }
            if (analyze && instance != null)
                _analyzing.AffectedInstance(instance, valueProvider.Remove);
            return instance;
        }

        private IInstance constructInstance(ICodeConstructorCall constructorCall)
        {
            IInstance onConstruct = _creator.CreateInstance(constructorCall.ConstructedType);
            // The creation position and the affected-instance report are set before the
            // constructor runs, so calls made by the constructor already see the new instance.
            onConstruct.Editations.SetCreationPosition(constructorCall.Start);
            if (analyze)
                _analyzing.AffectedInstance(onConstruct, constructorCall.Remove);
            ICallInfo cInfo = getCallInfo(onConstruct, constructorCall);
            onConstruct.CallMethod(constructorCall.MethodInfo, cInfo);
            return onConstruct;
        }
    }
}
