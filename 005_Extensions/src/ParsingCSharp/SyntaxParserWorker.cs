using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EnvDTE;
using MEFEditor.ExtensionPoints;
using Extensions.Globals.Interfaces;
using Extensions.Globals.Primitives;
using Extensions.LanguageDefinitions;

namespace Extensions.ParsingCSharp
{
    /// <summary>
    /// Parses C# source into the syntax tree that SemanticParser reads. A method body gives a
    /// block whose lines are its statements; a field initializer gives its expression; an
    /// attribute gives the construction of the attribute ("new" over a call of its constructor).
    /// Text given as a string is read as a method body. Syntax errors raise a
    /// <see cref="ParsingException"/> at the position of the offending token.
    /// </summary>
    class SyntaxParserWorker
    {
        /// <summary>
        /// Binary operators by precedence, loosest first.
        /// </summary>
        private static readonly string[][] _binaryLevels =
        {
            new[] { "??" },
            new[] { "||" },
            new[] { "&&" },
            new[] { "|" },
            new[] { "^" },
            new[] { "&" },
            new[] { "==", "!=" },
            new[] { "<", ">", "<=", ">=" },
            new[] { "<<", ">>" },
            new[] { "+", "-" },
            new[] { "*", "/", "%" }
        };

        private static readonly HashSet<string> _assignments = new HashSet<string>
        {
            "=", "+=", "-=", "*=", "/=", "%=", "&=", "|=", "^=", "<<=", ">>=", "??="
        };

        /// <summary>
        /// Statements that the semantic model has no place for.
        /// </summary>
        private static readonly HashSet<string> _unsupportedStatements = new HashSet<string>
        {
            "foreach", "try", "throw", "using", "lock", "goto", "yield", "checked", "unchecked",
            "unsafe", "fixed"
        };

        /// <summary>
        /// Tokens after which a name followed by &lt;...&gt; is generic, and not a comparison.
        /// </summary>
        private static readonly HashSet<string> _afterTypeArguments = new HashSet<string>
        {
            "(", ")", "]", "}", ":", ";", ",", ".", "?", "==", "!=", "|", "^", "&&", "||", "&", "["
        };

        private Lexer _lexer;
        private CodeElement _element;
        private ILanguageDefinition _language;

        /// <summary>
        /// Parses the instructions of the invoke info: a code element of a method, a field or an
        /// attribute, or a string holding a method body.
        /// </summary>
        /// <returns>The syntax tree, in the language "SyntaxTree_v1.0".</returns>
        public IInvokeInfo Parse(IParsingServices services, IInvokeInfo invokeInfo)
        {
            _language = services.Context == null ? null : services.Context.Language;
            CodeNode node = parseInstructions(invokeInfo.Instructions);
            return new SyntaxInvokeInfo(new SyntaxTree(_element, node), services);
        }

        /// <summary>
        /// Parses a sample body and checks the shape of its tree.
        /// </summary>
        /// <returns>True if the tree has the expected shape.</returns>
        public bool RunTest()
        {
            var info = new TestingInvokeInfo();
            info.Instructions = "\r\n{\r\n    while(a==a){\r\n        b=b;\r\n    }\r\n}\r\n";
            var tree = (SyntaxTree)Parse(new TestingExInfo(new IType[0]), info).Instructions;

            INodeAST loop = tree.Node.Subsequence.Lines.Single();
            INodeAST assign = loop.Arguments[1].Subsequence.Lines.Single();
            return loop.Value == "while" && loop.Arguments[0].Value == "=="
                && assign.Value == "=" && assign.Arguments[1].Value == "b"
                && assign.StartingToken.Position.Offset == 31;
        }

        #region Sources

        private CodeNode parseInstructions(object instructions)
        {
            var text = instructions as string;
            if (text != null)
                return parseBody(text);

            _element = instructions as CodeElement;
            if (_element == null)
                throw new ParsingException("SyntaxParser cannot parse instructions of type " + (instructions == null ? "null" : instructions.GetType().FullName));

            switch (_element.Kind)
            {
                case vsCMElement.vsCMElementFunction:
                    return parseBody(readText(vsCMPart.vsCMPartBody));
                case vsCMElement.vsCMElementVariable:
                    return parseInitializer(readText(vsCMPart.vsCMPartWholeWithAttributes), _element.Name);
                case vsCMElement.vsCMElementAttribute:
                    return parseAttribute(readText(vsCMPart.vsCMPartWholeWithAttributes), _element.FullName);
                default:
                    throw new ParsingException("SyntaxParser cannot parse code element " + _element.Name + " of kind " + _element.Kind);
            }
        }

