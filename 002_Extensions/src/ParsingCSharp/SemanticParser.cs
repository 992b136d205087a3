/*
 * Turns a syntax tree of C# method bodies or inline expressions into a graph of code instructions
 * and value providers. ParseMethod and ParseInline reset the shared parsing state, and ParseMethod
 * also registers the method's arguments before the body is walked. Statements are linked into
 * chains of CodeInstruction. Expressions are built recursively: getValueProvider takes the first
 * provider of a node chain and extends it through each child node. The _blocks list works as a
 * stack of scopes, so variable lookup and declaration depend on push and pop calls being balanced.
 * Each visited node also receives a RemoveProvider derived from its parent's.
 */
using System.Collections.Generic;
using System.Text;
using MEFEditor.ExtensionPoints;
using Extensions.Globals.Interfaces;
using Extensions.Globals.Primitives;
using Extensions.Globals.CodeInstructions;
using System.Linq;
using System.Collections;
using EnvDTE;
using EnvDTE80;
using CodeVariable = Extensions.Globals.CodeInstructions.CodeVariable;

namespace Extensions.ParsingCSharp
{
    /// <summary>
    /// Exported through MEF as an IParser. Instances keep parsing state in fields between calls, so
    /// one instance parses one tree at a time.
    /// </summary>
    [System.ComponentModel.Composition.Export(typeof(IParser))]
    public class SemanticParser : IParser
    {
        /// <summary>
        /// Parses the inline invokeInfo.
        /// </summary>
        /// <param name="services">The services.</param>
        /// <param name="invokeInfo">The invoke info.</param>
        /// <returns></returns>
        public IInvokeInfo ParseInline(IParsingServices services, IInvokeInfo invokeInfo)
        {
            // A tree that is not an ISynaxTree, or that has no root node, gives null here, while
            // ParseMethod throws for the same input.
            ISynaxTree tree = invokeInfo.Instructions as ISynaxTree;
            if (tree == null || tree.Node == null)
                return null;

            // The services, context and argument table are reset before each parse. ParseInline
            // leaves _arguments empty, so inline code resolves names only through literals,
            // locals, getters and types.
            _services = services;
            _context = services.Context;
            _arguments.Clear();

            // A block root is parsed as a statement list wrapped in a CodeMethod. Any other root
            // is treated as a single expression.
            if (tree.Node.NodeType == NodeTypes.block)
            {
                return parseInstructions(tree);
            }
            else
            {
                // The root expression gets a top-level RemoveProvider with no parent. Child nodes
                // later derive their providers from it through setRemove.
                tree.Node.Remove = RemoveProvider.GetRemove(null, tree.Node, true);
                ICodeValueProvider provider = getValueProvider(tree.Node);
                // A null provider is passed on as a null result rather than raised as an error.
                if (provider == null)
                    return null;
                else
                   return new SemanticInvokeInfo(provider);
            }

        }

        /// <summary>
        /// Parses the method invokeInfo.
        /// </summary>
        /// <param name="services">The services.</param>
        /// <param name="invokeInfo">The invoke info.</param>
        /// <returns></returns>
        /// <exception cref="MEFEditor.ExtensionPoints.ParsingException">Invalid instructions given to SemanticParser</exception>
        /// <exception cref="MEFEditor.ExtensionPoints.ParsingException"></exception>
        /// <exception cref="MEFEditor.ExtensionPoints.ParsingException"></exception>
        public IInvokeInfo ParseMethod(IParsingServices services, IInvokeInfo invokeInfo)
        {
            // Unlike ParseInline, a missing tree is an error here, because a method body is always
            // expected.
            ISynaxTree tree = invokeInfo.Instructions as ISynaxTree;
            if(tree == null || tree.Node == null)
                throw new ParsingException("Invalid instructions given to SemanticParser", null);
            
            _services = services;
            _context = services.Context;
            _arguments.Clear();

            // setMethod must run before the body is parsed, so that names in the body can resolve
            // to method arguments and so that _isStaticMethod is set for CodeThis.
            this.setMethod(tree); 

            return parseInstructions(tree);
        }

        /// <summary>
        /// A block is pushed around the whole body so that top-level declarations are gathered into
        /// the CodeMethod's variable list. A parse that fails leaves none of its blocks behind.
        /// </summary>
        private IInvokeInfo parseInstructions(ISynaxTree tree)
        {
            // The stack depth recorded here is restored in the finally block. An exception thrown
            // in a nested getXxxBlock call therefore cannot leave pushed blocks behind for the
            // next parse.
            int depth = _blocks.Count;
            pushBlock(tree.Node);
            try
            {
                CodeInstruction instruction = getFirstInstruction(tree.Node);
                // On success this pop removes the block pushed above, so the finally block has
                // nothing left to remove.
                BlockInfo block = popBlock();
                return new SemanticInvokeInfo(new CodeMethod(block.DeclaredVariables, instruction));
            }
            finally
            {
                _blocks.RemoveRange(depth, _blocks.Count - depth);
            }
        }


        /// <summary>
        /// Builds a singly linked chain of instructions and returns its head, or null when every
        /// statement is an empty ";". A node that is not a block is treated as a one-statement
        /// list.
        /// </summary>
        private CodeInstruction getFirstInstruction(INodeAST blockNode)
        {
            List<CodeInstruction> instructions = new List<CodeInstruction>();
            INodeAST[] statementNodes = (blockNode.NodeType != NodeTypes.block) ?  new INodeAST[] { blockNode } : blockNode.Subsequence.Lines;

            foreach (INodeAST node in statementNodes)
            {
                // Each top-level statement gets its own root RemoveProvider with no parent
                // provider.
                node.Remove = RemoveProvider.GetRemove(null, node, true);
                // ";" means specifically: no operation
                if (node.NodeType == NodeTypes.empty)
                    continue;

                // nodes can have structure of node-block.Subsequence.Lines (block containing statements)
                // or node-block-node. So following nodes parsing as blocks and other as statements.
                ICodeStatement statement = (node.NodeType == NodeTypes.block) ? getBlock(node) : getStatement(node);

                // addInstruction links the previous instruction's Next to this one. For statements
                // s1; s2; s3 the result is s1 -> s2 -> s3, and only s1 is returned.
                addInstruction(instructions, new CodeInstruction(statement));
            }

            if (instructions.Count == 0)
                return null;
            else
                return instructions[0];
        }

        /// <summary>
        /// Adds the instruction.
        /// </summary>
        /// <param name="instructions">The instructions.</param>
        /// <param name="nInstruction">The n instruction.</param>
        private void addInstruction(List<CodeInstruction> instructions, CodeInstruction nInstruction)
        {
            // Only the list's last element is changed, so the chain order follows the source order
            // of the statements.
            if (instructions.Count != 0)
                instructions[instructions.Count - 1].Next = nInstruction;

            instructions.Add(nInstruction);
        }



        /// <summary>
        /// Gets the semantic state of the node
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private ICodeStatement getStatement(INodeAST node)
        {
            // Empty and keyword nodes both become CodeKeyword. Any other node must yield a
            // provider that also implements ICodeStatement, otherwise the statement is rejected
            // below.
            ICodeStatement statement = null;
            switch (node.NodeType)
            {
                case NodeTypes.empty:
                    statement = getKeyword(node);
                    break;

                case NodeTypes.keyword:
                    statement = getKeyword(node);
                    break;

                default:
                    // The "as" cast gives null for providers that are not statements. That null
                    // then leads to the exception below.
                    statement = getValueProvider(node) as ICodeStatement;
                    break;
            }

            if (statement != null)
                return statement;

            throw new NodeException("unrecognized statement", node);
        }

        /// <summary>
        /// Gets the keyword.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns></returns>
        private ICodeStatement getKeyword(INodeAST node)
        {
            return new CodeKeyword(node);
        }

        /// <summary>
        /// Gets the block.
        /// </summary>
        /// <param name="blockNode">The block node.</param>
        /// <returns></returns>
        /// <exception cref="NodeException"></exception>
        private ICodeStatement getBlock(INodeAST blockNode)
        {
            // The block node's Value holds its keyword. Only the four families listed below are
            // supported, and any other keyword throws.
            string blockCommand = blockNode.Value;

            switch (blockCommand)
            {
                case "while":
                // "do" and "while" share one builder, so both produce the same CodeConditionBlock
                // shape with a condition and a body.
                case "do":
                    return getWhileBlock(blockNode);

                case "if":
                    return getIfBlock(blockNode);

                case "for":
                    return getForBlock(blockNode);

                case "switch":
                    return getSwitchBlock(blockNode);
            }
            throw new NodeException("Block command: '" + blockCommand + "' is not implemented in SemanticParser", blockNode);
        }

