using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Extensions.Globals.Interfaces;
using Extensions.Globals.Primitives;
using EnvDTE;
using EnvDTE80;
using Extensions.Globals.CodeInstructions;
using MEFEditor.ExtensionPoints;
using System.ComponentModel.Composition;

namespace Extensions.ParsingCSharp
{
    [Export(typeof(IParser))]
    public partial class SemanticParser : IParser
    {
        #region private вariables

        /// <summary>
        /// A collection of currently known variables with access for extesion
        /// </summary>
        private Dictionary<string, ArgInfo> _arguments = new Dictionary<string, ArgInfo>();

        /// <summary>
        /// The current context
        /// </summary>
        private IContext _context;

        /// <summary>
        /// The services for this parser
        /// </summary>
        private IParsingServices _services;

        /// <summary>
        /// If the executed method has a static modifier
        /// </summary>
        private bool _isStaticMethod;

        /// <summary>
        /// Currently known stack of blocks
        /// </summary>
        private List<BlockInfo> _blocks = new List<BlockInfo>();

        #endregion

        #region Parsing

        /// <summary>
        /// Parses the inline invokeInfo.
        /// </summary>
        /// <param name="services">The services.</param>
        /// <param name="invokeInfo">The invoke info.</param>
        /// <returns></returns>
        public IInvokeInfo ParseInline(IParsingServices services, IInvokeInfo invokeInfo)
        {
            // Only syntax tree input is handled. Anything else, or a tree without a root node,
            // gives null here but an exception in ParseMethod.
            ISynaxTree tree = invokeInfo.Instructions as ISynaxTree;
            if (tree == null || tree.Node == null)
                return null;

            _services = services;
            _context = services.Context;
            // Arguments from an earlier parse are cleared. Inline parsing does not call setMethod,
            // so no method parameters are visible here.
            _arguments.Clear();


            // A block is parsed as statements, and any other node as one expression.
            if (tree.Node.NodeType == NodeTypes.block)
                return parseInstructions(tree);

            ICodeValueProvider provider = getValueProvider(tree.Node);
            if (provider == null)
                return null;
            return new SemanticInvokeInfo(provider);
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
            ISynaxTree tree = invokeInfo.Instructions as ISynaxTree;
            if (tree == null || tree.Node == null)
                throw new ParsingException("Invalid instructions given to SemanticParser");

            _services = services;
            _context = services.Context;
            // Parameters are reloaded by setMethod for each method parse.
            _arguments.Clear();

            // Parameters must be registered before the body is parsed, because argument lookups
            // read _arguments.
            setMethod(tree);

            return parseInstructions(tree);
        }

        /// <summary>
        /// Parses the instructions.
        /// </summary>
        /// <param name="tree">The tree.</param>
        /// <returns></returns>
        private IInvokeInfo parseInstructions(ISynaxTree tree)
        {
            // The method body gets the outermost scope. Its collected declarations become the
            // method's local variables.
            pushBlock(tree.Node);
            CodeInstruction firstInstruction = getFirstInstruction(tree.Node);
            // Every push during parsing is matched by a pop, so after the body only this scope
            // remains, and it is removed here.
            BlockInfo info = popBlock();

            return new SemanticInvokeInfo(new CodeMethod(info.DeclaredVariables, firstInstruction));
        }

        /// <summary>
        /// Gets the first instruction.
        /// </summary>
        /// <param name="blockNode">The block node.</param>
        /// <returns></returns>
        private CodeInstruction getFirstInstruction(INodeAST blockNode)
        {
            List<CodeInstruction> instructions = new List<CodeInstruction>();
            INodeAST[] nodes;

            if (blockNode.NodeType == NodeTypes.block)
                nodes = blockNode.Subsequence.Lines;
            else
                nodes = new INodeAST[] { blockNode };

            foreach (INodeAST node in nodes)
            {
                ICodeStatement s;
                switch (node.NodeType)
                {
                    case NodeTypes.empty:
                        // Empty lines produce no instruction and are skipped rather than chained.
                        continue;
                    case NodeTypes.block:
                        s = getBlock(node);
                        break;
                    default:
                        s = getStatement(node);
                        break;
                }
                // Instructions are chained through Next, and only the head is returned. The caller
                // reaches the rest by following Next.
                addInstruction(instructions, new CodeInstruction(s));
            }
            // A block with only empty statements yields null, meaning no instruction.
            if (instructions.Count == 0)
                return null;
            return instructions[0];
        }

        /// <summary>
        /// Adds the instruction.
        /// </summary>
        /// <param name="instructions">The instructions.</param>
        /// <param name="nInstruction">The n instruction.</param>
        private void addInstruction(List<CodeInstruction> instructions, CodeInstruction nInstruction)
        {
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
            // Each statement gets a remove range covering the node alone. Nested nodes derive
            // their ranges from it.
            node.Remove = RemoveProvider.GetRemove(null, node, true);

            ICodeStatement semanticNode = null;
            switch (node.NodeType)
            {
                case NodeTypes.empty:
                    semanticNode = getKeyword(node);
                    break;
                case NodeTypes.keyword:
                    semanticNode = getKeyword(node);
                    break;
                default:
                    semanticNode = getValueProvider(node) as ICodeStatement;
                    break;
            }

            if (semanticNode != null)
                return semanticNode;

            // An expression that produces a value but is not a statement, such as a bare literal
            // or variable, is rejected here.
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
            string command = blockNode.Value;
            switch (command)
            {
                case "while":
                    return getWhileBlock(blockNode);
                case "if":
                    return getIfBlock(blockNode);
                case "for":
                    return getForBlock(blockNode);
                case "switch":
                    return getSwitchBlock(blockNode);
            }
            throw new NodeException(string.Format("Block command: '{0}' is not implemented in SemanticParser", command), blockNode);
        }

        /// <summary>
        /// Gets the while block.
        /// </summary>
        /// <param name="blockNode">The block node.</param>
        /// <returns></returns>
        private ICodeStatement getWhileBlock(INodeAST blockNode)
        {
            // The condition and body share one scope, and that scope's info is handed to the
            // condition block.
            pushBlock(blockNode);

            ICodeStatement semanticNode;
            ICodeValueProvider predicate = getCondition(blockNode.Arguments[0]);
            CodeInstruction blockInstruction = getFirstInstruction(blockNode.Arguments[1]);
            BlockInfo info = popBlock();

            semanticNode = new CodeConditionBlock(info, predicate, blockInstruction);

            return semanticNode;
        }