        /// <summary>
        /// Reads the text of a part of the element. Positions count from the part's start: the
        /// body of a method, the whole of other elements.
        /// </summary>
        private string readText(vsCMPart part)
        {
            TextPoint start = _element.GetStartPoint(part);
            return start.CreateEditPoint().GetText(_element.GetEndPoint(part));
        }

        /// <summary>
        /// A method body. Its statements are the lines of the root block, unless the whole text
        /// is one block in braces, which then is the root.
        /// </summary>
        private CodeNode parseBody(string text)
        {
            _lexer = new Lexer(text, _element, _language);
            var lines = new List<CodeNode>();
            while (!_lexer.End)
                parseStatement(lines);

            if (lines.Count == 1 && lines[0].NodeType == NodeTypes.block && lines[0].Value == "{")
                return lines[0];

            var root = new CodeNode(NodeTypes.block, "", lines.Count == 0 ? _lexer.First : lines[0].StartingToken);
            root.SetSubsequence(lines);
            if (lines.Count > 0)
                root.EndingToken = _lexer.Current.Previous;
            return root;
        }

        /// <summary>
        /// The initializer of a field: the expression after its name and '=' outside brackets
        /// (the text may declare several fields).
        /// </summary>
        private CodeNode parseInitializer(string text, string name)
        {
            _lexer = new Lexer(text, _element, _language);
            int depth = 0;
            while (!_lexer.End && !(depth == 0 && nameOf(_lexer.Current) == name && _lexer.Current.Next.Value == "="))
            {
                string bracket = _lexer.Move().Value;
                if (bracket == "(" || bracket == "[" || bracket == "{")
                    depth++;
                else if (bracket == ")" || bracket == "]" || bracket == "}")
                    depth--;
            }
            _lexer.Move();
            expect("=");
            CodeNode value = parseExpression();
            if (!_lexer.End && !isCurrent(";") && !isCurrent(","))
                throw error("Expected ';'", _lexer.Current);
            return value;
        }

        /// <summary>
        /// An attribute (Name or Name(arguments)) as the construction of its type. Named
        /// arguments set properties after the construction, so an attribute with them is the block
        /// { var attribute = new Type(positional); attribute.Name = value; ... return attribute; },
        /// whose variable is named " attribute", which no C# name can hide.
        /// Only literal values are set: others, such as an enum member (CreationPolicy.Shared),
        /// have no type in the interpreter and are left out.
        /// </summary>
        private CodeNode parseAttribute(string text, string fullName)
        {
            _lexer = new Lexer(text, _element, _language);
            if (!isName(_lexer.Current))
                throw error("Expected an attribute", _lexer.Current);
            CodeNode attribute = parsePrimary();
            if (!_lexer.End)
                throw error("Unexpected '" + _lexer.Current.Value + "'", _lexer.Current);

            INodeAST last = attribute;
            while (last.Child != null)
                last = last.Child;

            var constructor = new CodeNode(NodeTypes.call, fullName, attribute.StartingToken);
            constructor.Cover(attribute);
            var lines = new List<CodeNode>();
            foreach (CodeNode argument in last.Arguments)
            {
                if (argument.NodeType != NodeTypes.binaryOperator || argument.Value != "=")
                    constructor.AddArgument(argument);
                else if (isLiteral(argument.Arguments[1]))
                    lines.Add(assignTo(" attribute", argument.Arguments[0], argument.Arguments[1]));
            }

            var creation = new CodeNode(NodeTypes.prefixOperator, "new", attribute.StartingToken);
            creation.AddArgument(constructor);
            if (lines.Count == 0)
                return creation;

            var declaration = new CodeNode(NodeTypes.declaration, " attribute", attribute.StartingToken);
            declaration.AddArgument(new CodeNode(NodeTypes.hierarchy, "var", attribute.StartingToken));
            declaration.AddArgument(new CodeNode(NodeTypes.hierarchy, " attribute", attribute.StartingToken));
            lines.Insert(0, assignTo(null, declaration, creation));
            var result = new CodeNode(NodeTypes.prefixOperator, "return", attribute.StartingToken);
            result.AddArgument(new CodeNode(NodeTypes.hierarchy, " attribute", attribute.StartingToken));
            lines.Add(result);

            var block = new CodeNode(NodeTypes.block, "", attribute.StartingToken);
            block.SetSubsequence(lines);
            block.Cover(attribute);
            return block;
        }