        /// <summary>
        /// Gets the while block.
        /// </summary>
        /// <param name="blockNode">The block node.</param>
        /// <returns></returns>
        private ICodeStatement getWhileBlock(INodeAST blockNode)
        {
            // The loop's own scope is pushed before the condition is parsed, so declarations in
            // the condition and in the body land in this block's BlockInfo.
            pushBlock(blockNode);
            ICodeStatement block;
            // Arguments[0] is read as the condition and Arguments[1] as the body. Unlike getArg,
            // direct indexing neither checks the count nor assigns RemoveProviders.
            ICodeValueProvider predicate = getCondition(blockNode.Arguments[0]);
            CodeInstruction instructions = getFirstInstruction(blockNode.Arguments[1]);
            BlockInfo obtainedInfo = popBlock();

            // A null false branch marks this condition block as a loop body with no alternative.
            block = new CodeConditionBlock(obtainedInfo, predicate, instructions, null);
            return block;
        }

        /// <summary>
        /// Gets the if block.
        /// </summary>
        /// <param name="blockNode">The block node.</param>
        /// <returns></returns>
        private ICodeStatement getIfBlock(INodeAST blockNode)
        {
            ICodeStatement ret;

            // The predicate and true branch are required, and getArg throws when either is
            // missing. The else branch is optional, and testArg returns null when it is absent.
            INodeAST predicateNode = getArg(blockNode, 0);
            INodeAST trueNode = getArg(blockNode, 1);
            INodeAST falseNode = testArg(blockNode, 2);

            // The outer if scope holds the predicate's declarations. Each branch then gets its own
            // nested scope whose BlockInfo is popped and discarded.
            pushBlock(blockNode);

            ICodeValueProvider predicate = getCondition(predicateNode);

            pushBlock(trueNode);
            CodeInstruction trueInstr = getFirstInstruction(trueNode);
            popBlock();

            ICodeInstruction falseInstr = null;
            if (falseNode != null)
            {
                pushBlock(falseNode);
                // Arguments[2] is the same node as falseNode, which testArg returned above.
                falseInstr = getFirstInstruction(blockNode.Arguments[2]);
                popBlock();
            }

            // This pop matches the outer push above. The inner pushes for the true and false
            // branches were already popped, so the stack is back at its level from before the if.
            BlockInfo obtainedInfo = popBlock();

            ret = new CodeConditionBlock(obtainedInfo, predicate, trueInstr, falseInstr);

            return ret;
        }

        /// <summary>
        /// Gets the for block.
        /// </summary>
        /// <param name="blockNode">The block node.</param>
        /// <returns></returns>
        private ICodeStatement getForBlock(INodeAST blockNode)
        {
            ICodeStatement ret;

            // A for loop needs exactly these three header parts, even when a part is empty. An
            // empty condition still becomes a constant true in getCondition.
            INodeAST declarationNode = getArg(blockNode, 0);
            INodeAST predicateNode = getArg(blockNode, 1);
            INodeAST inductionNode = getArg(blockNode, 2);

            // The for scope is pushed before the declaration is parsed, so the loop variable
            // belongs to this block and is visible to the condition, the induction and the body.
            pushBlock(blockNode);

            ICodeStatement declaration = getStatement(declarationNode);
            ICodeValueProvider condition = getCondition(predicateNode);
            ICodeStatement induction = getStatement(inductionNode);
            // The body is taken from Child, not from an argument, unlike the while and if
            // builders.
            CodeInstruction body = getFirstInstruction(blockNode.Child);

            BlockInfo obtainedInfo = popBlock();
            ret = new ForBlock(obtainedInfo, declaration, condition, induction, body);

            return ret;
        }

        /// <summary>
        /// Gets the switch block.
        /// </summary>
        /// <param name="blockNode">The block node.</param>
        /// <remarks>
        /// If it is not determined in any case, default case is added as arg() as last item
        /// </remarks>
        /// <returns></returns>
        private ICodeStatement getSwitchBlock(INodeAST blockNode)
        {
            pushBlock(blockNode);
            ICodeStatement switchBlock;

            // The switch value is parsed inside the switch scope. Its type decides which Equals
            // method compares it with each case value.
            ICodeValueProvider predicate = getValueProvider(getArg(blockNode, 0));

            // The search asks for an Equals method on the predicate's type that takes that same
            // type and returns System.Boolean. SwitchBlock receives the result and uses it for the
            // case tests.
            MethodSearchingPattern equalsPattern = new MethodSearchingPattern("Equals");
            equalsPattern.AddArgument(predicate.ReturnedType);
            equalsPattern.ReturnType = "System.Boolean";
            IMethodInfo equalsMethod = _context.GetMethod(predicate.ReturnedType, equalsPattern);

            if (equalsMethod == null)
                throw new NodeException("Cannot get Equals method for switch predicate", blockNode);

            // Argument 0 is the predicate, so at most Length - 1 case nodes follow. The default
            // case is counted in the capacity but stored separately.
            List<CaseBlock> cases = new List<CaseBlock>(blockNode.Arguments.Length - 1);
            CaseBlock defaultCase = null;
            CaseBlock currentCase = null;
            // The cases are walked from last to first, so that an empty case can reuse the
            // instructions of the case that follows it in the source. For "case 1: case 2: x();"
            // the case 2 block is built first, then case 1 takes case 2's FirstInstruction.
            for (int i = blockNode.Arguments.Length - 1; i > 0; i--)
            {
                INodeAST caseNode = blockNode.Arguments[i];

                ICodeValueProvider caseValue = null;
                // Every case other than default must have a constant or local value. A "default"
                // node keeps caseValue null, and that null marks it as the default case further
                // down.
                if (caseNode.Value != "default")
                {
                    caseValue = testLocalValue(getArg(caseNode, 0));
                    if (caseValue == null)
                        throw new NodeException("Unresolved switch block", caseNode);
                }

                ICodeInstruction caseInstructions = null;
                // An empty case with no later case to fall through to ends up with null
                // instructions.
                if (caseNode.Subsequence.Lines.Length == 0)
                {
                    if (currentCase != null)
                    {
                        caseInstructions = currentCase.FirstInstruction;
                    }
                }
                else
                    caseInstructions = getFirstInstruction(caseNode);

                currentCase = new CaseBlock(caseValue, caseInstructions);
                // A null Value is the default case. If more than one default node were present,
                // the last one processed, which is the first in source order, would be kept.
                if (currentCase.Value == null)
                    defaultCase = currentCase;
                else
                    cases.Add(currentCase);
            }

            BlockInfo obtainedInfo = popBlock();

            // The cases were collected in reverse, and this call restores source order.
            cases.Reverse();
            switchBlock = new SwitchBlock(obtainedInfo, predicate, cases,  defaultCase, equalsMethod, blockNode);

            return switchBlock;
        }

        /// <summary>
        /// Pops the block.
        /// </summary>
        /// <returns></returns>
        private BlockInfo popBlock()
        {
            // Assumes the stack is not empty. Pops must pair with pushBlock, and
            // parseInstructions' finally block truncates after an exception.
            int lastIndex = _blocks.Count - 1;
            BlockInfo ret = _blocks[lastIndex];
            _blocks.RemoveAt(lastIndex);
            return ret;
        }

        /// <summary>
        /// Pushes the block.
        /// </summary>
        /// <param name="blockNode">The block node.</param>
        private void pushBlock(INodeAST blockNode)
        {
            // Each scope records the node that opened it. Declarations made while it is on top are
            // collected into its BlockInfo.
            BlockInfo obtainedInfo = new BlockInfo(blockNode);
            _blocks.Add(obtainedInfo);
        }

        /// <summary>
        /// Gets the curr block.
        /// </summary>
        /// <value>The curr block.</value>
        private BlockInfo currBlock
        {
            // The innermost open scope. getDeclaration registers new variables here, so at least
            // one block must be pushed before declarations are parsed.
            get { return _blocks[_blocks.Count - 1]; }
        }