        /// <summary>
        /// Gets the if block.
        /// </summary>
        /// <param name="blockNode">The block node.</param>
        /// <returns></returns>
        private ICodeStatement getIfBlock(INodeAST blockNode)
        {
            ICodeStatement semanticNode;
            INodeAST condNode = getArg(blockNode, 0);
            INodeAST ifBlockNode = getArg(blockNode, 1);
            INodeAST elseBlockNode = testArg(blockNode, 2);

            // The outer scope holds declarations made in the condition. The true and false
            // branches each get a nested scope, so their locals do not leak into each other.
            pushBlock(blockNode);

            ICodeValueProvider predicate = getCondition(condNode);

            pushBlock(ifBlockNode);
            CodeInstruction tureInstruction = getFirstInstruction(ifBlockNode);
            popBlock();

            ICodeInstruction falseInstruction = null;
            if (elseBlockNode != null)
            {
                pushBlock(elseBlockNode);
                // This reads the same node as elseBlockNode, the third argument.
                falseInstruction = getFirstInstruction(blockNode.Arguments[2]);
                popBlock();
            }

            BlockInfo info = popBlock();
            semanticNode = new CodeConditionBlock(info, predicate, tureInstruction, falseInstruction);

            return semanticNode;
        }

        /// <summary>
        /// Gets the for block.
        /// </summary>
        /// <param name="blockNode">The block node.</param>
        /// <returns></returns>
        private ICodeStatement getForBlock(INodeAST blockNode)
        {
            ICodeStatement semanticNode;
            INodeAST initNode = getArg(blockNode, 0);
            INodeAST conditionNode = getArg(blockNode, 1);
            INodeAST stepNode = getArg(blockNode, 2);

            // The for scope is opened on the init node, so a variable declared in the initializer
            // is visible in the condition, the step and the body but not after the loop.
            pushBlock(initNode);
            ICodeStatement initStatement = getStatement(initNode);
            ICodeValueProvider condition = getCondition(conditionNode);
            ICodeStatement step = getStatement(stepNode);

            // The body statements are collected straight into the for scope, without a block of
            // their own.
            CodeInstruction firstInstruction = getFirstInstruction(blockNode.Child);
            BlockInfo info = popBlock();
            semanticNode = new ForBlock(info, initStatement, condition, step, firstInstruction);

            return semanticNode;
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
            ICodeStatement semanticNode;
            ICodeValueProvider predicate = getValueProvider(getArg(blockNode, 0));
            // The switch compares values through an Equals(T) method on the predicate's own type
            // that returns System.Boolean, resolved once here and shared by every case.
            MethodSearchingPattern pattern = new MethodSearchingPattern("Equals");
            pattern.AddArgument(predicate.ReturnedType);
            pattern.ReturnType = "System.Boolean";
            IMethodInfo equals = _context.GetMethod(predicate.ReturnedType, pattern);
            if (equals == null)
                throw new NodeException("Cannot get Equals method for switch predicate", blockNode);

            List<CaseBlock> cases = new List<CaseBlock>();
            CaseBlock defaultBlock = null;
            CaseBlock lastBlock = null;
            // Cases are walked from last to first so that a case with no statements of its own can
            // reuse the first instruction of the case written after it, which gives C#
            // fall-through for stacked labels such as "case 1: case 2: body". Index 0 is the
            // switch predicate, so the loop stops before it.
            for (int i = blockNode.Arguments.Length - 1; i > 0; i--)
            {
                INodeAST caseNode = blockNode.Arguments[i];
                ICodeValueProvider casePredicate = null;
                if (caseNode.Value != "default")
                {
                    // Case labels are resolved only as literals, "this", locals or arguments. Any
                    // other expression, such as a constant member access, fails here as an
                    // unresolved switch block.
                    casePredicate = testLocalValue(getArg(caseNode, 0));
                    if (casePredicate == null)
                        throw new NodeException("Unresolved switch block", caseNode);
                }

                ICodeInstruction caseInstruction = null;
                // An empty case with no later case (the last one in source) gets a null first
                // instruction.
                if (caseNode.Subsequence.Lines.Length == 0)
                {
                    if (lastBlock != null)
                        caseInstruction = lastBlock.FirstInstruction;
                }
                else
                {
                    caseInstruction = getFirstInstruction(caseNode);
                }

                lastBlock = new CaseBlock(casePredicate, caseInstruction);
                // Only a "default" case leaves the case predicate null, so a null Value marks the
                // default block. If "default" appears twice, the one written first wins because it
                // is visited last.
                if (lastBlock.Value == null)
                    defaultBlock = lastBlock;
                else
                    cases.Add(lastBlock);
            }

            BlockInfo info = popBlock();

            // The backward walk collects the cases in reverse source order. Reversing restores
            // source order, which decides which case is tested first.
            cases.Reverse();
            semanticNode = new SwitchBlock(info, predicate, cases, defaultBlock, equals, blockNode);
            return semanticNode;
        }

        #endregion

        #region Blocks


        /// <summary>
        /// Pops the block.
        /// </summary>
        /// <returns></returns>
        private BlockInfo popBlock()
        {
            // Throws if no block is open, so every pop needs an earlier push.
            int lastIndex = _blocks.Count - 1;
            BlockInfo last = _blocks[lastIndex];
            _blocks.RemoveAt(lastIndex);
            return last;
        }

        /// <summary>
        /// Pushes the block.
        /// </summary>
        /// <param name="blockNode">The block node.</param>
        private void pushBlock(INodeAST blockNode)
        {
            BlockInfo info = new BlockInfo(blockNode);
            _blocks.Add(info);
        }

        /// <summary>
        /// Gets the curr block.
        /// </summary>
        /// <value>The curr block.</value>
        private BlockInfo currBlock
        {
            // Throws when no block is open. Declarations are therefore only valid inside
            // parseInstructions.
            get { return _blocks[_blocks.Count - 1]; }
        }
        #endregion

        #region ValueProviders