        /// <summary>
        /// The assignment target = value; a target with an owner is the owner's member.
        /// </summary>
        private static CodeNode assignTo(string owner, INodeAST target, INodeAST value)
        {
            var assign = new CodeNode(NodeTypes.binaryOperator, "=", value.StartingToken);
            if (owner != null)
            {
                var ownerNode = new CodeNode(NodeTypes.hierarchy, owner, target.StartingToken);
                ownerNode.SetChild((CodeNode)target);
                target = ownerNode;
            }
            assign.AddArgument((CodeNode)target);
            assign.AddArgument((CodeNode)value);
            return assign;
        }

        #endregion

        #region Statements

        /// <summary>
        /// Reads one statement into the lines; a declaration of several variables gives a line
        /// for each of them.
        /// </summary>
        private void parseStatement(List<CodeNode> lines)
        {
            IToken token = _lexer.Current;
            switch (token.Value)
            {
                case "{":
                    lines.Add(parseBraces());
                    return;
                case ";":
                    lines.Add(new CodeNode(NodeTypes.empty, ";", _lexer.Move()));
                    return;
                case "if":
                    lines.Add(parseIf());
                    return;
                case "while":
                    lines.Add(parseWhile());
                    return;
                case "do":
                    lines.Add(parseDo());
                    return;
                case "for":
                    lines.Add(parseFor());
                    return;
                case "switch":
                    lines.Add(parseSwitch());
                    return;
                case "break":
                case "continue":
                    var keyword = new CodeNode(NodeTypes.keyword, token.Value, _lexer.Move());
                    keyword.Cover(expect(";"));
                    lines.Add(keyword);
                    return;
                case "return":
                    var ret = new CodeNode(NodeTypes.prefixOperator, "return", _lexer.Move());
                    if (!isCurrent(";"))
                        ret.AddArgument(parseExpression());
                    ret.Cover(expect(";"));
                    lines.Add(ret);
                    return;
            }

            if (_unsupportedStatements.Contains(token.Value))
                throw error("The statement '" + token.Value + "' is not supported", token);
            if (tryDeclaration(lines))
                return;

            CodeNode expression = parseExpression();
            expression.Cover(expect(";"));
            lines.Add(expression);
        }

        /// <summary>
        /// A statement that is the body of another one. A block statement (if, while...) as a
        /// body gets a block of its own, whose only line it is.
        /// </summary>
        private CodeNode parseEmbedded()
        {
            IToken start = _lexer.Current;
            var lines = new List<CodeNode>();
            parseStatement(lines);
            if (lines.Count != 1)
                throw error("Expected a single statement", start);

            CodeNode statement = lines[0];
            if (statement.NodeType != NodeTypes.block || statement.Value == "{")
                return statement;

            var body = new CodeNode(NodeTypes.block, "", statement.SourceToken);
            body.SetSubsequence(lines);
            body.StartingToken = statement.StartingToken;
            body.EndingToken = statement.EndingToken;
            return body;
        }

        private CodeNode parseBraces()
        {
            var block = new CodeNode(NodeTypes.block, "{", _lexer.Move());
            var lines = new List<CodeNode>();
            while (!isCurrent("}"))
            {
                if (_lexer.End)
                    throw error("Expected '}'", _lexer.Current);
                parseStatement(lines);
            }
            _lexer.Move();
            block.SetSubsequence(lines);
            return finishStatement(block);
        }

        private CodeNode parseIf()
        {
            var block = new CodeNode(NodeTypes.block, "if", _lexer.Move());
            block.AddArgument(parseCondition());
            block.AddArgument(parseEmbedded());
            if (isCurrent("else"))
            {
                _lexer.Move();
                block.AddArgument(parseEmbedded());
            }
            return finishStatement(block);
        }