        /// <summary>
        /// Gets the condition.
        /// </summary>
        /// <param name="condNode">The cond node.</param>
        /// <returns></returns>
        private ICodeValueProvider getCondition(INodeAST condNode)
        {
            ICodeValueProvider condition;
            // An empty condition, as in "for(;;)", becomes a constant bool true, so the loop
            // condition always holds.
            if (condNode.NodeType == NodeTypes.empty)
                condition = new CodeValue(_services.InstanceCreator.CreateInstance("bool", true), condNode);
            else
                condition = getValueProvider(condNode);

            // Any condition must return a bool type. This also rejects a switch-like integer used
            // as an if predicate.
            if(!condition.ReturnedType.Is("bool"))
                throw new NodeException("Condition has wrong return type", condNode);

            return condition;
        }

        /// <summary>
        /// Gets the value provider.
        /// </summary>
        /// <param name="baseNode">The base node.</param>
        /// <returns></returns>
        private ICodeValueProvider getValueProvider(INodeAST baseNode)
        {
            // Value parsing runs in two phases: getFirstValueProvider resolves the leading part of
            // a node chain, and the loop applies each remaining child node to the result. For
            // a.b.c() this gives local a, then the getter b on a, then the call c on that result.
            INodeAST nextNode;
            ICodeValueProvider predecessor = getFirstValueProvider(baseNode, out nextNode);

            while (nextNode != null)
            {
                // The next node's RemoveProvider is derived from the current one before it is
                // parsed. Its own child therefore inherits from it on the next round.
                setRemove(nextNode, nextNode.Child);

                predecessor = getExtended(predecessor, nextNode);
                nextNode = nextNode.Child;
            }
            return predecessor;
        }



        /// <summary>
        /// Gets the first value provider.
        /// </summary>
        /// <param name="baseNode">The base node.</param>
        /// <param name="nextNode">The next node.</param>
        /// <returns></returns>
        private ICodeValueProvider getFirstValueProvider(INodeAST baseNode, out INodeAST nextNode)
        {
            // Picks how to start a chain from the kind of its first node, and reports through
            // nextNode which node, if any, still has to be applied by getExtended. A null nextNode
            // means the whole chain was consumed here.
            ICodeValueProvider baseProvider;
            switch (baseNode.NodeType)
            {
                case NodeTypes.hierarchy:
                    // A bare name that matches a method on the context type is taken as a method
                    // group, and ends the chain.
                    baseProvider = testDelegate(_context.ContextType, baseNode);
                    if (baseProvider != null)
                    {
                        nextNode = null;
                    }
                    else
                    {
                        // Otherwise the name is resolved by getCallable as this, base, a local, a
                        // getter or a type. An indexer on the same node is then applied to that
                        // result.
                        baseProvider = getCallable(baseNode, out nextNode);
                        if (baseNode.Indexer != null)
                            baseProvider = getIndexer(baseProvider, baseNode);
                    }
                    break;

                case NodeTypes.call:
                    switch (baseNode.Value) // builtin calls
                    {
                        case "typeof":
                            baseProvider = getTypeOf(baseNode);
                            nextNode = baseNode.Child;
                            setRemove(baseNode, nextNode);
                            break;

                        case "base":
                            nextNode = null;
                            baseProvider = getBaseCall(baseNode);
                            break;

                        default:
                            // A plain call such as Foo(x) is given an implicit this. nextNode is
                            // the call node itself, so getValueProvider turns it into
                            // getCall(this, Foo).
                            baseProvider = new CodeThis(_context.ContextType, _isStaticMethod, baseNode);
                            nextNode = baseNode;
                            break;
                    }
                    break;

                // A postfix "++" or "--" changes its variable as the prefix one does, and gives
                // the value from before: the opposite operator (if the type has it) applied to the
                // changed value.
                case NodeTypes.postOperator:
                case NodeTypes.prefixOperator:
                    baseProvider = getPrefixOperator(baseNode);
                    // For postfix forms the opposite unary operator is looked up on the result
                    // type. With i equal to 5, i++ first assigns 6 through the prefix path, then
                    // applies the decrement operator, so the expression yields 5. Prefix forms
                    // skip the lookup.
                    IMethodInfo undo = baseNode.NodeType != NodeTypes.postOperator ? null : _context.GetMethod(baseProvider.ReturnedType,
                        new MethodSearchingPattern(OperatorTools.GetUnaryOperatorMethod(baseNode.Value == "++" ? "--" : "++")));
                    // If the type has no opposite operator, the postfix expression yields the
                    // changed value, just as the prefix form does.
                    if (undo != null)
                        baseProvider = CodeCall.GetCall(baseProvider, undo, _context, baseNode);
                    nextNode = baseNode.Child;
                    setRemove(baseNode, nextNode);
                    break;

                case NodeTypes.binaryOperator:
                    baseProvider = getBinaryOperator(baseNode);
                    nextNode = baseNode.Child;
                    setRemove(baseNode, nextNode);
                    break;

                case NodeTypes.conversion:
                    baseProvider = getConversion(baseNode, out nextNode);
                    break;

                case NodeTypes.bracket:
                    // Parentheses are transparent: the inner expression is parsed on its own, and
                    // any member access after the closing bracket continues from it.
                    baseProvider = getValueProvider(getArg(baseNode, 0));
                    nextNode = baseNode.Child;
                    setRemove(baseNode, nextNode);
                    break;

                case NodeTypes.declaration:
                    // A declaration without an assignment has no type hint, so "var" cannot be
                    // inferred and is looked up as a type name.
                    baseProvider = getDeclaration(null, baseNode);
                    nextNode = null;
                    break;

                default:
                    throw new NodeException("Unexpected node type", baseNode);

            } // end switch
            return baseProvider;
        }

        /// <summary>
        /// Gets the base call.
        /// </summary>
        /// <param name="baseNode">The base node.</param>
        /// <returns></returns>
        /// <exception cref="NodeException"></exception>
        private ICodeValueProvider getBaseCall(INodeAST baseNode)
        {
            // The arguments are parsed once, and the same pattern, flagged as a constructor
            // search, is tried against each base type in turn.
            ArgumentNodesContainer args = getCallArguments(baseNode);
            args.Pattern.IsConstructor = true;
            IMethodInfo baseCtor = null;
            // The callback skips the context type's own name and returns true as soon as a
            // matching constructor is found. baseCtor then holds the last type that was tried.
            _context.ContextType.ForEachBaseType(fullname =>
            {
                if (_context.ContextType.FullName == fullname)
                    return false;
                MEFEditor.ExtensionPoints.IType type = _context.FindType(fullname);
                baseCtor = _context.GetMethod(type, args.Pattern);
                return (baseCtor != null);
            });
            if (baseCtor == null)
                throw new NodeException("Cannot find base constructor", baseNode);
            // The base constructor is invoked on the current object, so it acts on this instance
            // rather than creating a new one.
            return CodeCall.GetCall(getThis(baseNode), baseCtor, _context, baseNode, args.Arguments);
        }

        /// <summary>
        /// Gets the conversion.
        /// </summary>
        /// <param name="baseNode">The base node.</param>
        /// <param name="nextNode">The next node.</param>
        /// <returns></returns>
        private ICodeConversion getConversion(INodeAST baseNode, out INodeAST nextNode)
        {
            // Argument 0 is the target type and argument 1 the converted value. Any member chain
            // after the value is handed back through nextNode.
            IType type = getType(getArg(baseNode, 0));
            ICodeValueProvider value = getFirstValueProvider(getArg(baseNode, 1), out nextNode);

            // The search looks for a static op_Explicit on the source type, taking the source type
            // and returning the target type. The result may be null and is passed to
            // CodeConversion as is.
            MethodSearchingPattern pattern = new MethodSearchingPattern("op_Explicit");
            pattern.IsStatic = true;
            pattern.AddArgument(value.ReturnedType);
            pattern.ReturnType = type.FullName;

            IMethodInfo conversionOperator = _context.GetMethod(value.ReturnedType, pattern);
            return new CodeConversion(type, value, conversionOperator, baseNode);
        }

        /// <summary>
        /// Sets the remove.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="child">The child.</param>
        private void setRemove(INodeAST parent, INodeAST child)
        {
            // A missing child ends the chain, so nothing needs a RemoveProvider.
            if (child == null)
                return;

            RemoveProvider pRemove = null;
            if (parent != null)
                pRemove = parent.Remove;

            // The child's provider is built with its parent's provider as the outer one, linking
            // removal scopes along member chains.
            child.Remove = RemoveProvider.GetRemove(parent.Remove, child, false);
        }