        /// <summary>
        /// Gets the condition.
        /// </summary>
        /// <param name="condNode">The cond node.</param>
        /// <returns></returns>
        private ICodeValueProvider getCondition(INodeAST condNode)
        {
            ICodeValueProvider predicate;
            // An empty condition, as in "for(;;)", is taken as the constant true.
            if (condNode.NodeType == NodeTypes.empty)
                predicate = new CodeValue(_services.InstanceCreator.CreateInstance("bool", true), condNode);
            else
                predicate = getValueProvider(condNode);

            // Conditions must return bool. Any other type is rejected here instead of when the
            // code runs.
            if (!predicate.ReturnedType.Is("bool"))
                throw new NodeException("Condition has wrong return type", condNode);
            return predicate;
        }

        /// <summary>
        /// Gets the value provider.
        /// </summary>
        /// <param name="baseNode">The base node.</param>
        /// <returns></returns>
        private ICodeValueProvider getValueProvider(INodeAST baseNode)
        {
            INodeAST nextNode;
            ICodeValueProvider provider = getFirstValueProvider(baseNode, out nextNode);
            while (nextNode != null)
            {
                // Each link's remove range is derived from the previous one before the link is
                // resolved. Resolving it can read Remove from the node.
                setRemove(nextNode, nextNode.Child);
                // A chain such as "a.b().c" is built left to right, each link wrapping the
                // provider built so far.
                provider = getExtended(provider, nextNode);
                nextNode = nextNode.Child;
            }
            return provider;
        }

        /// <summary>
        /// Gets the first value provider.
        /// </summary>
        /// <param name="baseNode">The base node.</param>
        /// <param name="nextNode">The next node.</param>
        /// <returns></returns>
        private ICodeValueProvider getFirstValueProvider(INodeAST baseNode, out INodeAST nextNode)
        {
            string operation;
            ICodeValueProvider rootProvider;
            switch (baseNode.NodeType)
            {
                case NodeTypes.hierarchy:
                    // A method-group check comes before variable, property or type lookup, so a
                    // method name shadows a local of the same name here.
                    rootProvider = testDelegate(_context.ContextType, baseNode);
                    if (rootProvider != null)
                        nextNode = null;
                    else
                    {
                        rootProvider = getCallable(baseNode, out nextNode);

                        // for array
                        if (baseNode.Indexer != null)
                            rootProvider = getIndexer(rootProvider, baseNode);
                    }
                    break;
                case NodeTypes.call:
                    operation = baseNode.Value;
                    switch (operation)
                    {
                        case "typeof":
                            rootProvider = getTypeOf(baseNode);
                            nextNode = baseNode.Child;
                            setRemove(baseNode, nextNode);
                            break;
                        case "base":
                            nextNode = null;
                            rootProvider = getBaseCall(baseNode);
                            break;
                        default:
                            // A call with no receiver, such as "Foo(x)", is rooted at the current
                            // instance. nextNode stays on the same node so the loop in
                            // getValueProvider turns it into the call.
                            rootProvider = new CodeThis(_context.ContextType, _isStaticMethod, baseNode);
                            nextNode = baseNode;
                            break;
                    }
                    break;
                case NodeTypes.prefixOperator:
                    rootProvider = getPrefixOperator(baseNode);
                    nextNode = baseNode.Child;
                    setRemove(baseNode, nextNode);
                    break;
                case NodeTypes.binaryOperator:
                    rootProvider = getBinaryOperator(baseNode);
                    nextNode = baseNode.Child;
                    setRemove(baseNode, nextNode);
                    break;
                case NodeTypes.conversion:
                    rootProvider = getConversion(baseNode, out nextNode);
                    break;
                case NodeTypes.bracket:
                    rootProvider = getValueProvider(getArg(baseNode, 0));
                    nextNode = baseNode.Child;
                    setRemove(baseNode, nextNode);
                    break;
                case NodeTypes.declaration:
                    rootProvider = getDeclaration(null, baseNode);
                    nextNode = null;
                    break;
                default:
                    throw new NodeException("Unexpected node type", baseNode);
            }

            return rootProvider;
        }

        /// <summary>
        /// Gets the base call.
        /// </summary>
        /// <param name="baseNode">The base node.</param>
        /// <returns></returns>
        /// <exception cref="NodeException"></exception>
        private ICodeValueProvider getBaseCall(INodeAST baseNode)
        {
            ArgumentNodesContainer args = getCallArguments(baseNode);
            args.Pattern.IsConstructor = true;
            IMethodInfo baseCtor = null;
            // Base types are walked until one has a constructor matching the arguments. The
            // context type appears among them and is skipped, so a constructor of the class itself
            // is never chosen as the base.
            _context.ContextType.ForEachBaseType(fullname =>
                {
                    if (_context.ContextType.FullName == fullname)
                        return false;
                    IType baseType = _context.FindType(fullname);
                    baseCtor = _context.GetMethod(baseType, args.Pattern);
                    return baseCtor != null;
                });
            if (baseCtor == null)
                throw new NodeException("Cannot find base constructor", baseNode);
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
            IType type = getType(getArg(baseNode, 0));
            // The operand of a cast is parsed only up to its first provider. Any member access
            // after it returns through nextNode and applies to the converted value, so "(T)x.y"
            // converts x and then reads y.
            ICodeValueProvider importer = getFirstValueProvider(getArg(baseNode, 1), out nextNode);
            MethodSearchingPattern op_convert = new MethodSearchingPattern("op_Explicit");
            op_convert.IsStatic = true;
            op_convert.AddArgument(importer.ReturnedType);
            op_convert.ReturnType = type.FullName;
            // An explicit operator is searched on the source type only. The result may be null,
            // and CodeConversion receives it that way.
            IMethodInfo importFunc = _context.GetMethod(importer.ReturnedType, op_convert);
            return new CodeConversion(type, importer, importFunc, baseNode);
        }