        private CodeNode parseWhile()
        {
            var block = new CodeNode(NodeTypes.block, "while", _lexer.Move());
            block.AddArgument(parseCondition());
            block.AddArgument(parseEmbedded());
            return finishStatement(block);
        }

        /// <summary>
        /// do body while (condition); with the arguments in the order of while: condition, body.
        /// </summary>
        private CodeNode parseDo()
        {
            var block = new CodeNode(NodeTypes.block, "do", _lexer.Move());
            CodeNode body = parseEmbedded();
            expect("while");
            block.AddArgument(parseCondition());
            block.AddArgument(body);
            expect(";");
            return finishStatement(block);
        }

        /// <summary>
        /// for (init; condition; step) body: the three parts are the arguments (an omitted one is
        /// an empty node), the body is the child.
        /// </summary>
        private CodeNode parseFor()
        {
            var block = new CodeNode(NodeTypes.block, "for", _lexer.Move());
            expect("(");

            var init = new List<CodeNode>();
            if (isCurrent(";"))
                init.Add(new CodeNode(NodeTypes.empty, "", _lexer.Move()));
            else if (!tryDeclaration(init))
            {
                init.Add(parseExpression());
                init[0].Cover(expect(";"));
            }
            if (init.Count != 1)
                throw error("A for statement with several initializers is not supported", block.SourceToken);
            block.AddArgument(init[0]);

            block.AddArgument(isCurrent(";") ? new CodeNode(NodeTypes.empty, "", _lexer.Current) : parseExpression());
            expect(";");
            block.AddArgument(isCurrent(")") ? new CodeNode(NodeTypes.empty, "", _lexer.Current) : parseExpression());
            expect(")");

            CodeNode body = parseEmbedded();
            block.SetChild(body);
            block.Cover(body);
            return finishStatement(block);
        }

        /// <summary>
        /// switch (value) { sections }: the value, then a block for each case or default label,
        /// with the label as its argument and the section's statements as its lines.
        /// </summary>
        private CodeNode parseSwitch()
        {
            var block = new CodeNode(NodeTypes.block, "switch", _lexer.Move());
            block.AddArgument(parseCondition());
            expect("{");
            while (!isCurrent("}"))
            {
                IToken label = _lexer.Current;
                CodeNode section;
                if (label.Value == "case")
                {
                    section = new CodeNode(NodeTypes.block, "case", _lexer.Move());
                    section.AddArgument(parseExpression());
                }
                else if (label.Value == "default")
                    section = new CodeNode(NodeTypes.block, "default", _lexer.Move());
                else
                    throw error("Expected 'case' or 'default'", label);
                section.Cover(expect(":"));

                var lines = new List<CodeNode>();
                while (!isCurrent("case") && !isCurrent("default") && !isCurrent("}"))
                {
                    if (_lexer.End)
                        throw error("Expected '}'", _lexer.Current);
                    parseStatement(lines);
                }
                section.SetSubsequence(lines);
                if (lines.Count > 0)
                    section.Cover(lines[lines.Count - 1]);
                block.AddArgument(section);
            }
            _lexer.Move();
            return finishStatement(block);
        }

        /// <summary>
        /// The expression in the parentheses after if, while and switch.
        /// </summary>
        private CodeNode parseCondition()
        {
            expect("(");
            CodeNode condition = parseExpression();
            expect(")");
            return condition;
        }

        /// <summary>
        /// A block statement ends before its closing token, the '}' or ';' just read, so that its
        /// block ends one token further, where the token after the closing one starts.
        /// </summary>
        private CodeNode finishStatement(CodeNode statement)
        {
            statement.EndingToken = _lexer.Current.Previous.Previous;
            return statement;
        }