        /// <summary>
        /// Gets the extended.
        /// </summary>
        /// <param name="toExtend">The ex.</param>
        /// <param name="extension">The extension.</param>
        /// <returns></returns>
        private ICodeValueProvider getExtended(ICodeValueProvider toExtend, INodeAST extension)
        {
            if (extension == null)
                return toExtend;

            // Only call and member nodes can follow an existing value. Operators, brackets and
            // declarations in the middle of a chain are rejected.
            switch (extension.NodeType)
            {
                case NodeTypes.call:
                    return getCall(toExtend, extension);

                // it can also be a delegate to some method
                case NodeTypes.hierarchy:
                    // A member name that is the last node, with no indexer, and that names methods
                    // on the type is read as a method group. Otherwise it must be a property
                    // getter.
                    ICodeValueProvider test = testDelegate(toExtend.ReturnedType, extension);
                    if (test != null)
                        return test;

                    ICodeValueProvider getterCall = getGetterCall(toExtend, extension);
                    if (extension.Indexer != null)
                        getterCall = getIndexer(getterCall, extension);
                    return getterCall;

                default:
                    throw new NodeException("Cannot extend value provider", extension);
            }
        }

        private ICodeValue testDelegate(IType calledType, INodeAST node)
        {
            // Only a bare trailing name can be a method group. A following node or an indexer
            // means it is used as a value.
            if (node.Child != null || node.Indexer != null)
                return null;

            // Any overload with this name is enough, since no argument types are checked.
            IMethodInfo[] methods = calledType.GetOverloads(node.Value);
            if (methods == null || methods.Length == 0)
                return null;

            // The method group is represented by a System.Null instance marked dirty, not by a
            // delegate object.
            IInstance @null = _services.InstanceCreator.CreateInstance("System.Null");
            @null.SetDirty();
            return new CodeValue(@null, node);
        }

        /// <summary>
        /// Gets the prefix operator.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns></returns>
        /// <exception cref="NodeException">
        /// expected constructor after new
        /// or
        /// </exception>
        private ICodeValueProvider getPrefixOperator(INodeAST node)
        {
            string operation = node.Value;

            switch (operation)
            {
                // "new" must wrap exactly one constructor node. That node reuses the operator's
                // RemoveProvider, and the provider is flagged with a side effect, so a discarded
                // "new X()" still counts as having effects.
                case "new":
                    if(node.Arguments.Length != 1)
                          throw new NodeException("expected constructor after new", node);
                    INodeAST constructor = node.Arguments[0];
                    constructor.Remove = node.Remove;
                    constructor.Remove.HasSideEffect = true;
                    return getConstructorCall(constructor);
                    
                case "return":
                    // A bare "return" yields the Void instance as its value.
                    if(node.Arguments.Length == 0)
                        return new CodeReturn(new CodeValue(_services.InstanceCreator.Void, node), node);
                    INodeAST returned = getArg(node, 0);
                    setRemove(node, returned);
                    return new CodeReturn(getValueProvider(returned), node);
            }

            // The remaining prefix operators become an operator method call on their single
            // operand.
            ICodeCall call = getOperatorCall(node);

            // For "++" and "--" the operator's result is also written back into the operand, so
            // ++i becomes i = op(i).
            if (resultToVariable(node.Value))
            {
                ICodeLValue inputVariable = getInputVariable(call);
                return new CodeAssign(inputVariable, call, node);
            }
            else
                return call;
        }

        /// <summary>
        /// Checks if the value from operation method is saved in the first operand
        /// </summary>
        /// <param name="operation">The operation.</param>
        /// <returns></returns>
        private bool resultToVariable(string operation)
        {
            // Only the increment and decrement operators write back. Unary minus and logical not
            // just yield a value.
            return operation == "++" || operation == "--";
        }

        private ICodeLValue getInputVariable(ICodeCall call)
        {
            // Walks down the chain of calls through CalledObject until it reaches a value that is
            // not a call. For ++i that is the CodeVariable i, which must be assignable.
            ICodeCall crawler = call;
            ICodeLValue ret = null;
            while (crawler.CalledObject != null)
            {
                ICodeCall next = crawler.CalledObject as ICodeCall;
                if (next == null)
                {
                    ret = crawler.CalledObject as ICodeLValue;
                    break;
                }
                crawler = next;
            }

            // Getter results such as ++a.B end in a non-assignable value, so they are rejected
            // here.
            if(ret == null)
                throw new ParsingException("Increment/Decrement is implemented only on local variables", crawler.Start);

            return ret;
        }

        /// <summary>
        /// Gets the binary operator.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns></returns>
        private ICodeValueProvider getBinaryOperator(INodeAST node)
        {
            ICodeValueProvider call;
            switch (node.Value)
            {
                case "==":
                    // "==" is mapped to an Equals method on the left operand's type rather than to
                    // an operator method.
                    call = getEquals(node);
                    break;

                case "!=":
                    // "!=" is built as Equals followed by the type's unary negation method, so the
                    // Equals result type must provide op_UnaryNegation.
                    call = getEquals(node);
                    call = getComplement(call, node);
                    break;
                        
                default:
                    // Every binary operator other than "==", "!=", "<=" and ">=" that contains '='
                    // is an assignment, compound forms such as "+=" included.
                    if(node.Value.Contains('=') && node.Value != "<=" && node.Value != ">=") 
                        call = getAssign(node);
                    else
                        call = getOperatorCall(node);
                    break;
            }

            return call;
        }

        /// <summary>
        /// Gets the equal operator.
        /// </summary>
        /// <param name="equation">The equation node.</param>
        /// <returns></returns>
        /// <exception cref="NodeException">
        /// Syntax error in equation
        /// or
        /// Cannot find Equals method for '==' operator
        /// </exception>
        private ICodeValueProvider getEquals(INodeAST equation)
        {
            // Equality needs exactly two operands. Each gets a RemoveProvider derived from the
            // equation's provider.
            if(equation.Arguments.Length != 2)
                 throw new NodeException("Syntax error in equation", equation);

            INodeAST firstArg = equation.Arguments[0];
            setRemove(equation, firstArg);

            INodeAST secondArg = equation.Arguments[1];
            setRemove(equation, secondArg);

            ICodeValueProvider first = getValueProvider(firstArg);
            ICodeValueProvider second = getValueProvider(secondArg);
            
            // The right operand is passed in already parsed, as a pre-argument. Equals is then
            // looked up on the left operand's type with that single argument.
            ArgumentNodesContainer container = createArgContainer("Equals", equation.Remove, new INodeAST[0], new ICodeValueProvider[] { second });
            IMethodInfo equals = _context.GetMethod(first.ReturnedType, container.Pattern);

            if(equals == null)
                throw new NodeException("Cannot find Equals method for '==' operator", equation);
            return CodeCall.GetCall(first, equals, _context, equation, container.Arguments);
        }

        private ICodeValueProvider getComplement(ICodeValueProvider provider, INodeAST providerNode)
        {
            IType pType =  provider.ReturnedType;
            // The pattern holds only the name op_UnaryNegation, with no arguments added.
            ArgumentNodesContainer container = new ArgumentNodesContainer("op_UnaryNegation");
            IMethodInfo negation = _context.GetMethod(pType, container.Pattern);
            if (negation == null)
                throw new ParsingException("Cannot find negation", provider.Start);

            return CodeCall.GetCall(provider, negation, _context, providerNode, null);
        }

        /// <summary>
        /// Gets the operator call.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns></returns>
        /// <exception cref="NodeException"></exception>
        /// <exception cref="NodeException"></exception>
        /// <exception cref="NodeException"></exception>
        private ICodeCall getOperatorCall(INodeAST node)
        {
            string operation = node.Value;
            // "!" is mapped to "-", so logical not is resolved through the same unary method name
            // as unary minus.
            if (operation == "!")
                operation = "-";


            string operatorMethod;
            bool binary = false;
            // The operand count decides the method naming scheme: one operand uses the unary table
            // and two use the binary table. Any other count throws.
            switch (node.Arguments.Length)
            {
                case 1:
                    operatorMethod = OperatorTools.GetUnaryOperatorMethod(operation);
                    break;
                    
                case 2:
                    operatorMethod = OperatorTools.GetBinaryOperatorMethod(operation);
                    binary = true;
                    break;

                default:
                    throw new NodeException("Wrong arity on operator", node);
            }

            if (operatorMethod == null)
                throw new NodeException("Unresolved operator: '" + operation + "'", node);

            // The first operand is the object the operator method is looked up on and called with.
            ICodeValueProvider operand1 = getValueProvider(getArg(node, 0));

            ArgumentNodesContainer container = new ArgumentNodesContainer(operatorMethod);

            // For binary operators the second operand is added as an argument. String
            // concatenation may also replace the called object here.
            if(binary)
                operand1 = resolveBinaryPattern(operand1, node, container);

            // The method is searched only on the first operand's type. An operator defined only on
            // the right operand's type is not found.
            IType operatorProvider = operand1.ReturnedType;
            IMethodInfo method = _context.GetMethod(operatorProvider, container.Pattern);
            if (method == null)
                throw new NodeException(
                    string.Format(
                    "Type '{0}' doesn't implement operator method '{1}'",
                    operatorProvider.FullName,
                    container.Pattern.Signature),
                    node);
            
            // The second operand, if any, travels in container.Arguments. The first is the called
            // object.
            ICodeCall call = CodeCall.GetCall(operand1, method, _context, node, container.Arguments);

            return call;
        }