        /// <summary>
        /// Sets the remove.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="child">The child.</param>
        private void setRemove(INodeAST parent, INodeAST child)
        {
            if (child == null)
                return;
            if (parent != null)
            {
                RemoveProvider dummy = parent.Remove;
            }
            child.Remove = RemoveProvider.GetRemove(parent.Remove, child);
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

            ICodeValueProvider semantic;
            switch (extension.NodeType)
            {
                case NodeTypes.call:
                    semantic = getCall(toExtend, extension);
                    break;
                case NodeTypes.hierarchy:
                    semantic = testDelegate(toExtend.ReturnedType, extension);
                    if (semantic == null)
                    {
                        semantic = getGetterCall(toExtend, extension);

                        // for array
                        if (extension.Indexer != null)
                            semantic = getIndexer(semantic, extension);
                    }
                    break;
                default:
                    throw new NodeException("Cannot extend value provider", extension);
            }

            return semantic;
        }

        /// <summary>
        /// Tests the delegate.
        /// </summary>
        /// <param name="calledType">Type of the caller.</param>
        /// <param name="node">The node.</param>
        /// <returns></returns>
        private ICodeValue testDelegate(IType calledType, INodeAST node)
        {
            // A node that has both a child and an indexer is never treated as a method group.
            if (node.Child != null && node.Indexer != null)
                return null;

            // A bare name that matches a method overload on the type is a method group (delegate)
            // reference, not a call. It is represented as a dirty null value because the delegate
            // itself is not modelled.
            IMethodInfo[] members = calledType.GetOverloads(node.Value);
            if (members == null || members.Length == 0)
                return null;
            IInstance instance = _services.InstanceCreator.CreateInstance("System.Null");
            instance.SetDirty();
            return new CodeValue(instance, node);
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
                case "new":
                    // "new" must be followed by exactly one constructor expression, which takes
                    // over the remove range of the "new" node.
                    if (node.Arguments.Length != 1)
                        throw new NodeException("expected constructor after new", node);
                    INodeAST ctorProvider = node.Arguments[0];
                    ctorProvider.Remove = node.Remove;
                    return getConstructorCall(ctorProvider);
                case "return":
                    // A bare "return" returns a void value.
                    if (node.Arguments.Length == 0)
                        return new CodeReturn(new CodeValue(_services.InstanceCreator.Void, node), node);
                    INodeAST returnedNode = getArg(node, 0);
                    setRemove(node, returnedNode);
                    return new CodeReturn(getValueProvider(returnedNode), node);
            }
            ICodeCall call = getOperatorCall(node);
            // "++" and "--" store the operator result back into the innermost variable or argument
            // of the operand. For "x++" this is x = op_Increment(x).
            if (resultToVariable(node.Value))
            {
                ICodeLValue lvalue = getInputVariable(call);
                return new CodeAssign(lvalue, call, node);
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
            return operation == "++" || operation == "--";
        }

        /// <summary>
        /// Gets the input variable.
        /// </summary>
        /// <param name="call">The call.</param>
        /// <returns></returns>
        /// <exception cref="ParsingException">Increment/Decrement is implemented only on local variables</exception>
        private ICodeLValue getInputVariable(ICodeCall call)
        {
            ICodeLValue value = null;
            // This descends through nested calls to the object the innermost call is made on. It
            // stops at the first one that is not a call, which must be assignable.
            while (call.CalledObject != null)
            {
                ICodeCall other = call.CalledObject as ICodeCall;
                if (other == null)
                {
                    value = call.CalledObject as ICodeLValue;
                    break;
                }
                call = other;
            }
            if (value == null)
                throw new ParsingException("Increment/Decrement is implemented only on local variables", call.Start);
            return value;
        }

        /// <summary>
        /// Gets the binary operator.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns></returns>
        private ICodeValueProvider getBinaryOperator(INodeAST node)
        {
            ICodeValueProvider semantic;
            switch (node.Value)
            {
                case "==":
                    semantic = getEquals(node);
                    break;
                case "!=":
                    semantic = getEquals(node);
                    // "!=" reuses the "==" resolution through Equals and negates the result.
                    semantic = getComplement(semantic);
                    break;
                default:
                    // Any other operator containing '=' (=, +=, <=, >=) reaches getAssign here.
                    if (node.Value.Contains('='))
                        semantic = getAssign(node);
                    else
                    {
                        semantic = getOperatorCall(node);
                    }
                    break;
            }
            return semantic;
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
            if (equation.Arguments.Length != 2)
                throw new NodeException("Syntax error in equation", equation);
            INodeAST leftArg = equation.Arguments[0];
            setRemove(equation, leftArg);
            INodeAST rightArg = equation.Arguments[1];
            setRemove(equation, rightArg);
            ICodeValueProvider obj = getValueProvider(leftArg);
            ICodeValueProvider arg = getValueProvider(rightArg);
            // "a == b" becomes a.Equals(b). The method is looked up on the left operand's type
            // with the right operand as the only argument.
            ArgumentNodesContainer call = createArgContainer("Equals", equation.Remove, new INodeAST[0], arg);
            IMethodInfo equals = _context.GetMethod(obj.ReturnedType, call.Pattern);
            if (equals == null)
                throw new NodeException("Cannot find Equals method for '==' operator", equation);
            return CodeCall.GetCall(obj, equals, _context, equation, call.Arguments);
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
            string alias;
            bool binary = false;
            // The number of operands picks between the unary and binary operator name tables. The
            // looked-up name stays the same when the string Concat rewrite changes the pattern.
            switch (node.Arguments.Length)
            {
                case 1:
                    alias = OperatorTools.GetUnaryOperatorMethod(operation);
                    break;
                case 2:
                    alias = OperatorTools.GetBinaryOperatorMethod(operation);
                    binary = true;
                    break;
                default:
                    throw new NodeException("Wrong arity on operator", node);
            }
            if (alias == null)
                throw new NodeException(string.Format("Unresolved operator: '{0}'", operation), node);
            // The left operand, or the only one, is always parsed first. resolveBinaryPattern then
            // parses the right one, keeping source evaluation order.
            ICodeValueProvider obj = getValueProvider(getArg(node, 0));
            ArgumentNodesContainer call = new ArgumentNodesContainer(alias);
            if (binary)
                obj = resolveBinaryPattern(obj, node, call);
            IType type = obj.ReturnedType;
            IMethodInfo method = _context.GetMethod(type, call.Pattern);
            if (method == null)
                throw new NodeException(string.Format("Type '{0}' doesn't implement operator method '{1}'", type.FullName, call.Pattern.Signature), node);
            return CodeCall.GetCall(obj, method, _context, node, call.Arguments);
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
            ICodeValueProvider op2Provider = getValueProvider(getArg(op2Node, 1));
            string fullname1 = op1Provider.ReturnedType.FullName;
            string fullname2 = op2Provider.ReturnedType.FullName;
            // When either operand of "+" is a string, the operator becomes a static Concat call
            // with both operands as arguments. For example, "a" + 1 becomes string.Concat("a", 1).
            // The returned provider then stands for the string type, so the method is looked up on
            // string and not on the left operand's type.
            if (fullname1 == stringFullname || fullname2 == stringFullname)
                if (args.Pattern.Signature == "op_Addition")
                {
                    args.AddArgument(op1Provider);
                    args.AddArgument(op2Provider);
                    args.Pattern.Signature = "Concat";
                    args.Pattern.IsStatic = true;
                    // This provider carries only a type, so the static Concat lookup that follows
                    // runs against System.String whatever the left operand was.
                    op1Provider = new CodeValueProvider(_context.FindType("string"), op2Node);
                }
                else
                    args.AddArgument(getValueProvider(getArg(op2Node, 1)));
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
            if (node.Arguments.Length != 2)
                throw new NodeException("syntax error in assign", node);

            INodeAST[] args = node.Arguments;
            args[0].Remove = RemoveProvider.GetRemove(node.Remove, args[0]);
            args[1].Remove = RemoveProvider.GetRemove(node.Remove, args[1]);
            INodeAST leftNode = args[0];
            ICodeValueProvider valueProvider = getValueProvider(args[1]);
            ICodeLValue lValue = testLValue(valueProvider, leftNode);
            if (lValue == null)
            {
                INodeAST lastNode;
                ICodeValueProvider before = getBeforeLastNodeProvider(leftNode, out lastNode);
                return getSetterCall(before, lastNode, valueProvider);
            }
            return new CodeAssign(lValue, valueProvider, node);
        }