        /// <summary>
        /// Reads a declaration statement (type name [= value], ...;) when one starts here: a line
        /// for each variable, a declaration node (type, name) or an assignment to it.
        /// </summary>
        private bool tryDeclaration(List<CodeNode> lines)
        {
            IToken typeStart = null;
            CodeNode type = null;
            bool isDeclaration = attempt(() =>
            {
                if (isCurrent("const"))
                    _lexer.Move();
                typeStart = _lexer.Current;
                type = readType();
                IToken name = _lexer.Current;
                if (type == null || !isName(name))
                    return false;
                string after = name.Next.Value;
                return after == "=" || after == ";" || after == ",";
            });
            if (!isDeclaration)
                return false;

            lines.Add(parseDeclarator(type, true));
            while (isCurrent(","))
            {
                _lexer.Move();
                // Each variable gets a type node of its own, read again from the same tokens.
                IToken resume = _lexer.Current;
                _lexer.Reset(typeStart);
                type = readType();
                _lexer.Reset(resume);
                lines.Add(parseDeclarator(type, false));
            }
            lines[lines.Count - 1].Cover(expect(";"));
            return true;
        }

        /// <summary>
        /// One variable of a declaration. The first one starts at the type, the others at their
        /// name.
        /// </summary>
        private CodeNode parseDeclarator(CodeNode type, bool first)
        {
            IToken nameToken = _lexer.Current;
            if (!isName(nameToken))
                throw error("Expected a variable name", nameToken);
            _lexer.Move();

            var name = new CodeNode(NodeTypes.hierarchy, nameOf(nameToken), nameToken);
            var declaration = new CodeNode(NodeTypes.declaration, name.Value, nameToken);
            declaration.AddArgument(type);
            declaration.AddArgument(name);
            if (!first)
                declaration.StartingToken = nameToken;
            if (!isCurrent("="))
                return declaration;

            var assign = new CodeNode(NodeTypes.binaryOperator, "=", _lexer.Move());
            assign.AddArgument(declaration);
            assign.AddArgument(parseExpression());
            return assign;
        }

        #endregion

        #region Expressions

        private CodeNode parseExpression()
        {
            return parseAssignment();
        }

        /// <summary>
        /// Assignments bind to the right. A compound assignment x op= y keeps its operator and
        /// assigns x op y: the left side is read a second time as the first operand.
        /// </summary>
        private CodeNode parseAssignment()
        {
            IToken start = _lexer.Current;
            CodeNode left = parseBinary(0);

            string op = assignmentOperator();
            if (op == null)
            {
                string value = _lexer.Current.Value;
                if (value == "?" || value == "is" || value == "as" || value == "=>")
                    throw error("The operator '" + value + "' is not supported", _lexer.Current);
                return left;
            }

            IToken opToken = _lexer.Move();
            if (op == ">>=")
                _lexer.Move();
            CodeNode right = parseAssignment();

            if (op != "=")
            {
                IToken resume = _lexer.Current;
                _lexer.Reset(start);
                CodeNode operand = parseBinary(0);
                _lexer.Reset(resume);

                var operation = new CodeNode(NodeTypes.binaryOperator, op.Substring(0, op.Length - 1), opToken);
                operation.AddArgument(operand);
                operation.AddArgument(right);
                right = operation;
            }

            var assign = new CodeNode(NodeTypes.binaryOperator, op, opToken);
            assign.AddArgument(left);
            assign.AddArgument(right);
            return assign;
        }

        private string assignmentOperator()
        {
            IToken token = _lexer.Current;
            if (token.Value == ">" && token.Next.Value == ">=" && adjacent(token, token.Next))
                return ">>=";
            return _assignments.Contains(token.Value) ? token.Value : null;
        }

        /// <summary>
        /// Binary operators of the given precedence level and tighter, left associative.
        /// </summary>
        private CodeNode parseBinary(int level)
        {
            if (level == _binaryLevels.Length)
                return parseUnary();

            CodeNode left = parseBinary(level + 1);
            string op;
            while ((op = binaryOperator(level)) != null)
            {
                IToken opToken = _lexer.Move();
                if (op == ">>")
                    _lexer.Move();

                var node = new CodeNode(NodeTypes.binaryOperator, op, opToken);
                node.AddArgument(left);
                node.AddArgument(parseBinary(level + 1));
                left = node;
            }
            return left;
        }

        /// <summary>
        /// The operator of the level at the current token, or null. Two adjacent '&gt;' make a
        /// shift.
        /// </summary>
        private string binaryOperator(int level)
        {
            IToken token = _lexer.Current;
            string value = token.Value;
            if (value == ">" && adjacent(token, token.Next))
            {
                if (token.Next.Value == ">")
                    value = ">>";
                else if (token.Next.Value == ">=")
                    return null;
            }
            return _binaryLevels[level].Contains(value) ? value : null;
        }