        /// <summary>
        /// Resolves the binary operator method pattern.
        /// </summary>
        /// <param name="op1Provider">The op1 provider.</param>
        /// <param name="op2Node">The op2 node.</param>
        /// <param name="args">The arguments.</param>
        /// <returns></returns>
        private ICodeValueProvider resolveBinaryPattern(ICodeValueProvider op1Provider, INodeAST op2Node, ArgumentNodesContainer args)
        {
            // op2Node is the operator node, and its argument 1 is the right operand.
            ICodeValueProvider op2Provider = getValueProvider(getArg(op2Node, 1));

            string op1provider_fullname = op1Provider.ReturnedType.FullName;
            string op2provider_fullname = op2Provider.ReturnedType.FullName;

            // Adding with a System.String on either side becomes a static Concat call. For "a" + 1
            // the arguments are ("a", 1) and the call is made on a string type provider instead of
            // on the left operand.
            if ((op1provider_fullname == stringFullname 
                || op2provider_fullname == stringFullname) 
                && args.Pattern.Signature == "op_Addition")
            {
                args.AddArgument(op1Provider);
                args.AddArgument(op2Provider);
                args.Pattern.Signature = "Concat";
                args.Pattern.IsStatic = true;
                // This provider has only a type, no value. It serves as the owner for the static
                // Concat lookup on string.
                op1Provider = new CodeValueProvider(_context.FindType("string"), op2Node);
            }
            else
                args.AddArgument(getValueProvider(getArg(op2Node, 1)));

            return op1Provider;
        }

        /// <summary>
        /// Gets the assign.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns></returns>
        /// <exception cref="NodeException">syntax error in assign</exception>
        private ICodeValueProvider getAssign(INodeAST node)
        {
            // An assignment needs exactly two operands. Both get RemoveProviders derived from the
            // assignment's provider.
            if(node.Arguments.Length != 2)
                throw new NodeException("syntax error in assign", node);

            INodeAST[] argums = node.Arguments;
            argums[0].Remove = RemoveProvider.GetRemove(node.Remove, argums[0], false);
            argums[1].Remove = RemoveProvider.GetRemove(node.Remove, argums[1], false);

            INodeAST lValueNode = argums[0];
            // The right side is parsed first. For "var" declarations its type becomes the declared
            // type in testLValue.
            ICodeValueProvider toBeAssigned = getValueProvider(argums[1]);

            // A local, an argument or a declaration can be assigned directly. Anything else, such
            // as a property or an indexer, goes through a setter call.
            ICodeLValue lValue = testLValue(toBeAssigned, lValueNode);

            if (lValue == null)
            {
                INodeAST baseElementOfLValue;
                ICodeValueProvider beforeLastNodeProvider = getBeforeLastNodeProvider(lValueNode, out baseElementOfLValue);
                return getSetterCall(beforeLastNodeProvider, baseElementOfLValue, toBeAssigned);
            }

            // A direct assignment is flagged as having a side effect.
            return new CodeAssign(lValue, toBeAssigned, node){ Remove = { HasSideEffect = true } };
        }

        /// <summary>
        /// Tests the l value.
        /// </summary>
        /// <param name="assignedValue">The ass8 ned value.</param>
        /// <param name="lValueNode">The l value node.</param>
        /// <returns></returns>
        private ICodeLValue testLValue(ICodeValueProvider assignedValue, INodeAST lValueNode)
        {
            // An indexed target is never a direct l-value. The caller falls back to a set_Item
            // call.
            if (lValueNode.Indexer != null)
                return null; // indexers use setters, which does not return lValue

            // A declaration is an l-value whose type may come from the assigned value, for example
            // "var x = 1".
            if (lValueNode.NodeType == NodeTypes.declaration)
               return getDeclaration(assignedValue, lValueNode);

            // A chained target such as a.B is resolved as a setter on the object before the last
            // node.
            if (lValueNode.Child != null)
                return null; // its not the base token

            ICodeLValue lValue = testLocalVariable(lValueNode);
            if (lValue != null)
                return lValue;

            // or an argument (but argument is only LValue, not LProvider)
            lValue = testLocalArgument(lValueNode);
            if (lValue != null)
                return lValue;

            return null;
        }

        /// <summary>
        /// Evaluates every node of an assignment target except the last, and returns that last node
        /// through nextNode. For a.b.c the provider covers a.b and nextNode is c, so the caller can
        /// call set_c on it.
        /// </summary>
        private ICodeValueProvider getBeforeLastNodeProvider(INodeAST node, out INodeAST nextNode)
        {
            ICodeValueProvider ret = null;
            nextNode = node;
            while (node.Child != null)
            {
                nextNode = node.Child;
                if (ret == null)
                {
                    INodeAST current = node;
                    // The first node is resolved by getFirstValueProvider, which also moves node
                    // forward. If that consumes the whole chain, there is nothing left to assign
                    // to, so it throws.
                    ret = getFirstValueProvider(node, out node);
                    if(node == null)
                        throw new NodeException("Expected callable object", current);
                }
                else
                {
                    setRemove(node, nextNode);
                    ret = getExtended(ret, node);
                    node = nextNode;
                }
            }
            // A single-token target that is not a local or an argument is taken as a literal, a
            // local value or a property on this. For "x = 1", x is then assigned through set_x on
            // the current object.
            if (ret == null) // lValueNode is just one token (cannot go ignore it - problem with: while(a==a) { b=b; }
            {
                ret = testLocalValue(node);
                if (ret == null)
                    ret = getThis(node);
            }
                
            return ret;
        } 

        /// <summary>
        /// Gets the variable declaration.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="typeHint"></param>
        /// <returns></returns>
        /// <exception cref="NodeException">Wrong declaration</exception>
        private CodeDeclaration getDeclaration(ICodeValueProvider typeHint, INodeAST node)
        {
            // A declaration node holds the type node and the name node.
            if (node.Arguments.Length != 2)
                throw new NodeException("Wrong declaration", node);
            INodeAST typeNode = node.Arguments[0];
            bool final = false;
            IType type;
            // "var" takes the type of the assigned value when one exists and is not the null type.
            // A null hint or "var x = null" falls back to looking up "var" as a type.
            if (typeNode.Value == "var" && typeHint != null && typeHint.ReturnedType.FullName != "System.Null")
                type = typeHint.ReturnedType;
            else
            {
                type = getType(typeNode);
            }

            typeNode.Remove = RemoveProvider.GetRemove(node.Remove, typeNode, false);
            
            CodeDeclaration declaration = new CodeDeclaration(type, final, node, _services.Context);
            // The variable is added to the innermost open scope, so it is visible only there and
            // in scopes nested inside it.
            currBlock.Declare(declaration);
            
            return declaration;
        }

        /// <summary>
        /// Gets the indexer.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <param name="indexedNode">The indexed node.</param>
        /// <returns></returns>
        private ICodeCall getIndexer(ICodeValueProvider obj, INodeAST indexedNode)
        {
            // The indexer's argument nodes are parsed into a get_Item pattern. Its static flag
            // follows the indexed object, so a static indexer is found only through a type
            // provider.
            ArgumentNodesContainer container = getIndexerArguments(indexedNode);
            container.Pattern.IsStatic = obj.IsStatic;
            IMethodInfo indexer = _context.GetMethod(obj.ReturnedType, container.Pattern);
            if (indexer == null)
                throw new NodeException("Cannot find indexer for type " + obj.ReturnedType.FullName, indexedNode);
            return CodeCall.GetCall(obj, indexer, _context, indexedNode, container.Arguments);
        }