        /// <summary>
        /// Tests the l value.
        /// </summary>
        /// <param name="assignedValue">The ass8 ned value.</param>
        /// <param name="lValueNode">The l value node.</param>
        /// <returns></returns>
        private ICodeLValue testLValue(ICodeValueProvider assignedValue, INodeAST lValueNode)
        {
            // An indexed or dotted left side is not a plain variable. Returning null sends the
            // assignment to a property or indexer setter call instead.
            if (lValueNode.Indexer != null)
                return null;
            // A declaration is both declared and assigned here. The assigned value doubles as the
            // type hint for "var".
            if (lValueNode.NodeType == NodeTypes.declaration)
                return getDeclaration(assignedValue, lValueNode);

            if (lValueNode.Child != null)
            {
                return null;
            }
            else
            {
                ICodeLValue localVar = testLocalVariable(lValueNode);
                if (localVar != null)
                    return localVar;
                localVar = testLocalArgument(lValueNode);
                if (localVar != null)
                    return localVar;
            }

            return null;
        }

        /// <summary>
        /// Gets the before last node provider.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="nextNode">The next node.</param>
        /// <returns></returns>
        /// <exception cref="NodeException"></exception>
        private ICodeValueProvider getBeforeLastNodeProvider(INodeAST node, out INodeAST nextNode)
        {
            ICodeValueProvider provider = null;
            nextNode = node;
            // This walks the member chain up to but excluding its last segment and builds the
            // provider for the object that owns the assigned member. For "a.b.c = v" it returns
            // the provider for "a.b", and lastNode is c.
            while (node.Child != null)
            {
                nextNode = node.Child;
                if (provider == null)
                {
                    INodeAST temp = node;
                    // The first provider may already consume several nodes, for example a dotted
                    // type name, so node is advanced through the out parameter rather than by
                    // Child.
                    provider = getFirstValueProvider(node, out node);
                    // A chain that ends right after its first provider has no member left to
                    // assign to.
                    if (node == null)
                        throw new NodeException("Expected callable object", temp);
                }
                else
                {
                    setRemove(node, nextNode);
                    provider = getExtended(provider, node);
                    node = nextNode;
                }
            }
            // A left side with a single segment, such as "P = v" where P is no local, is treated
            // as a member of the value, local or current instance.
            if (provider == null)
            {
                provider = testLocalValue(node);
                if (provider == null)
                    provider = getThis(node);
            }
            return provider;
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
            if (node.Arguments.Length != 2)
                throw new NodeException("Wrong declaration", node);
            INodeAST vInfo = node.Arguments[0];

            IType type;
            bool isConst = false;
            // "var" takes its type from the assigned value unless that value is the null literal,
            // which has no usable type. In that case, or when there is no assigned value, "var" is
            // looked up as an ordinary type name.
            if (vInfo.Value == "var" && typeHint != null && typeHint.ReturnedType.FullName != "System.Null")
            {
                type = typeHint.ReturnedType;
            }
            else
                type = getType(vInfo);
            vInfo.Remove = RemoveProvider.GetRemove(node.Remove, vInfo);
            CodeDeclaration decl = new CodeDeclaration(type, isConst, node, _services.Context);
            // The declaration is registered in the innermost open block, so it is visible to that
            // block and to blocks nested inside it.
            currBlock.Declare(decl);
            return decl;
        }