        private CodeNode parseUnary()
        {
            IToken token = _lexer.Current;
            switch (token.Value)
            {
                case "+":
                case "-":
                case "!":
                case "~":
                case "++":
                case "--":
                    var node = new CodeNode(NodeTypes.prefixOperator, token.Value, _lexer.Move());
                    node.AddArgument(parseUnary());
                    return node;
                case "(":
                    CodeNode conversion = tryConversion();
                    if (conversion != null)
                        return conversion;
                    break;
            }
            return parsePrimary();
        }

        /// <summary>
        /// (Type)value, when the parentheses hold a type and a value follows that can't continue
        /// a bracketed expression; the arguments are the type and the value.
        /// </summary>
        private CodeNode tryConversion()
        {
            IToken open = _lexer.Current;
            CodeNode type = null;
            bool isConversion = attempt(() =>
            {
                _lexer.Move();
                type = readType();
                if (type == null || !isCurrent(")"))
                    return false;
                _lexer.Move();

                IToken next = _lexer.Current;
                string value = next.Value;
                if (isName(next) || isLiteral(next) || value == "(" || value == "this" || value == "base"
                    || value == "new" || value == "typeof" || value == "!" || value == "~")
                    return true;
                bool predefined = type.Child == null && CSharpSyntax.PredefinedTypes.Contains(type.Value);
                return predefined && (value == "+" || value == "-" || value == "++" || value == "--");
            });
            if (!isConversion)
                return null;

            var conversion = new CodeNode(NodeTypes.conversion, type.ToString().Replace(" ", ""), open);
            conversion.AddArgument(type);
            conversion.AddArgument(parseUnary());
            return conversion;
        }

        /// <summary>
        /// A primary expression with its member chain: names, literals, calls, indexers, new,
        /// typeof, this, base and brackets, then a postfix ++ or --.
        /// </summary>
        private CodeNode parsePrimary()
        {
            IToken token = _lexer.Current;
            CodeNode root;
            if (token.Value == "new")
                root = parseNew();
            else if (token.Value == "typeof")
            {
                root = new CodeNode(NodeTypes.call, "typeof", _lexer.Move());
                expect("(");
                CodeNode type = readType();
                if (type == null)
                    throw error("Expected a type", _lexer.Current);
                root.AddArgument(type);
                root.Cover(expect(")"));
            }
            else if (token.Value == "(")
            {
                root = new CodeNode(NodeTypes.bracket, "(", _lexer.Move());
                root.AddArgument(parseExpression());
                root.Cover(expect(")"));
            }
            else if (isLiteral(token))
                root = new CodeNode(NodeTypes.hierarchy, token.Value, _lexer.Move());
            else if (isName(token) || token.Value == "this" || token.Value == "base" || CSharpSyntax.PredefinedTypes.Contains(token.Value))
                root = parseMember();
            else
                throw error(_lexer.End ? "Unexpected end of code" : "Unexpected '" + token.Value + "'", token);

            CodeNode tail = root;
            while (true)
            {
                if (isCurrent("."))
                {
                    _lexer.Move();
                    if (!isName(_lexer.Current))
                        throw error("Expected a name after '.'", _lexer.Current);
                    CodeNode member = parseMember();
                    tail.SetChild(member);
                    tail = member;
                }
                else if (isCurrent("["))
                {
                    if (tail.Indexer != null)
                        throw error("Indexing the result of an indexer is not supported", _lexer.Current);
                    _lexer.Move();
                    tail.SetIndexer(readList(parseExpression, "]"));
                    tail.Cover(_lexer.Current.Previous);
                }
                else
                    break;
            }
            root.Cover(_lexer.Current.Previous);

            if (isCurrent("++") || isCurrent("--"))
            {
                var post = new CodeNode(NodeTypes.postOperator, _lexer.Current.Value, _lexer.Move());
                post.AddArgument(root);
                return post;
            }
            return root;
        }