        /// <summary>
        /// Gets the call.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <param name="node">The node.</param>
        /// <returns></returns>
        /// <exception cref="NodeException">method wasnt found</exception>
        private CodeCall getCall(ICodeValueProvider obj, INodeAST node)
        {
            ArgumentNodesContainer container = getCallArguments(node);
            // The lookup first matches the receiver's kind: instance calls on values, static calls
            // on type providers.
            container.Pattern.IsStatic = obj.IsStatic;
            IMethodInfo method = _context.GetMethod(obj.ReturnedType, container.Pattern);
            // For an implicit or explicit this in an instance method, a failed instance lookup is
            // retried as a static method on the same type.
            if (method == null 
                && obj.Kind == NodeKind.thisObj 
                && !container.Pattern.IsStatic) // work-around lambda functions
            {
                container.Pattern.IsStatic = true;
                method = _context.GetMethod(obj.ReturnedType, container.Pattern);
            }
            
            if (method == null)
                throw new NodeException("method wasnt found", node);

            var call = CodeCall.GetCall(obj, method, _context, node, container.Arguments);
            // Every method call is flagged as having a side effect, so it is kept even when its
            // result is unused.
            call.Remove.HasSideEffect = true;
            return call;
        }

        /// <summary>
        /// Gets the call for assign operator.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <param name="node">The node.</param>
        /// <param name="argument">The argument.</param>
        /// <returns></returns>
        /// <exception cref="NodeException"></exception>
        private CodeCall getSetterCall(ICodeValueProvider obj, INodeAST node, ICodeValueProvider argument)
        {
            // An indexed target such as a[i] = v becomes a set_Item call. Other targets call the
            // property setter set_Name.
            if(node.Indexer != null)
                return getIndexSetterCall(obj, node, argument);

            // The setter is found by name with a null-typed argument, so the assigned value's type
            // is checked separately below against the setter's first parameter.
            IMethodInfo setter = getSetter(obj.ReturnedType, node, obj.IsStatic);
            string returnType = setter.ParametersInfo.Parameters[0].Type;
            if (!argument.ReturnedType.Is(returnType))
                throw new NodeException("type mismatch", node);
            return CodeCall.GetCall(obj, setter, _context, node, new ICodeValueProvider[] { argument });
        }

        /// <summary>
        /// Gets the index setter call.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <param name="node">The node.</param>
        /// <param name="argument">The argument.</param>
        /// <returns></returns>
        /// <exception cref="NodeException"></exception>
        private CodeCall getIndexSetterCall(ICodeValueProvider obj, INodeAST node, ICodeValueProvider argument)
        {
            // The assigned value is passed as a pre-argument, so it comes before the index
            // arguments: a[i] = v gives set_Item(v, i).
            ArgumentNodesContainer container = getIndexerArguments(node, argument);
            container.Pattern.Signature = "set_Item";
            IMethodInfo setter = _context.GetMethod(obj.ReturnedType, container.Pattern);
            if (setter == null)
                throw new NodeException("Cannot find set_Item method for setter call", node);
            return CodeCall.GetCall(obj, setter, _context, node, container.Arguments);
        }

        /// <summary>
        /// Gets the setter.
        /// </summary>
        /// <param name="calledType">Type of the caller.</param>
        /// <param name="node">The node.</param>
        /// <param name="isStatic">if set to <c>true</c> [is static].</param>
        /// <returns></returns>
        private IMethodInfo getSetter(IType calledType, INodeAST node, bool isStatic)
        {
            MethodSearchingPattern pattern = new MethodSearchingPattern("set_" + node.Value);
            pattern.IsStatic = isStatic;
            // The parameter type used for the search is the creation type of the Null instance,
            // not the assigned value's type.
            pattern.AddArgument(_services.InstanceCreator.Null.CreationType);
            IMethodInfo setter = _context.GetMethod(calledType, pattern);
            if (setter == null)
                throw new NodeException("cannot find setter for property", node);
            return setter;
        }

        /// <summary>
        /// Gets a getter call behind an expression ending with node.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <param name="node">The node.</param>
        /// <returns></returns>
        /// <exception cref="NodeException"></exception>
        private ICodeValueProvider getGetterCall(ICodeValueProvider obj, INodeAST node)
        {
            // The property getter is looked up as get_Name with no arguments. The static flag
            // follows the receiver.
            IMethodInfo getter = testGetter(obj.ReturnedType, node, obj.IsStatic);
            if (getter == null)
                throw new NodeException("getter for type " + obj.ReturnedType + " wasnt found", node);

            return CodeCall.GetCall(obj, getter, _context, node, null);
        }

        /// <summary>
        /// Tests for a getter.
        /// </summary>
        /// <param name="calledType">Type of the callable.</param>
        /// <param name="node">The callable object.</param>
        /// <param name="isStatic">if set to <c>true</c> [is static].</param>
        /// <returns></returns>
        private IMethodInfo testGetter(IType calledType, INodeAST node, bool isStatic)
        {
            // Returns null instead of throwing, so callers can try other meanings of a name.
            MethodSearchingPattern callPattern = new MethodSearchingPattern("get_" + node.Value);
            callPattern.IsStatic = isStatic;
            IMethodInfo getter = _context.GetMethod(calledType, callPattern);
            return getter;
        }

        


        /// <summary>
        /// Gets the call arguments.
        /// </summary>
        /// <param name="callNode">The call node.</param>
        /// <returns></returns>
        private ArgumentNodesContainer getCallArguments(INodeAST callNode)
        {
            // A call's arguments are its argument nodes, and the pattern is named after the called
            // method.
            return createArgContainer(callNode.Value, callNode.Remove, callNode.Arguments);
        }


        /// <summary>
        /// Gets the indexer arguments.
        /// </summary>
        /// <param name="indexedNode">The indexed node.</param>
        /// <param name="preArgs">The pre arguments.</param>
        /// <returns></returns>
        private ArgumentNodesContainer getIndexerArguments(INodeAST indexedNode, params ICodeValueProvider[] preArgs)
        {
            // The pattern starts as get_Item. getIndexSetterCall renames it to set_Item and adds
            // the assigned value as a pre-argument.
            return createArgContainer("get_Item", indexedNode.Remove, indexedNode.Indexer.Arguments, preArgs);
        }

        /// <summary>
        /// Gets the initializer arguments.
        /// </summary>
        /// <param name="initNode">The init node.</param>
        /// <returns></returns>
        private ArgumentNodesContainer getInitializerArguments(INodeAST initNode)
        {
            // Initializer elements such as {1,2,3} are the lines of the node's subsequence,
            // searched as an op_Initializer method.
            return createArgContainer("op_Initializer", initNode.Remove, initNode.Subsequence.Lines);
        }

        /// <summary>
        /// Builds a method search pattern and its argument providers together, so their types and
        /// values stay in the same order. preArgs come first, followed by the parsed nodes in
        /// source order.
        /// </summary>
        private ArgumentNodesContainer createArgContainer(string methodName, RemoveProvider parentRemove, INodeAST[] args, params ICodeValueProvider[] preArgs)
        {
            ArgumentNodesContainer container = new ArgumentNodesContainer(methodName);

            if (preArgs != null)
            {
                foreach (ICodeValueProvider p in preArgs)
                    container.AddArgument(p);
            }

            bool first = true;
            int count = args.Length;
            for (int i = 0; i < count; i++)
            {
                INodeAST argNode = args[i];
                RemoveProvider argRemove;
                // A lone argument gets an ordinary child provider. With several arguments, the
                // first is built together with the following argument node and each later one with
                // the preceding argument node.
                if (count == 1)
                    argRemove = RemoveProvider.GetRemove(parentRemove, argNode, false);
                else
                {
                    // For three arguments x, y, z: x uses GetRightRemove with y, y uses
                    // GetLeftRemove with x, and z uses GetLeftRemove with y.
                    argRemove = first ? RemoveProvider.GetRightRemove(parentRemove, argNode, args[i + 1]) : RemoveProvider.GetLeftRemove(parentRemove, args[i - 1], argNode);
                    first = false;
                }

                argNode.Remove = argRemove;
                // Each argument is parsed as a full expression, so nested calls, operators and
                // member chains are allowed.
                ICodeValueProvider argProvider = getValueProvider(argNode);
                container.AddArgument(argProvider);
            }
            return container;
        }