        /// <summary>
        /// Gets the indexer.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <param name="indexedNode">The indexed node.</param>
        /// <returns></returns>
        private ICodeCall getIndexer(ICodeValueProvider obj, INodeAST indexedNode)
        {
            ArgumentNodesContainer call = getIndexerArguments(indexedNode);
            call.Pattern.IsStatic = obj.IsStatic;
            // Static indexing is allowed when the indexed object is a type.
            IMethodInfo get_Item = _context.GetMethod(obj.ReturnedType, call.Pattern);
            if (get_Item == null)
                throw new NodeException("Cannot find indexer for type " + obj.ReturnedType.FullName, indexedNode);
            return CodeCall.GetCall(obj, get_Item, _context, indexedNode, call.Arguments);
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
            ArgumentNodesContainer call = getCallArguments(node);
            call.Pattern.IsStatic = obj.IsStatic;

            IMethodInfo method = _context.GetMethod(obj.ReturnedType, call.Pattern);
            // A call written without a receiver starts from an implicit "this" provider. If no
            // instance method matches, the lookup is retried as static, so that calling a static
            // method of the current type from an instance method resolves.
            if (method == null && obj.Kind == NodeKind.thisObj && !call.Pattern.IsStatic)
            {
                call.Pattern.IsStatic = true;
                method = _context.GetMethod(obj.ReturnedType, call.Pattern);
            }
            if (method == null)
                throw new NodeException("method wasnt found", node);
            return CodeCall.GetCall(obj, method, _context, node, call.Arguments);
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
            if (node.Indexer != null)
                return getIndexSetterCall(obj, node, argument);

            IMethodInfo setter = getSetter(obj.ReturnedType, node, obj.IsStatic);
            string returnedType = setter.ParametersInfo.Parameters[0].Type;
            // The assigned value must be of the setter's declared parameter type, or a type that
            // Is() accepts as that type.
            if (!argument.ReturnedType.Is(returnedType))
                throw new NodeException("type mismatch", node);
            return CodeCall.GetCall(obj, setter, _context, node, argument);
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
            ArgumentNodesContainer call = getIndexerArguments(node, argument);
            // The indexer arguments are collected under the name get_Item and then renamed. The
            // assigned value was passed as a pre-argument, so set_Item is searched as (value,
            // index...).
            call.Pattern.Signature = "set_Item";
            IMethodInfo set_Item = _context.GetMethod(obj.ReturnedType, call.Pattern);
            if (set_Item == null)
                throw new NodeException("Cannot find set_Item method for setter call", node);
            return CodeCall.GetCall(obj, set_Item, _context, node, call.Arguments);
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
            MethodSearchingPattern setCallPattern = new MethodSearchingPattern("set_" + node.Value);
            setCallPattern.IsStatic = isStatic;
            // The setter is searched with one argument typed as the null instance's creation type.
            // This matches a setter whatever its declared parameter type is, and the real type is
            // checked against the value afterwards.
            setCallPattern.AddArgument(_services.InstanceCreator.Null.CreationType);
            IMethodInfo setter = _context.GetMethod(calledType, setCallPattern);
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
            IMethodInfo getter = testGetter(obj.ReturnedType, node, obj.IsStatic);
            if (getter == null)
                throw new NodeException("getter for type " + obj.ReturnedType + " wasnt found", node);
            // A property getter is called with no arguments.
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
            MethodSearchingPattern getCallPattern = new MethodSearchingPattern("get_" + node.Value);
            getCallPattern.IsStatic = isStatic;
            IMethodInfo getter = _context.GetMethod(calledType, getCallPattern);
            return getter;
        }


        /// <summary>
        /// Gets the call arguments.
        /// </summary>
        /// <param name="callNode">The call node.</param>
        /// <returns></returns>
        private ArgumentNodesContainer getCallArguments(INodeAST callNode)
        {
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
            // Indexer arguments come from the brackets and are searched as get_Item.
            return createArgContainer("get_Item", indexedNode.Remove, indexedNode.Indexer.Arguments, preArgs);
        }

        /// <summary>
        /// Gets the initializer arguments.
        /// </summary>
        /// <param name="initNode">The init node.</param>
        /// <returns></returns>
        private ArgumentNodesContainer getInitializerArguments(INodeAST initNode)
        {
            // Initializer items become the arguments of op_Initializer, one per line of the
            // initializer body.
            return createArgContainer("op_Initializer", initNode.Remove, initNode.Subsequence.Lines);
        }

        private ArgumentNodesContainer createArgContainer(string methodName, RemoveProvider parentRemove, INodeAST[] args, params ICodeValueProvider[] preArgs)
        {
            ArgumentNodesContainer result = new ArgumentNodesContainer(methodName);
            // Pre-arguments come before the node arguments in the pattern. For an indexer setter
            // the assigned value is passed here, so it becomes the first argument of set_Item.
            if (preArgs != null)
                foreach (ICodeValueProvider arg in preArgs)
                    result.AddArgument(arg);

            bool isFirst = true;
            for (int i = 0, count = args.Length; i < count; i++)
            {
                RemoveProvider remove;
                INodeAST node = args[i];

                if (count == 1)
                    remove = RemoveProvider.GetRemove(parentRemove, node);
                else
                {
                    // With several arguments, each node's remove range also covers one neighbour's
                    // separator. The first argument takes the comma to its right and every later
                    // one the comma to its left, so removing any single argument leaves a
                    // well-formed list. With exactly one argument only the node itself is covered.
                    remove = isFirst? RemoveProvider.GetRightRemove(parentRemove, node, args[i + 1]) : RemoveProvider.GetLeftRemove(parentRemove, args[i - 1], node);
                    isFirst = false;
                }

                node.Remove = remove;
                ICodeValueProvider provider = getValueProvider(node);
                // An argument that is itself a call or constructor (anything argumented) may have
                // side effects, so its remove provider is flagged. Removal logic can then treat it
                // differently from a plain value.
                if (provider is ICodeArgumented)
                    remove.HasSideEffect = true;
                result.AddArgument(provider);
            }
            return result;
        }

        /// <summary>
        /// Gets the node indicating to some callable object.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="nextNode">The next node.</param>
        /// <returns></returns>
        private ICodeValueProvider getCallable(INodeAST node, out INodeAST nextNode)
        {
            nextNode = node.Child;
            if (nextNode != null)
                setRemove(node, nextNode);

            // "this" and "base" are handled before the variable lookup so they are never treated
            // as names.
            if (node.Value == "this")
                return new CodeThis(_context.ContextType, _isStaticMethod, node);
            else if (node.Value == "base")
            {
                nextNode = node.Child;
                setRemove(node, nextNode);
                return getBaseObj(node);
            }

            // Inside a chain start, a bare name resolves in this order: literal or local or
            // argument, then a property of the current type, then a type name.
            ICodeValueProvider local = testLocalValue(node);
            if (local != null)
                return local;

            // A property getter is searched with the current method's static flag, so static
            // methods only see static properties this way.
            IMethodInfo getter = testGetter(_context.ContextType, node, _isStaticMethod);
            if (getter != null)
                return CodeCall.GetCall(new CodeThis(_context.ContextType, _isStaticMethod, node), getter, _context, node, null);

            // Falling back to a type consumes the dotted type name. nextNode is reset to the first
            // member after it, replacing the child set above.
            IType type = getType(node, out nextNode);
            return new CodeValueProvider(type, node);
        }

