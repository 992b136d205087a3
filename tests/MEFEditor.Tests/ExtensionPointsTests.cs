/*
 * Exercises the ExtensionPoints rules directly, without opening a solution: overload matching in
 * MethodTools, position mapping in StandardTransformations, and removing and accepting in
 * StandardEditations and the related editations. It also covers RuntimeTypeDefinition merging,
 * native method definitions, operator names and array indexing. Most edit tests work on Buffer, an
 * ILanguageDefinition over a plain string, and on Run, which records a script in the interpreter's
 * analyzing so that interpreted lines and variable scopes exist to be removed, moved or written
 * behind. Assertions compare Buffer.Text and check, through markers found by IndexOf in the edited
 * text, where mapped positions land. The constructor ignores the fixture it receives.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Extensions.ParsingCSharp;
using MEFEditor.ExtensionPoints;
using MEFEditor.Main.ObjectModel;
using MEFEditor.Main.ObjectModel.Executing;
using MEFEditor.Main.Tools;
using MEFEditor.Main.TypeSystem;
using MEFEditor.Main.TypeSystem.Internals;
using MEFEditor.Main.TypeSystem.Primitives;
using Xunit;
using CallInfo = MEFEditor.Main.ObjectModel.CallInfo;
using MethodSearchingPattern = Extensions.Globals.Primitives.MethodSearchingPattern;
using ArgumentWriter = Extensions.Interpreting.Editations.ArgumentWriter;
using CodeNode = Extensions.Globals.Primitives.CodeNode;
using NodeTools = Extensions.Globals.CodeInstructions.NodeTools;
using NodeTypes = Extensions.Globals.Primitives.NodeTypes;
using RemoveProvider = Extensions.Globals.Primitives.RemoveProvider;
using TestingContext = Extensions.Globals.Primitives.TestingContext;
using TestingExInfo = Extensions.Globals.Primitives.TestingExInfo;
using TestingInvokeInfo = Extensions.Globals.Primitives.TestingInvokeInfo;
using Token = Extensions.Globals.Primitives.Token;

namespace MEFEditor.Tests
{
    /// <summary>
    /// The rules of MEFEditor.ExtensionPoints that the editor's jobs rest on: method matching, the
    /// editing transformations and editations, and the native type definitions.
    /// </summary>
    [Collection("Main services")]
    public class ExtensionPointsTests
    {
        /// <summary>
        /// There are three statements of the form "var name = new X();", one per line. Run takes
        /// the second word of each as the variable name. Markers such as "new B" or "var late"
        /// occur once, so IndexOf finds them unambiguously.
        /// </summary>
        private const string Code = "var owner = new A();\nvar part = new B();\nvar late = new C();\n";

        /// <summary>
        /// Runtime is used to look up types such as System.Int32 by full name.
        /// </summary>
        private static IAssembly Runtime => AssemblyLoader.Runtime;
        /// <summary>
        /// This creator comes from its own CrossCallData. It makes values and instances that have
        /// no scope in any Run.
        /// </summary>
        private readonly IInstanceCreator _creator = new CrossCallData().InstanceCreator;

        public ExtensionPointsTests(MainServicesFixture services)
        {
        }

        /// <summary>
        /// Stand-in of the editor's source documents: a text that the language writes into at once.
        /// </summary>
        private class Buffer : ILanguageDefinition
        {
            /// <summary>
            /// The current text; every Write replaces it, so tests read the edited code from here.
            /// </summary>
            public string Text;

            public Buffer(string text)
            {
                Text = text;
            }

            /// <summary>
            /// Positions use the buffer both as their language and as their source element.
            /// </summary>
            public IPosition At(int offset) => new DefaultPosition(this, offset, this);
            public string[] Languages => new[] { "buffer" };
            public object Read(IPosition position, int length) => Text.Substring(position.Offset, length);
            /// <summary>
            /// The write removes length characters at the offset and then inserts the data, so
            /// length 0 is a pure insertion. For example, Write("x", At(2), 1) on "abcd" gives
            /// "abxd".
            /// </summary>
            public void Write(object data, IPosition position, int length) => Text = Text.Remove(position.Offset, length).Insert(position.Offset, (string)data);
            public int Length(object element) => ((string)element).Length;
            /// <summary>
            /// Builds call text with commas and no spaces: Call("owner", "Add", "part") gives
            /// "owner.Add(part)", and Line then adds ";\n".
            /// </summary>
            public object Call(object calledObject, string functionName, params object[] arguments) => calledObject + "." + functionName + "(" + string.Join(",", arguments) + ")";
            public object Line(object data) => data + ";\n";
            /// <summary>
            /// Writes already went into Text, so there is nothing to flush.
            /// </summary>
            public bool Flush() => true;
            public bool CanNavigate(IPosition position) => false;
            public void Navigate(IPosition position) { }
            /// <summary>
            /// The tests here never create objects, declarations or literals through this language;
            /// these members throw NotSupportedException.
            /// </summary>
            public object CreateObject(string varName, IType type, object[] arguments, IContext context) => throw new NotSupportedException();
            public object Declaration(string varName, IType type, IContext context) => throw new NotSupportedException();
            public object StringLiteral(string str) => throw new NotSupportedException();
            public object TypeOf(IType type, IContext context) => throw new NotSupportedException();
            public object AddArgument(object data, ArgumentKind kind) => throw new NotSupportedException();
        }

        /// <summary>
        /// The edit that the editor view starts from: nothing changed.
        /// </summary>
        private class Identity : IEditTransformation
        {
            /// <summary>
            /// Maps every position and line to itself.
            /// </summary>
            public IPosition Map(IPosition position) => position;
            public IInterpretedLine Map(IInterpretedLine line) => line;
        }

        /// <summary>
        /// A run of the buffer's code recorded as the interpreter records it: each text line is a
        /// statement <c>var name = ...;</c> that puts a new instance into its variable.
        /// </summary>
        private class Run
        {
            public readonly Buffer Code;
            public readonly IInterpretedLine[] Lines;
            /// <summary>
            /// Maps each variable name to the object instance created for it, keyed by the second
            /// word of its statement.
            /// </summary>
            public readonly Dictionary<string, IInstance> Variables = new Dictionary<string, IInstance>();

            public Run(string code)
            {
                Code = new Buffer(code);
                // The run stands for a method whose body is the buffer; Object's ToString lends it its
                // empty parameter list. Pushing the call gives it the editor's analyzing.
                var data = new CrossCallData();
                var type = Runtime.FindType("System.Object");
                var method = type.GetMethod(type.GetOverloads("ToString").Single());
                // Runs a fresh System.Object instance of the same type as the call's receiver.
                var info = new ExecInfo(data, (Instance)data.InstanceCreator.CreateInstance(type), null);
                info.SetContext(new Context(type, method.InvokeInfo, data));
                data.Push(info, method);

                var lines = new List<IInterpretedLine>();
                int start = 0;
                // TrimEnd drops the final line break, so Split gives one statement per line and no
                // empty one at the end (three for Code).
                foreach (var statement in code.TrimEnd('\n').Split('\n'))
                {
                    // The line spans from the first non-space character to the end of the
                    // statement, excluding "\n". For example, "var owner = new A();" spans offsets
                    // 0 to 20, and the next statement starts at 21.
                    info.Analyzing.SetLine(Code.At(start + statement.Length - statement.TrimStart().Length), Code.At(start + statement.Length));
                    var name = statement.Trim().Split(' ')[1];
                    Variables[name] = data.InstanceCreator.CreateInstance(type);
                    // Opening a scope on the current line ties the variable's instance to the line
                    // that assigns it.
                    info.Analyzing.BeginScope(Variables[name], name);
                    lines.Add(info.Analyzing.CurrentLine);
                    start += statement.Length + 1;
                }
                // Pop happens only after every line is recorded, so all the lines belong to one
                // call.
                data.Pop();
                Lines = lines.ToArray();
            }

            /// <summary>Where the text first shows the marker.</summary>
            public IPosition At(string marker) => Code.At(Code.Text.IndexOf(marker));

            /// <summary>Checks that the position points at the marker in the edited text.</summary>
            public void AssertAt(string marker, IPosition position) => Assert.Equal(Code.Text.IndexOf(marker), position.Offset);
        }

        /// <summary>
        /// Operators as the C# compiler names them, for <see cref="OperatorTools"/>.
        /// </summary>
        private class Operand
        {
            /// <summary>
            /// Only the method names the compiler gives these operators are used, e.g. op_Addition;
            /// the bodies return arbitrary values.
            /// </summary>
            public static Operand operator +(Operand a, Operand b) => a;
            public static Operand operator -(Operand a, Operand b) => a;
            public static Operand operator <<(Operand a, int b) => a;
            public static bool operator ==(Operand a, Operand b) => true;
            public static bool operator !=(Operand a, Operand b) => false;
            public static bool operator <=(Operand a, Operand b) => true;
            public static bool operator >=(Operand a, Operand b) => true;
            public static Operand operator -(Operand a) => a;
            public static Operand operator !(Operand a) => a;
            public static Operand operator ++(Operand a) => a;
            public static bool operator true(Operand a) => true;
            public static bool operator false(Operand a) => false;
            /// <summary>
            /// Defining == and != without overriding Equals and GetHashCode draws compiler
            /// warnings.
            /// </summary>
            public override bool Equals(object obj) => false;
            public override int GetHashCode() => 0;
        }

        /// <summary>
        /// A type definition written as extensions write theirs, for the rules that no built-in
        /// definition reaches.
        /// </summary>
        private class ProbeDefinition : RuntimeTypeDefinition
        {
            /// <summary>
            /// Fills the protected fields of RuntimeTypeDefinition directly; null arrays and a null
            /// base type are allowed, as the merge test shows.
            /// </summary>
            public ProbeDefinition(IMethodDefinition[] methodDefinitions, string baseType, params string[] interfaces)
            {
                _rawName = "Probe";
                _methodDefinitions = methodDefinitions;
                _baseType = baseType;
                _interfaces = interfaces;
            }

            /// <summary>
            /// Makes the protected TestValueField callable from the test.
            /// </summary>
            public bool Test<T>(T value, ITypeLoadingConnector connector, string dataField) => TestValueField(value, connector, dataField);

            public override bool PreloadRoutines(ITypeLoadingConnector connector, IAssembly runtime) => true;
        }

        /// <summary>
        /// The overload that the pattern, completed with the argument types, finds.
        /// </summary>
        private static IMethodInfo match(IType type, MethodSearchingPattern pattern, params IType[] argumentTypes)
        {
            // Argument types are added to the given pattern in order, so a pattern object serves
            // one lookup only. The result is null when no overload fits.
            foreach (var argumentType in argumentTypes)
                pattern.AddArgument(argumentType);
            return MethodTools.GetOverloadMatch(type, pattern);
        }

        private IInstance value(object data)
        {
            // Wraps a CLR value as an instance of its CLR full name, e.g. "text" becomes a
            // System.String instance and 2 a System.Int32 instance.
            return _creator.CreateInstance(data.GetType().FullName, data);
        }

        [Fact]
        public void MethodTools_MatchOverloadsByArgumentsFlagsAndDeclaration()
        {
            IType intType = Runtime.FindType("System.Int32"), stringType = Runtime.FindType("System.String"), objectType = Runtime.FindType("System.Object");
            IType catalog = Runtime.FindType("System.ComponentModel.Composition.Hosting.TypeCatalog");
            IType aggregate = Runtime.FindType("System.ComponentModel.Composition.Hosting.AggregateCatalog");
            IType container = Runtime.FindType("System.ComponentModel.Composition.Hosting.CompositionContainer");

            // Int32 has Equals(Int32) and Equals(Object); an Int32 argument selects the first, a
            // String argument the second.
            Assert.Equal("System.Int32", match(intType, new MethodSearchingPattern("Equals"), intType).ParametersInfo.Parameters[0].Type);
            Assert.Equal("System.Object", match(intType, new MethodSearchingPattern("Equals"), stringType).ParametersInfo.Parameters[0].Type);
            // Two catalog arguments match a constructor with a single parameter, and no arguments
            // match the parameterless one.
            Assert.Single(match(aggregate, new MethodSearchingPattern("new") { IsConstructor = true }, catalog, catalog).ParametersInfo.Parameters);
            Assert.Empty(match(aggregate, new MethodSearchingPattern("new") { IsConstructor = true }).ParametersInfo.Parameters);
            // A string among the catalog arguments leaves no matching constructor.
            Assert.Null(match(aggregate, new MethodSearchingPattern("new") { IsConstructor = true }, catalog, stringType));
            // A constructor is not found by its type's name without IsConstructor.
            Assert.Null(match(container, new MethodSearchingPattern("CompositionContainer"), catalog));
            // Concat is static, so it matches only when the pattern sets IsStatic.
            Assert.Null(match(stringType, new MethodSearchingPattern("Concat"), stringType));
            Assert.NotNull(match(stringType, new MethodSearchingPattern("Concat") { IsStatic = true }, stringType));
            // ReturnType filters by the full name of the result type.
            Assert.Null(match(objectType, new MethodSearchingPattern("ToString") { ReturnType = "System.Int32" }));
            Assert.NotNull(match(objectType, new MethodSearchingPattern("ToString") { ReturnType = "System.String" }));

            var compose = container.GetOverloads("Compose").Single();
            // int.MaxValue marks a failed match: a missing argument, an extra argument or a wrong
            // type. A null argument fits the Compose parameter with the value 0.
            Assert.Equal(int.MaxValue, compose.Match(new IInstance[0]));
            Assert.Equal(int.MaxValue, objectType.GetOverloads("ToString").Single().Match(new[] { value("extra") }));
            Assert.Equal(int.MaxValue, compose.Match(new[] { value("not a batch") }));
            Assert.Equal(0, compose.Match(new IInstance[] { null }));

            var objectEquals = objectType.GetOverloads("Equals").Single();
            var intEquals = intType.GetOverloads("Equals").Single(method => method.ParametersInfo.Parameters[0].Type == "System.Int32");
            // For Object.Equals, the declaration match among Int32's Equals overloads is the one
            // taking System.Object. Int32's Equals(Int32) has no counterpart among Object's
            // overloads, and different names never match.
            Assert.Equal("System.Object", MethodTools.GetDeclarationMatch(objectEquals, intType.GetOverloads("Equals")).ParametersInfo.Parameters[0].Type);
            Assert.Null(MethodTools.GetDeclarationMatch(intEquals, objectType.GetOverloads("Equals")));
            Assert.Null(MethodTools.GetDeclarationMatch(objectType.GetOverloads("GetType").Single(), objectType.GetOverloads("ToString")));
        }

        [Fact]
        public void Transformations_EditTheCodeAndMapPositionsIntoIt()
        {
            var run = new Run(Code);
            IInterpretedLine owner = run.Lines[0], part = run.Lines[1], late = run.Lines[2];
            IPosition newA = run.At("new A"), newB = run.At("new B"), newC = run.At("new C");

            // Inserts five characters at part's line start. Positions before the insertion keep
            // their offset, while positions at or after it move by 5.
            var written = StandardTransformations.Write(part.LineStart, new Identity(), "x();\n");
            Assert.Equal("var owner = new A();\nx();\nvar part = new B();\nvar late = new C();\n", run.Code.Text);
            run.AssertAt("new A", written.Map(newA));
            // part's own start maps behind the inserted text, onto "var part" rather than onto
            // "x();".
            run.AssertAt("var part", written.Map(part.LineStart));
            run.AssertAt("new C", written.Map(newC));

            // Both ends are mapped through the earlier write before removing, so the range is
            // exactly "var part = new B();\n" in the current text.
            var removed = StandardTransformations.Remove(written.Map(part.LineStart), written.Map(late.LineStart), written);
            Assert.Equal("var owner = new A();\nx();\nvar late = new C();\n", run.Code.Text);
            // A removed line maps to null, while a line outside the range maps to itself.
            Assert.Null(removed.Map(part));
            Assert.Same(late, removed.Map(late));
            // A position inside the removed text ("new B") maps to the end of the removal, where
            // "var late" now starts.
            run.AssertAt("var late", removed.Map(newB));
            run.AssertAt("new C", removed.Map(newC));

            // Moves owner's statement behind late's, leaving its line break at the front: the text
            // becomes "\nx();\nvar late = new C();var owner = new A();\n".
            var shifted = StandardTransformations.GetShifting(owner, late, removed);
            Assert.Equal("\nx();\nvar late = new C();var owner = new A();\n", run.Code.Text);
            run.AssertAt("new A", shifted.Map(newA));
            run.AssertAt("new C", shifted.Map(newC));
            run.AssertAt("var late", late.GetStart(shifted));
        }

        /// <summary>
        /// Parses the code and gives the providers that the semantic parser makes for its first line,
        /// a call statement of two arguments: the statement's, the call's and each argument's, the
        /// second one optional.
        /// </summary>
        private static RemoveProvider[] callStatementProviders(Buffer code)
        {
            // The test context gets the buffer as its language, so the providers made from the
            // parsed tokens write into this buffer.
            var services = new TestingExInfo(new IType[0]);
            ((TestingContext)services.Context).Language = code;
            var parsed = new SyntaxParserWorker().Parse(services, new TestingInvokeInfo { Instructions = code.Text });
            var line = ((SyntaxTree)parsed.Instructions).Node.Subsequence.Lines[0];
            var arguments = line.Child.Arguments;

            // Only the statement's provider is made with true. The Remove test shows a removal
            // from the first argument climbing up to it.
            var statement = RemoveProvider.GetRemove(null, line, true);
            var call = RemoveProvider.GetRemove(statement, line.Child, false);
            // For arguments a and b, the second provider's removal takes the separator to its
            // left, so removing it alone turns "(a, b)" into "(a)".
            var first = RemoveProvider.GetRightRemove(call, arguments[0], arguments[1]);
            var second = RemoveProvider.GetLeftRemove(call, arguments[0], arguments[1]);
            // Being optional lets the second argument be removed alone, without its call.
            second.IsOptional = true;
            return new[] { statement, call, first, second };
        }

        [Fact]
        public void Remove_GoesUpToARemovableProviderAndTakesItsChildren()
        {
            var code = new Buffer("{\n    owner.Add(a, b);\n    var c = a;\n}\n");
            var providers = callStatementProviders(code);
            RemoveProvider statement = providers[0], call = providers[1], first = providers[2], second = providers[3];

            // The optional argument goes by itself, and it is the only provider reported.
            var alone = StandardEditations.Remove(second, new Identity());
            Assert.Equal("{\n    owner.Add(a);\n    var c = a;\n}\n", code.Text);
            Assert.Equal(new IRemoveProvider[] { second }, alone.RemovedProviders);

            // The first argument is not optional, so the removal goes up to the statement and
            // deletes the whole line with its indentation. Every provider under the statement is
            // listed, including the second argument already removed.
            var whole = StandardEditations.Remove(first, alone.RemoveTransformation);
            Assert.Equal("{\n    var c = a;\n}\n", code.Text);
            Assert.Equal(new IRemoveProvider[] { statement, call, first, second }, whole.RemovedProviders);

            // A provider that is already gone changes nothing: the same transformation comes back
            // and no providers are listed.
            var again = StandardEditations.Remove(second, whole.RemoveTransformation);
            Assert.Same(whole.RemoveTransformation, again.RemoveTransformation);
            Assert.Empty(again.RemovedProviders);
            Assert.Equal("{\n    var c = a;\n}\n", code.Text);
        }

        /// <summary>
        /// A line whose tokens have no token before or after them, as at the very start and end of
        /// a source.
        /// </summary>
        [Fact]
        public void NodeStartAndWholeLineRemove_WithoutNeighbouringTokens()
        {
            var code = new Buffer("a;");
            // Token arguments of null give this token no neighbours; ";" at offset 1 gets "a" as
            // its previous token.
            var first = new Token(null, "a", 0, null, code);
            var line = new CodeNode(NodeTypes.hierarchy, "a", first) { EndingToken = new Token(null, ";", 1, first, code) };

            // With no previous token, the node starts at its first token, offset 0.
            Assert.Equal(0, NodeTools.NodeStart(line).Offset);
            // The whole-line removal ends at offset 2, right after ";", the end of the
            // two-character text.
            Assert.Equal(2, RemoveProvider.GetRemove(null, line, true).RemEnd.Offset);
        }

        [Fact]
        public void ArgumentWriter_WritesWhereEarlierEditsMovedTheArgument()
        {
            var code = new Buffer("owner.Add(a, b);\n");
            var moved = StandardTransformations.Write(code.At(0), new Identity(), "x();\n");
            // Offsets 10 and 11 delimit "a" in the original text. After the five-character
            // insertion, the writer maps them to 15 and 16 through the given transformation.
            new ArgumentWriter(code.At(10), code.At(11)).Write("c", moved);
            Assert.Equal("x();\nowner.Add(c, b);\n", code.Text);
        }

        [Fact]
        public void RemoveEditation_RunsTheAfterRemoveOfEachRemovedProviderOnce()
        {
            // The Run serves only to provide a containing method for the editation.
            var line = new Run(Code).Lines[0];
            foreach (var childFirst in new[] { true, false })
            {
                var code = new Buffer("{\n    owner.Add(a, b);\n    var c = a;\n}\n");
                var providers = callStatementProviders(code);
                RemoveProvider first = providers[2], second = providers[3];
                int runs = 0;
                // Counts the callbacks and returns the transformation unchanged.
                second.AfterRemove = (transformation, removed) => { runs++; return transformation; };

                // Removing the first argument takes the whole statement, the second argument with it.
                var editation = new Main.Editations.InstanceRemoveEditation(line.ContainingMethod);
                // Both orders are tried; in each, the second argument is registered itself and is
                // also a child of the statement that the first argument's removal takes.
                foreach (var provider in childFirst ? new[] { second, first } : new[] { first, second })
                    editation.AddRemovingProvider(provider, line);
                editation.MakeTransformation(new Identity());

                Assert.Equal("{\n    var c = a;\n}\n", code.Text);
                // In either order the callback runs once, although the second provider is reached
                // twice.
                Assert.Equal(1, runs);
            }
        }

        [Fact]
        public void IsLEQAndGetLineInScope_FollowTheEditedOrder()
        {
            var run = new Run(Code);
            var identity = new Identity();
            IInterpretedLine owner = run.Lines[0], part = run.Lines[1], late = run.Lines[2];
            // Leading spaces put this line at offset 50, after every line of Code, but in a
            // different buffer.
            var otherSource = new Run(new string(' ', 50) + "var other = new D();\n").Lines[0];

            Assert.True(StandardEditations.IsLEQ(owner, part, identity));
            Assert.False(StandardEditations.IsLEQ(part, owner, identity));
            // null counts as coming before any line, while no line comes before null.
            Assert.True(StandardEditations.IsLEQ(null, owner, identity));
            Assert.False(StandardEditations.IsLEQ(owner, null, identity));
            // Lines in different sources are not ordered, even though offset 50 is larger.
            Assert.False(StandardEditations.IsLEQ(part, otherSource, identity));

            // part is assigned before late, so it is already in scope there and no edit is needed:
            // the same transformation comes back.
            var inScope = StandardEditations.GetLineInScope(run.Variables["part"], late, identity);
            Assert.Same(identity, inScope.Transformation);
            Assert.Equal("part", inScope.Scope.VariableName);
            // An instance without any scope yields null.
            Assert.Null(StandardEditations.GetLineInScope(_creator.CreateInstance("System.Object"), late, identity));

            // late is assigned after owner, so owner's statement is moved behind late's to bring
            // late into scope. The edited text shows the same move as GetShifting.
            var moved = StandardEditations.GetLineInScope(run.Variables["late"], owner, identity);
            Assert.Equal("late", moved.Scope.VariableName);
            Assert.Equal("\nvar part = new B();\nvar late = new C();var owner = new A();\n", run.Code.Text);
            Assert.True(StandardEditations.IsLEQ(late, owner, moved.Transformation));
        }

        [Fact]
        public void InstanceAccepter_WritesTheCallBehindTheLaterAssignment()
        {
            var run = new Run(Code);
            var addToOwner = new InstanceAccepter(run.Variables["owner"], "Add");

            // The call goes behind the later of the two assignments, part's, and gets a line of
            // its own before late's statement.
            var first = addToOwner.Accept(run.Variables["part"], new Identity());
            // Here late's line is the last one, and the call is appended right behind the
            // statement, ahead of its existing line break. This is why the text ends with "\n\n".
            var second = addToOwner.Accept(run.Variables["late"], first);
            // The call is written on the line after owner.Add(part), and both of these follow
            // part's statement.
            var third = new InstanceAccepter(run.Variables["part"], "Take").Accept(run.Variables["owner"], second);

            Assert.Equal("var owner = new A();\nvar part = new B();\nowner.Add(part);\npart.Take(owner);\nvar late = new C();owner.Add(late);\n\n", run.Code.Text);
            // An instance that no variable holds can't be accepted, and null is returned.
            Assert.Null(addToOwner.Accept(_creator.CreateInstance("System.Object"), third));
        }

        [Fact]
        public void RuntimeTypeDefinition_MergesMethodsDefaultsBaseTypeAndTestsValueFields()
        {
            var listed = new NativeMethodDefinition("Listed", new NativeInvokeInfo(info => info.This, "System.Void"));
            var probe = new ProbeDefinition(new IMethodDefinition[] { listed }, "System.Object", "IProbe");
            probe.AddMethod("Added", probe.Create(info => info.This, "System.Void"));
            // Methods added later follow the listed ones, keeping their order.
            Assert.Equal(new[] { "Listed", "Added" }, probe.MethodDefinitions.Select(method => method.RawName));
            Assert.Empty(new ProbeDefinition(null, null).MethodDefinitions);
            // Base types list the base type first, then the interfaces; a null base type is left
            // out.
            Assert.Equal(new[] { "System.Object", "IProbe" }, probe.BaseTypes);
            Assert.Equal(new[] { "IProbe" }, new ProbeDefinition(null, null, "IProbe").BaseTypes);

            Assert.Equal(new[] { "System.Object" }, new Extensions.ObjectModel.CompositionContainerDefinition().BaseTypes);
            // CompositionContainer derives directly from Object, a distance of 1.
            Assert.Equal(1, Runtime.FindType("System.ComponentModel.Composition.Hosting.CompositionContainer").Metric("System.Object"));

            // ICollection<T> loads only when TestValueField finds int values where the editor keeps them.
            Assert.NotNull(Runtime.FindType("System.Collections.Generic.ICollection<System.Char>"));
            var connector = new TypeLoadingConnector((InternalType)Runtime.FindType("System.Int32"));
            // TestValueField fails for an int under an unknown data field and for a long under a
            // null field.
            Assert.False(probe.Test(0, connector, "another-dataField"));
            Assert.False(probe.Test(0L, connector, null));
        }

        [Fact]
        public void NativeDefinitions_ParamsLastAndVirtualOverrides()
        {
            var setItem = Runtime.FindType("System.Array<System.Object,1>").GetOverloads("set_Item").Single();
            // The value comes first and the indices form the params parameter, which matches the
            // argument order of set_Item calls below.
            Assert.Equal(new[] { false, true }, setItem.ParametersInfo.Parameters.Select(parameter => parameter.IsParam));
            // SetParametric is called on a fresh native info, and the test only requires that it
            // does not throw.
            new NativeInvokeInfo(info => info.This, "System.Void").SetParametric();

            var objectToString = Runtime.FindType("System.Object").GetOverloads("ToString").Single();
            var text = value("text");
            // Object.ToString dispatches to the receiver's own type, and a string instance returns
            // itself.
            Assert.Same(text, text.CallMethod(objectToString, new CallInfo()));
            // On a plain object, ToString yields the type name "System.Object".
            Assert.Equal("System.Object", _creator.CreateInstance("System.Object").CallMethod(objectToString, new CallInfo()).Value);
        }

        [Fact]
        public void OperatorTools_GiveTheCompilersMethodNames()
        {
            // Names come from reflection over Operand, so each mapped name must be a method the
            // compiler actually produced.
            var compiled = typeof(Operand).GetMethods().Select(method => method.Name).ToArray();
            foreach (var op in new[] { "+", "-", "<<", "==", "!=", "<=", ">=" })
                Assert.Contains(OperatorTools.GetBinaryOperatorMethod(op), compiled);
            foreach (var op in new[] { "-", "!", "++", "true", "false" })
                Assert.Contains(OperatorTools.GetUnaryOperatorMethod(op), compiled);

            // An operator of the wrong arity, an unknown operator or null gives no method name.
            Assert.Null(OperatorTools.GetBinaryOperatorMethod("!"));
            Assert.Null(OperatorTools.GetUnaryOperatorMethod("<="));
            Assert.Null(OperatorTools.GetBinaryOperatorMethod("=>"));
            Assert.Null(OperatorTools.GetUnaryOperatorMethod(null));
        }

        [Fact]
        public void ArrayItems_AreReadOnlyWithinEveryDimension()
        {
            var array = _creator.CreateInstance("System.Array<System.Object,2>");
            // The constructor takes the lengths of both dimensions, giving a 2 × 3 array.
            array.CallMethod(array.Type.Constructors.Single(), new CallInfo(value(2), value(3)));
            var item = value("item");
            // Stores the item at indices 1 and 2, the last slot of the second row.
            array.CallMethod(array.Type.GetOverloads("set_Item").Single(), new CallInfo(item, value(1), value(2)));

            var getItem = array.Type.GetOverloads("get_Item").Single();
            Assert.Same(item, array.CallMethod(getItem, new CallInfo(value(1), value(2))));
            // Each index must lie inside its own dimension, and the index count must equal the
            // rank. {1,3} and {2,0} exceed a dimension, -1 is negative, and {1} has too few
            // indices.
            foreach (var index in new[] { new[] { 1, 3 }, new[] { 2, 0 }, new[] { -1, 0 }, new[] { 1 } })
                Assert.Throws<InterpretingException>(() => array.CallMethod(getItem, new CallInfo(index.Select(i => value(i)).ToArray())));

            // An empty sequence gives a one-dimensional array of length 0.
            Assert.Equal(new[] { 0 }, ArrayDirectLoad.FromEnumerable(new IInstance[0]).DimensionLengths);
        }
    }
}