        /// <summary>
        /// Gets the node indicating to some callable object.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="nextNode">The next node.</param>
        /// <returns></returns>
        private ICodeValueProvider getCallable(INodeAST node, out INodeAST nextNode)
        {
            // By default the chain continues with the node's child, and getType below may advance
            // past more nodes of a dotted type name.
            nextNode = node.Child;
            if (nextNode != null)
                 setRemove(node, nextNode);

            if (node.Value == "this")
                return new CodeThis(_context.ContextType, _isStaticMethod, node);
            if (node.Value == "base")
            {
                nextNode = node.Child;
                setRemove(node, nextNode);
                // "base" as a value is the current object converted to the first base type that
                // declares constructors.
                return getBaseObj(node);
            }
            // if its local variable
            ICodeValueProvider local = testLocalValue(node);
            if (local != null)
                return local;
            // else if its a getter
            IMethodInfo getter = testGetter(_context.ContextType, node, _isStaticMethod);
            // An unqualified property name is read through a getter on this, with the static flag
            // of the method being parsed.
            if (getter != null)
                return CodeCall.GetCall(new CodeThis(_context.ContextType, _isStaticMethod, node), getter, _context, node, null);
            // else its a type
            else
            {
                // A type name may span several nodes, as in System.Text.StringBuilder. getType
                // consumes them and sets nextNode to the first node after the type.
                IType type = getType(node, out nextNode);
                return new CodeValueProvider(type, node);
            }
        }

        /// <summary>
        /// Gets a provider seeing to a base type constructor.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns></returns>
        private ICodeValueProvider getBaseObj(INodeAST node)
        {
            IType type = null;
            // The context type's own name is skipped, and the search stops at the first base type
            // that has at least one constructor.
            _context.ContextType.ForEachBaseType(f =>
            {
                if (f == _context.ContextType.FullName)
                    return false;
                type = _context.FindType(f);
                return (type.Constructors.Length > 0);
            });

            if (type == null)
                throw new NodeException("Cannot get base type", node);
            // No conversion operator is supplied, so the conversion only changes the static type
            // seen by later member lookups.
            return new CodeConversion(type, getThis(node), null, node);
        }

        private IType getType(INodeAST node, out INodeAST nextNode)
        {
            // Each push adds one more segment to the name. For a.b.c the stack holds "a", "a.b",
            // "a.b.c", with the longest name on top.
            Stack<string> nameCrawler = new Stack<string>();
            INodeAST current = node;
            while (current != null && current.NodeType == NodeTypes.hierarchy)
            {
                if (nameCrawler.Count == 0)
                    nameCrawler.Push(current.Value);
                else
                    nameCrawler.Push(nameCrawler.Peek() + "." + current.Value);

                current = current.Child;
            }

            IType type = null;
            // Names are tried from longest to shortest, so the longest prefix that is a known type
            // wins.
            while (type == null && nameCrawler.Count > 0)
            {
                string name = nameCrawler.Pop();
                type = _context.FindType(name);
            }
            if (type == null)
                throw new NodeException("Unexpected token", node);

            current = node;
            // Each name still on the stack is one node to step over. If "a.b" matched in a.b.c,
            // one entry remains, current moves to b, and nextNode becomes c.
            while (nameCrawler.Count > 0)
            {
                string popped = nameCrawler.Pop();
                setRemove(current, current.Child);
                current = current.Child;
            }
            // The first node after the type receives its RemoveProvider here, before parsing
            // continues from it.
            setRemove(current, current.Child);
            nextNode = current.Child;

            return type;
        }

        /// <summary>
        /// gets type of node, initil node on exit is undefined
        /// </summary>
        private IType getType(INodeAST node)
        {
            // All child nodes are joined with dots. Unlike the other overload, the whole chain
            // must form one type name, and no leftover node is handed back.
            StringBuilder nameCrawler = new StringBuilder();
            nameCrawler.Append(node.Value);

            INodeAST pointerNode = node;
            while (node.Child != null)
            {
                node = node.Child;
                nameCrawler.Append('.');
                nameCrawler.Append(node.Value);
            }

            IType type;
            // An array type has its brackets as the indexer of the last node of its name.
            if (node.Indexer == null)
                type = _context.FindType(nameCrawler.ToString());
            else
            {
                IType itemType = getArrayItemType(nameCrawler.ToString(), node);

                string name = string.Format("System.Array<{0},{1}>", itemType.FullName, node.Indexer.Arguments.Length);
                type = _context.FindType(name);
            }

            if (type == null)
                throw new NodeException("Cannot resolve type", node);

            return type;
        }

        /// <summary>
        /// Gets the type of the item.
        /// </summary>
        /// <param name="alias">The alias.</param>
        /// <param name="contextNode">The context node.</param>
        /// <returns></returns>
        /// <exception cref="NodeException">Cannot get item type for array</exception>
        private IType getArrayItemType(string alias, INodeAST contextNode)
        {
            // The item type is resolved by its written name. An unknown name is reported as an
            // error on the array node.
            IType itemType = _context.FindType(alias);
            if (itemType == null)
                throw new NodeException("Cannot get item type for array", contextNode);
            return itemType;
        }

        /// <summary>
        /// Gets the value from type of.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns></returns>
        private ICodeValueProvider getTypeOf(INodeAST node)
        {
            // typeof takes exactly one argument, and that argument must be a type name with
            // nothing after it.
            if (node.Arguments.Length != 1)
                throw new NodeException("expected argument in typeof()", node);

            INodeAST testedNode;
            IType tested = getType(node.Arguments[0], out testedNode);

            if (testedNode != null)
                throw new NodeException("expected type", node);

            IInstanceCreator creator = _services.InstanceCreator;
            // The type is wrapped in a System.Type instance, and a null result is reported as an
            // unrecognized type.
            IInstance instance = creator.CreateInstance("System.Type", tested);
            if(instance == null)
                throw new NodeException("unrecognized type in typeof()", node.Arguments[0]);
            return new CodeValue(instance, node);
        }

        /// <summary>
        /// Gets the constructor call.
        /// </summary>
        /// <param name="constrNode">The constructor node.</param>
        /// <returns></returns>
        private ICodeConstructorCall getConstructorCall(INodeAST constrNode)
        {
            INodeAST callNode;
            // The dotted name of the type is collected, and callNode is set to the last node of
            // the chain, which holds the arguments, indexer or initializer.
            string typeAlias = getConstructorCallNode(constrNode, out callNode);
            ArgumentNodesContainer container;

            // "new T[n]" is looked up as the constructor of the array type. For new int[3] the
            // indexer has one argument, so the name becomes System.Array<item,1>.
            if (callNode.Indexer != null) // is array of something, get array of (something)<args count>
            {
                container = getIndexerArguments(callNode);

                int argsCount = container.Arguments.Length;
                // When initializer is used, but no indexer, it is like: new int[] {1,2,3,}
                if (callNode.Subsequence != null) // is array with initializer (len=1 there is a blocknode)
                    argsCount = 1;

                IType arrayItemType = getArrayItemType(typeAlias, constrNode);
                typeAlias = string.Format("System.Array<{0},{1}>", arrayItemType.FullName, argsCount);
            }
            else
                container = getCallArguments(callNode);

            container.Pattern.IsConstructor = true;
            // When an initializer is present it replaces the argument container, so the
            // constructor is searched by the op_Initializer pattern built from the element lines.
            if (callNode.Subsequence != null) // is initializer
                container = getInitializerArguments(callNode);

            IType type = _context.FindType(typeAlias);
            if(type == null)
                throw new NodeException("cannot find type " + typeAlias, constrNode);

            IMethodInfo constructor = _context.GetMethod(type, container.Pattern);
            if(constructor == null)
                throw new NodeException("cant find constructor", constrNode);

            CodeConstructorCall call = new CodeConstructorCall(type, constructor, container.Arguments, constrNode);
            return call;
        }
  

        private string getConstructorCallNode(INodeAST node, out INodeAST callNode)
        {
            callNode = node;
            StringBuilder typeAlias = new StringBuilder();
            INodeAST tmp;
            do
            {
                // Only plain names and calls can appear in a constructor expression. Operators or
                // brackets in the type name are rejected.
                if (node.NodeType != NodeTypes.call && node.NodeType != NodeTypes.hierarchy)
                    throw new NodeException("syntax error in constructor call", node);
                // The names are joined with dots in order. For new A.B(x) the alias is "A.B" and
                // callNode is the B node.
                extendName(typeAlias, node.Value);
                callNode = node;
                tmp = node.Child;
                node = tmp;
            }
            while (tmp != null);

            return typeAlias.ToString();
        }