        /// <summary>
        /// A name with its type arguments, and its arguments when it is called.
        /// </summary>
        private CodeNode parseMember()
        {
            IToken nameToken = _lexer.Move();
            var node = new CodeNode(NodeTypes.hierarchy, nameOf(nameToken), nameToken);

            if (isCurrent("<"))
            {
                IToken less = _lexer.Current;
                string typeArguments = readTypeArguments();
                if (!string.IsNullOrEmpty(typeArguments) && (_lexer.End || _afterTypeArguments.Contains(_lexer.Current.Value)))
                {
                    node.Value += typeArguments;
                    node.Cover(_lexer.Current.Previous);
                }
                else
                    _lexer.Reset(less);
            }

            if (isCurrent("("))
            {
                _lexer.Move();
                node.NodeType = NodeTypes.call;
                foreach (CodeNode argument in readList(parseExpression, ")"))
                    node.AddArgument(argument);
                node.Cover(_lexer.Current.Previous);
            }
            return node;
        }

        /// <summary>
        /// new Type(arguments), new Type[sizes] or either with an initializer { items }: the
        /// argument is the type's name chain, whose last node holds the arguments, the sizes as
        /// its indexer and the items as its lines.
        /// </summary>
        private CodeNode parseNew()
        {
            var creation = new CodeNode(NodeTypes.prefixOperator, "new", _lexer.Move());
            if (isCurrent("[") || isCurrent("{"))
                throw error("Anonymous types and implicitly typed arrays are not supported", _lexer.Current);

            CodeNode root = null;
            CodeNode last = null;
            do
            {
                if (last != null)
                    _lexer.Move();
                IToken nameToken = _lexer.Current;
                if (!isName(nameToken) && !CSharpSyntax.PredefinedTypes.Contains(nameToken.Value))
                    throw error("Expected a type after 'new'", nameToken);
                _lexer.Move();

                var part = new CodeNode(NodeTypes.hierarchy, nameOf(nameToken), nameToken);
                string typeArguments = readTypeArguments();
                if (typeArguments == null)
                    throw error("Invalid type arguments", _lexer.Current);
                part.Value += typeArguments;
                part.Cover(_lexer.Current.Previous);

                if (root == null)
                    root = part;
                else
                    last.SetChild(part);
                last = part;
            }
            while (isCurrent("."));

            if (isCurrent("("))
            {
                _lexer.Move();
                last.NodeType = NodeTypes.call;
                foreach (CodeNode argument in readList(parseExpression, ")"))
                    last.AddArgument(argument);
            }
            else if (isCurrent("["))
            {
                _lexer.Move();
                if (isCurrent(",") || isCurrent("]"))
                {
                    // Rank without sizes, as in new int[,] { ... }.
                    while (isCurrent(","))
                        _lexer.Move();
                    expect("]");
                    last.SetIndexer(new CodeNode[0]);
                }
                else
                    last.SetIndexer(readList(parseExpression, "]"));
            }
            else if (!isCurrent("{"))
                throw error("Expected '(', '[' or '{' after the type", _lexer.Current);
            last.Cover(_lexer.Current.Previous);
            root.Cover(last);

            if (isCurrent("{"))
            {
                _lexer.Move();
                last.SetSubsequence(readList(parseInitializerItem, "}"));
            }

            creation.AddArgument(root);
            creation.Cover(_lexer.Current.Previous);
            return creation;
        }

        private CodeNode parseInitializerItem()
        {
            if (isCurrent("{"))
                throw error("Nested initializers are not supported", _lexer.Current);
            return parseExpression();
        }

        /// <summary>
        /// Items separated by commas up to the closing token, which is read too.
        /// </summary>
        private List<CodeNode> readList(GetNextTree readItem, string closing)
        {
            var items = new List<CodeNode>();
            while (!isCurrent(closing))
            {
                items.Add(readItem());
                if (!isCurrent(closing))
                    expect(",");
            }
            _lexer.Move();
            return items;
        }

        #endregion

        #region Types