        /// <summary>
        /// Gets a provider seeing to a base type constructor.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns></returns>
        private ICodeValueProvider getBaseObj(INodeAST node)
        {
            IType type = null;
            // The first base type that declares any constructor is taken as the target of "base.".
            // The context type itself is skipped.
            _context.ContextType.ForEachBaseType(f =>
                {
                    if (f == _context.ContextType.FullName)
                        return false;
                    type = _context.FindType(f);
                    // Only the type found last is kept. If no base type has a constructor, this
                    // holds the last type visited and not null.
                    return type.Constructors.Length > 0;
                });
            if (type == null)
                throw new NodeException("Cannot get base type", node);
            return new CodeValueProvider(type, node);
        }

        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <param name="node">The type hierarchy node.</param>
        /// <param name="nextNode">The next node.</param>
        /// <returns></returns>
        private IType getType(INodeAST node, out INodeAST nextNode)
        {
            // Each hierarchy segment pushes the dotted prefix built so far. For "A.B.C" the stack
            // holds "A", "A.B", "A.B.C", so popping tries the longest name first and stops at the
            // first prefix the context knows as a type.
            Stack<string> names = new Stack<string>();
            INodeAST firstUnknown = node;
            while (firstUnknown != null && firstUnknown.NodeType == NodeTypes.hierarchy)
            {
                if (names.Count == 0)
                    names.Push(firstUnknown.Value);
                else
                    names.Push(names.Peek() + "." + firstUnknown.Value);
                firstUnknown = firstUnknown.Child;
            }


            IType resultType = null;
            while (resultType == null && names.Count > 0)
                resultType = _context.FindType(names.Pop());
            if (resultType == null)
                throw new NodeException("Unexpected token", node);

            // The stack now holds only the prefixes shorter than the matched one, so one pop per
            // remaining entry advances the cursor to the last segment of the type name. For
            // "A.B.C" matched as "A.B", one pop moves from A to B.
            firstUnknown = node;
            while (names.Count > 0)
            {
                names.Pop();
                setRemove(firstUnknown, firstUnknown.Child);
                firstUnknown = firstUnknown.Child;
            }
            // The node after the type name is the first member access applied to the type. It is
            // returned through nextNode and gets its remove range from the last type segment.
            setRemove(firstUnknown, firstUnknown.Child); //last setting is out of WHILE cycle
            // Null means the whole hierarchy was a type name. typeof relies on this to reject
            // "typeof(T.Member)".
            nextNode = firstUnknown.Child;
            return resultType;
        }