        /// <summary>
        /// Tests for a local variable.
        /// </summary>
        /// <param name="node">The operand.</param>
        /// <returns></returns>
        private ICodeVariable testLocalVariable(INodeAST node)
        {
            // Blocks are searched from the innermost scope outward, so an inner declaration hides
            // an outer one of the same name.
            VariableInfo varInfo = testVarInfo(node.Value);
            if (varInfo == null)
                return null;

            return new CodeVariable(varInfo, node);
        }

        /// <summary>
        /// Tests the variable information.
        /// </summary>
        /// <param name="varName">Name of the variable.</param>
        /// <returns></returns>
        private VariableInfo testVarInfo(string varName)
        {
            int index = _blocks.Count - 1;
            VariableInfo varInfo = null;
            while (index >= 0)
            {
                VariableInfo vi = _blocks[index].GetVarInfo(varName);
                if (vi != null)
                {
                    varInfo = vi;
                    break;
                }
                index--;
            }

            // A found variable is recorded as used in the block where it was found, once for every
            // open block.
            if (varInfo != null)
            {
                for (int i = 0; i < _blocks.Count; i++)
                    _blocks[index].AddUsedVariable(varInfo);
            }

            return varInfo;
        }


        /// <summary>
        /// Tests for a local argument.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns></returns>
        private ICodeArgument testLocalArgument(INodeAST node)
        {
            ArgInfo argInfo;
            // Arguments come only from setMethod, so inline parses never find one.
            if (!_arguments.TryGetValue(node.Value, out argInfo))
                return null;

            return new CodeArgument(argInfo, node);
        }

        /// <summary>
        /// Tests for a local variable or new value.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns></returns>
        private ICodeValueProvider testLocalValue(INodeAST node)
        {
            // "this" is checked first, so a local variable cannot hide it.
            if (node.Value == "this")
                return getThis(node);

            // Literals are tried before locals, so any token that CSharpSyntax reads as a value is
            // never looked up as a variable.
            ICodeValue value = testValue(node);
            if (value != null)
                return value;

            ICodeVariable variable = testLocalVariable(node);
            // When no local variable matches, the result is the argument lookup, which may itself
            // be null.
            if (variable == null)
                return testLocalArgument(node);
            return variable;
        }


        /// <summary>
        /// Tests for a value.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns></returns>
        private ICodeValue testValue(INodeAST node)
        {
            // A null result means the token is not a literal.
            IInstance val = CSharpSyntax.GetValue(node.Value, _services);
            if (val == null)
                return null;

            return new CodeValue(val, node);
        }

        /// <summary>
        /// Gets the current type.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns></returns>
        private ICodeValueProvider getThis(INodeAST node)
        {
            // Each call creates a new CodeThis. Its static flag comes from the method being
            // parsed.
            return new CodeThis(_context.ContextType, _isStaticMethod, node);
        }

        /// <summary>
        /// Tests for argument.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="index">The index.</param>
        /// <returns></returns>
        private INodeAST testArg(INodeAST parent, int index)
        {
            // A missing argument gives null, so optional parts such as an else branch can be
            // tested for.
            if (parent.Arguments.Length <= index)
                return null;
            return parent.Arguments[index];
        }

        private INodeAST getArg(INodeAST parent, int index)
        {
            // Unlike testArg, a missing argument throws, and a present one gets a RemoveProvider
            // derived from its parent.
            INodeAST arg = testArg(parent, index);
            if (arg == null)
                throw new NodeException("Missing argument", parent);
            setRemove(parent, arg);
            return arg;
        }

        /// <summary>
        /// Sets the method.
        /// </summary>
        /// <param name="tree">The tree.</param>
        /// <exception cref="ParsingException">Invalid instructions given to SemanticParser</exception>
        /// <exception cref="ParsingException">Cannot get executed method for argument parsing</exception>
        /// <exception cref="ParsingException">Cannot resolve arguments for executed method</exception>
        /// <exception cref="ParsingException"></exception>
        /// <exception cref="ParsingException"></exception>
        private void setMethod(ISynaxTree tree)
        {
            // The source element is read as a CodeFunction2 from EnvDTE, and its child elements
            // are written to the debug output only.
            CodeFunction2 func = tree.SourceElement as CodeFunction2;
            foreach (CodeElement item in func.Children)
            {
                System.Diagnostics.Debug.WriteLine("Kind: {0}, Name: {1}", item.Kind, item.Name);
            }

            // The parameters come from the called method implementation in the context, not from
            // the source element above.
            IMethod method = _services.Context.CalledMethodImplementation;
            if (method == null)
                throw new ParsingException("Cannot get executed method for argument parsing", null);

            // Stored for every later CodeThis, getter lookup and implicit call in this parse.
            _isStaticMethod = method.MethodInfo.IsStatic;

            int index = 0;
            foreach (IParameter param in method.ParametersInfo.Parameters)
            {
                // A params parameter stops the parse with an exception.
                if (param.IsParam)
                    throw new ParsingException("Parametric arguments are not supported by this parser", null);
                
                IType type = _context.FindType(param.Type);
                if(type == null)
                    throw new ParsingException(string.Format("Type {0} wasn't found", param.Type), null);

                // Arguments are keyed by name and numbered by position. A repeated name overwrites
                // the earlier entry.
                _arguments[param.Name] = new ArgInfo(type, index, param.Name);
                index++;
            }
        }

        /// <summary>
        /// Extends the name.
        /// </summary>
        /// <param name="builder">The builder.</param>
        /// <param name="name">The name.</param>
        private void extendName(StringBuilder builder, string name)
        {
            // A dot is added only between segments, so "A" then "B" gives "A.B".
            if (builder.Length != 0)
                builder.Append('.');
            builder.Append(name);
        }

        /// <summary>
        /// Returns a string array of supported languages
        /// </summary>
        /// <value>The languages.</value>
        public string[] Languages
	    {
		    get 
		    {
			    // A single language identifier is returned. It names the syntax tree format this
			    // parser consumes.
			    return new string[] { "SyntaxTree_v1.0" };
		    }
	    }

        /// <summary>
        /// The current context
        /// </summary>
        private IContext _context;
        /// <summary>
        /// The services for this parser
        /// </summary>
        private IParsingServices _services;

        /// <summary>
        /// A collection of currently known variables with access for extesion
        /// </summary>
        private Dictionary<string, ArgInfo> _arguments = new Dictionary<string, ArgInfo>();
        /// <summary>
        /// Currently known stack of blocks
        /// </summary>
        private List<BlockInfo> _blocks = new List<BlockInfo>();
        /// <summary>
        /// If the executed method has a static modifier
        /// </summary>
        private bool _isStaticMethod = false;

        /// <summary>
        /// Compared with operand type names in resolveBinaryPattern to detect string concatenation.
        /// </summary>
        private static string stringFullname = typeof(string).FullName;

        /// <summary>
        /// Runs the test.
        /// </summary>
        /// <returns></returns>
        public static bool RunTest()
        {
            // Runs the syntax parser on sample instructions and then calls getFirstInstruction
            // directly, setting the private services and context fields by hand in place of
            // ParseMethod.
            SyntaxParser sparser = new SyntaxParser();

            TestingInvokeInfo tii = new TestingInvokeInfo();
            List<IType> types = new List<IType>();

            // A test type "a" with a ToString method returning "a" serves as the only known type.
            TestingType type = new TestingType("a");
            type.AddMethod("ToString", "a");

            types.Add(type);
            TestingExInfo tei = new TestingExInfo(types);

            // Each assignment replaces the previous one, so only the last string, a block with a
            // while loop, reaches the parser.
            tii.Instructions = "var b=a.ToString().ToString()";
            tii.Instructions = "var b=new a[a]";
            tii.Instructions = "a[a]=a;";
            tii.Instructions = "\r\n{\r\n    while(a==a){\r\n        b=b;\r\n    }\r\n}\r\n";

            SemanticParser semn = new SemanticParser();

            var output = sparser.ParseMethod(tei, tii);

            SyntaxTree tr = output.Instructions as SyntaxTree;

            semn._services = tei;
            semn._context = tei.Context;
            var instr = semn.getFirstInstruction(tr.Node);

            // The parse result is not checked, and false is returned whenever no exception
            // escapes.
            return false;
        }
    }
}