        /// <summary>
        /// Reads a type (a dotted name with type arguments, '?' and one array rank) as a chain of
        /// names; an array rank is an indexer with an empty node for each dimension. Gives null,
        /// and reads nothing, when no type starts here.
        /// </summary>
        private CodeNode readType()
        {
            IToken start = _lexer.Current;
            CodeNode root = null;
            CodeNode last = null;
            do
            {
                if (last != null)
                    _lexer.Move();
                IToken nameToken = _lexer.Current;
                bool predefined = CSharpSyntax.PredefinedTypes.Contains(nameToken.Value);
                if (!isName(nameToken) && !(predefined && last == null))
                {
                    _lexer.Reset(start);
                    return null;
                }
                _lexer.Move();

                var part = new CodeNode(NodeTypes.hierarchy, nameOf(nameToken), nameToken);
                string typeArguments = readTypeArguments();
                if (typeArguments != null)
                    part.Value += typeArguments;
                part.Cover(_lexer.Current.Previous);

                if (root == null)
                    root = part;
                else
                    last.SetChild(part);
                last = part;
                if (predefined)
                    break;
            }
            while (isCurrent(".") && isName(_lexer.Current.Next));

            if (isCurrent("?"))
                last.Value += _lexer.Move().Value;
            if (isCurrent("[") && (_lexer.Current.Next.Value == "]" || _lexer.Current.Next.Value == ","))
            {
                var dimensions = new List<CodeNode>();
                do
                    dimensions.Add(new CodeNode(NodeTypes.empty, "", _lexer.Move()));
                while (isCurrent(","));
                expect("]");
                last.SetIndexer(dimensions);
                last.Cover(_lexer.Current.Previous);
            }
            root.Cover(_lexer.Current.Previous);
            return root;
        }

        /// <summary>
        /// Reads &lt;type, ...&gt; as text without spaces. Gives "" when no '&lt;' is here, null
        /// (having read nothing) when the brackets hold no type arguments.
        /// </summary>
        private string readTypeArguments()
        {
            if (!isCurrent("<"))
                return "";

            IToken less = _lexer.Current;
            bool isTypeArguments = attempt(() =>
            {
                do
                {
                    _lexer.Move();
                    if (readType() == null)
                        return false;
                }
                while (isCurrent(","));
                if (!isCurrent(">"))
                    return false;
                _lexer.Move();
                return true;
            });
            if (!isTypeArguments)
                return null;

            var text = new StringBuilder();
            for (IToken token = less; token != _lexer.Current; token = token.Next)
                text.Append(token.Value);
            return text.ToString();
        }

        #endregion

        #region Tokens

        /// <summary>
        /// Runs the reading; when it fails, the lexer goes back to where it started.
        /// </summary>
        private bool attempt(BoolAction reading)
        {
            IToken start = _lexer.Current;
            if (reading())
                return true;
            _lexer.Reset(start);
            return false;
        }

        private bool isCurrent(string value)
        {
            return _lexer.Current.Value == value;
        }

        /// <summary>
        /// Reads the expected token, or raises the syntax error at the current one.
        /// </summary>
        private IToken expect(string value)
        {
            if (!isCurrent(value))
                throw error("Expected '" + value + "'", _lexer.Current);
            return _lexer.Move();
        }

        /// <summary>
        /// An identifier that is no keyword.
        /// </summary>
        private static bool isName(IToken token)
        {
            string value = token.Value;
            if (value.Length == 0 || !(char.IsLetter(value[0]) || value[0] == '_' || value[0] == '@'))
                return false;
            return !CSharpSyntax.Keywords.Contains(value);
        }

        private static bool isLiteral(IToken token)
        {
            string value = token.Value;
            if (value == "true" || value == "false" || value == "null")
                return true;
            if (value.Length == 0)
                return false;
            char first = value[0];
            return char.IsDigit(first) || first == '"' || first == '\'' || value.StartsWith("@\"")
                || (first == '.' && value.Length > 1);
        }

        /// <summary>
        /// The name of an identifier, without the '@' of a verbatim one.
        /// </summary>
        private static string nameOf(IToken token)
        {
            return token.Value.StartsWith("@") ? token.Value.Substring(1) : token.Value;
        }

        /// <summary>
        /// A node that is a single literal token.
        /// </summary>
        private static bool isLiteral(INodeAST node)
        {
            return node.StartingToken == node.EndingToken && isLiteral(node.StartingToken);
        }

        private static bool adjacent(IToken first, IToken second)
        {
            return second != null && first.Position.Offset + first.Value.Length == second.Position.Offset;
        }

        private static ParsingException error(string message, IToken token)
        {
            return new ParsingException(message, token.Position);
        }

        #endregion
    }
}