        /// <summary>
        /// Gets the type expected to be stated as arguments
        /// </summary>
        /// <param name="node">The type hierarchy node.</param>
        /// <returns></returns>
        /// <exception cref="NodeException">Cannot resolve type</exception>
        private IType getType(INodeAST node)
        {
            StringBuilder alias = new StringBuilder();
            alias.Append(node.Value);
            INodeAST parentNode = node;
            while (node.Child != null)
            {
                parentNode = node;
                node = node.Child;
                alias.Append('.');
                alias.Append(node.Value);
            }
            IType type;
            // Array types are resolved through a generic alias carrying the item type and the
            // rank. For "int[,]" this requests "System.Array<System.Int32,2>" (the number of
            // indexer arguments). The indexer is read from the node before the last segment, not
            // from the last one.
            if (parentNode.Indexer == null)
                type = _context.FindType(alias.ToString());
            else
            {
                IType itemType = getArrayItemType(alias.ToString(), node);
                string aliasWithIndexer = string.Format("System.Array<{0},{1}>", itemType.FullName, parentNode.Indexer.Arguments.Length);
                type = _context.FindType(aliasWithIndexer);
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
            // typeof takes exactly one type name, with no member access after it.
            if (node.Arguments.Length != 1)
                throw new NodeException("expected argument in typeof()", node);
            INodeAST nextNode;
            IType type = getType(node.Arguments[0], out nextNode);
            if (nextNode != null)
                throw new NodeException("expected type", node);
            IInstanceCreator creator = _services.InstanceCreator;
            // A System.Type instance wrapping the resolved type is created as a constant value.
            IInstance instance = creator.CreateInstance("System.Type", type);
            if (instance == null)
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
            INodeAST methodCallNode;
            // A null instance means the creator could not represent the type.
            string typeAlias = getConstructorCallNode(constrNode, out methodCallNode);
            ArgumentNodesContainer call;
            if (constrNode.Indexer != null)
            {
                call = getIndexerArguments(methodCallNode);
                int paramCount = call.Arguments.Length;
                // For an array creation with an initializer, the rank in the alias is forced to 1
                // whatever is written inside the brackets, and the argument container is replaced
                // below by the initializer items.
                if (constrNode.Subsequence != null)
                    paramCount = 1; //for initializers add one parameter into the constructor
                IType itemType = getArrayItemType(typeAlias, constrNode);
                typeAlias = string.Format("System.Array<{0},{1}>", itemType.FullName, paramCount);
            }
            else
            {
                call = getCallArguments(methodCallNode);
            }

            // IsConstructor is set on the indexer or call pattern. The initializer branch below
            // replaces the container with a fresh one named op_Initializer, so that pattern is
            // looked up without this flag.
            call.Pattern.IsConstructor = true;

            if (constrNode.Subsequence != null)
                call = getInitializerArguments(methodCallNode);

            IType type = _context.FindType(typeAlias);
            if (type == null)
                throw new NodeException("cannot find type " + typeAlias, constrNode);

            IMethodInfo constr = _context.GetMethod(type, call.Pattern);
            if (constr == null)
                throw new NodeException("cant find constructor", constrNode);
            return new CodeConstructorCall(type, constr, call.Arguments, constrNode);
        }

        /// <summary>
        /// Gets the constructor call node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="callNode">The call node.</param>
        /// <returns></returns>
        /// <exception cref="NodeException">syntax error in constructor call</exception>
        private string getConstructorCallNode(INodeAST node, out INodeAST callNode)
        {
            callNode = node;
            StringBuilder builder = new StringBuilder();
            // The whole dotted chain after "new" becomes the type alias. The last node is kept as
            // callNode because it carries the constructor arguments or indexer. For "new A.B(x)"
            // the alias is "A.B" and callNode is B.
            do
            {
                if (node.NodeType != NodeTypes.call && node.NodeType != NodeTypes.hierarchy)
                    throw new NodeException("syntax error in constructor call", node);
                extendName(builder, node.Value);
                callNode = node;
                node = node.Child;
            } while (node != null);

            return builder.ToString();
        }

        #endregion

        #region End of tree declarations

        /// <summary>
        /// Tests for a local variable.
        /// </summary>
        /// <param name="node">The operand.</param>
        /// <returns></returns>
        private ICodeVariable testLocalVariable(INodeAST node)
        {
            VariableInfo info = testVarInfo(node.Value);
            if (info == null)
                return null;
            return new CodeVariable(info, node);
        }

        /// <summary>
        /// Tests the variable information.
        /// </summary>
        /// <param name="varName">Name of the variable.</param>
        /// <returns></returns>
        private VariableInfo testVarInfo(string varName)
        {
            int i = _blocks.Count - 1;
            VariableInfo result = null;
            for (; i >= 0; i--)
            {
                // Blocks are searched innermost first, so an inner declaration shadows an outer
                // one of the same name.
                VariableInfo temp = _blocks[i].GetVarInfo(varName);
                if (temp != null)
                {
                    result = temp;
                    break;
                }
            }
            if (result != null)
            {
                for (int k = 0; k < _blocks.Count; k++)
                    _blocks[i].AddUsedVariable(result);
            }
            return result;
        }

        /// <summary>
        /// Tests for a local argument.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns></returns>
        private ICodeArgument testLocalArgument(INodeAST node)
        {
            ArgInfo info;
            // Method parameters are checked only after locals, so a local with the same name takes
            // precedence.
            if (_arguments.TryGetValue(node.Value, out info))
                return new CodeArgument(info, node);
            return null;
        }

        /// <summary>
        /// Tests for a local variable or new value.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns></returns>
        private ICodeValueProvider testLocalValue(INodeAST node)
        {
            // Literals are tried before locals and arguments. A name that parses as a literal
            // value is never looked up as a variable.
            if (node.Value == "this")
                return getThis(node);
            ICodeValue instance = testValue(node);
            if (instance != null)
                return instance;
            ICodeVariable lVar = testLocalVariable(node);
            if (lVar == null)
                return testLocalArgument(node);
            return lVar;
        }


        /// <summary>
        /// Tests for a value.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns></returns>
        private ICodeValue testValue(INodeAST node)
        {
            IInstance instance = CSharpSyntax.GetValue(node.Value, _services);
            if (instance == null)
                return null;
            return new CodeValue(instance, node);
        }
        #endregion

        /// <summary>
        /// Gets the current type.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns></returns>
        private ICodeValueProvider getThis(INodeAST node)
        {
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
            // A missing optional argument gives null instead of an exception. getArg turns null
            // into a "Missing argument" error.
            if (parent.Arguments.Length <= index)
                return null;
            return parent.Arguments[index];
        }

        /// <summary>
        /// Gets a new argument.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="index">The index.</param>
        /// <returns></returns>
        /// <exception cref="NodeException">Missing argument</exception>
        private INodeAST getArg(INodeAST parent, int index)
        {
            INodeAST arg = testArg(parent, index);
            if (arg == null)
                throw new NodeException("Missing argument", parent);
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
            CodeFunction2 function = tree.SourceElement as CodeFunction2;
            foreach (CodeElement child in function.Children)
            {
            }

            IMethod method = _services.Analyzing.ExecutedMethod;
            if (method == null)
                throw new ParsingException("Cannot get executed method for argument parsing");

            // The static flag decides whether implicit "this" calls and property lookups look for
            // static or instance members.
            _isStaticMethod = method.MethodInfo.IsStatic;
            int parameterIndex = 0;
            foreach (IParameter arg in method.ParametersInfo.Parameters)
            {
                // Methods with a params parameter are rejected outright.
                if (arg.IsParam)
                    throw new ParsingException("Parametric arguments are not supported by this parser");

                IType argType = _context.FindType(arg.Type);
                if (argType == null)
                    throw new ParsingException(string.Format("Type {0} wasn't found", arg.Type));

                // Each parameter keeps its position in the signature. A repeated name overwrites
                // the earlier entry.
                _arguments[arg.Name] = new ArgInfo(argType, parameterIndex, arg.Name);
                parameterIndex++;
            }
        }

        /// <summary>
        /// Extends the name.
        /// </summary>
        /// <param name="builder">The builder.</param>
        /// <param name="name">The name.</param>
        private void extendName(StringBuilder builder, string name)
        {
            // Segments are joined with '.', with no dot before the first one.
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
            // Only syntax trees labelled with this language name are handled by this parser.
            get { return new string[] { "SyntaxTree_v1.0" }; }
        }

        /// <summary>
        /// Runs the test.
        /// </summary>
        /// <returns></returns>
        public static bool RunTest()
        {
            SyntaxParser parser = new SyntaxParser();
            TestingInvokeInfo info = new TestingInvokeInfo();
            List<IType> staticTypes = new List<IType>();
            TestingType aType = new TestingType("a");
            aType.AddMethod("ToString", "a");
            staticTypes.Add(aType);
            TestingExInfo ec = new TestingExInfo(staticTypes);


            info.Instructions = "var b=a.ToString().ToString()";
            info.Instructions = "var b=new a[a]";
            info.Instructions = "a[a]=a;";
            info.Instructions =
@"
{
    while(a==a){
        b=b;
    }
}
";
            SemanticParser sParser = new SemanticParser();
            IInvokeInfo tres = parser.ParseMethod(ec, info);
            SyntaxTree tree = tres.Instructions as SyntaxTree;
            sParser._services = ec;
            sParser._context = ec.Context;
            sParser.getFirstInstruction(tree.Node);

            return false;
        }


        #region Static Fields
        /// <summary>
        /// Used to detect string operands when rewriting "+" as Concat.
        /// </summary>
        private static string stringFullname = typeof(string).FullName;
        #endregion

    }
}
