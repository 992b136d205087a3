/*
 * Exercises the .NET types that Extensions emulates by creating instances through a CrossCallData
 * instance creator and invoking their methods directly, as the interpreter does. Each call
 * resolves its overload by turning the argument types into a MethodSearchingPattern and asking
 * MethodTools for the match. Static methods run on the type's shared instance instead of a
 * constructed one. Plain values are loaded from CLR objects by their runtime full name. The shared
 * "Main services" fixture supplies the start log, which is checked for the registered parsers,
 * interpreters, C# language and types.
 */
using System.Collections.Generic;
using System.Linq;

using MethodSearchingPattern = Extensions.Globals.Primitives.MethodSearchingPattern;
using Extensions.ObjectModel;
using Extensions.ParsingCSharp;
using MEFEditor.ExtensionPoints;
using MEFEditor.Main.ObjectModel;
using MEFEditor.Main.ObjectModel.Executing;
using MEFEditor.Main.TypeSystem;
using Xunit;

namespace MEFEditor.Tests
{
    /// <summary>
    /// The .NET types that Extensions emulates without the C# parser, called through the editor's
    /// instances as the interpreter calls them.
    /// </summary>
    [Collection("Main services")]
    public class ExtensionsTypesTests
    {
        /// <summary>
        /// xUnit builds a new class instance per test, so each test gets its own creator; results
        /// are compared against this same creator's Null.
        /// </summary>
        private readonly IInstanceCreator _creator = new CrossCallData().InstanceCreator;
        private readonly MainServicesFixture _services;

        /// <summary>
        /// The fixture is kept only to read the entries logged while services started.
        /// </summary>
        public ExtensionsTypesTests(MainServicesFixture services)
        {
            _services = services;
        }

        /// <summary>
        /// Resolves the overload as the semantic parser does, from the argument types.
        /// </summary>
        private static IInstance call(IInstance instance, string method, params IInstance[] arguments)
        {
            // The call is marked as an instance call; the overload search is shared with the
            // static path.
            return call(instance, false, method, arguments);
        }

        private static IInstance call(IInstance instance, bool isStatic, string method, IInstance[] arguments)
        {
            var pattern = new MethodSearchingPattern(method) { IsStatic = isStatic };
            // Argument types are added in order, so call(seven, "op_Addition", two) searches
            // op_Addition with one System.Int32 argument.
            foreach (var argument in arguments)
                pattern.AddArgument(argument.Type);
            // The matched overload runs on the given instance with the arguments wrapped in
            // CallInfo.
            return instance.CallMethod(MethodTools.GetOverloadMatch(instance.Type, pattern), new CallInfo(arguments));
        }

        /// <summary>
        /// A static call runs on the type's shared instance, as the interpreter runs it.
        /// </summary>
        private IInstance callStatic(string typeName, string method, params IInstance[] arguments)
        {
            // The shared instance comes from the runtime's type, not from a constructor call.
            var shared = _creator.GetSharedInstance(AssemblyLoader.Runtime.FindType(typeName));
            return call(shared, true, method, arguments);
        }

        private IInstance construct(string typeName)
        {
            var instance = _creator.CreateInstance(typeName);
            // Single() makes this helper usable only for types that declare exactly one
            // constructor.
            instance.CallMethod(instance.Type.Constructors.Single(), new CallInfo());
            return instance;
        }

        private IInstance value(object data)
        {
            // The CLR full name picks the editor type, so value(7) loads as System.Int32 and
            // value('c') as System.Char.
            return _creator.CreateInstance(data.GetType().FullName, data);
        }

        [Fact]
        public void Start_RegistersParsersInterpretersLanguageAndTypes()
        {
            // Any warning or error logged during start fails here, with those messages shown.
            Assert.Empty(_services.StartEntries.Where(entry => entry.Level == LogLevels.Error || entry.Level == LogLevels.Warning).Select(entry => entry.Message));
            var registered = _services.StartEntries.Select(entry => entry.Message).ToArray();
            // Each part must appear in some message that also contains "Extensions.".
            foreach (var part in new[] { "SyntaxParser", "SemanticParser", "SemanticInterpreter", "MSILInterpreter" })
                Assert.Contains(registered, message => message.Contains("Extensions.") && message.Contains(part));
            Assert.IsType<CSharpDefinition>(ObjectModelManager.GetLanguageDefinition(CSharpDefinition.CSharpID));

            // Keyword aliases and full generic names are both looked up, so both naming forms must
            // resolve.
            foreach (var name in new[] { "bool", "int", "char", "string", "System.Type", "System.Reflection.Assembly",
                "System.Collections.Generic.List<System.Object>", "System.Collections.Generic.IEnumerable<System.Object>",
                "System.Lazy<System.Object,System.Object>", "System.ComponentModel.Composition.Hosting.CompositionContainer" })
                Assert.True(AssemblyLoader.Runtime.FindType(name) != null, name);
        }

        [Fact]
        public void Bool_OperatorsAndToString()
        {
            IInstance yes = value(true), no = value(false);

            Assert.Equal(false, call(yes, "op_LogicalAnd", no).Value);
            Assert.Equal(true, call(no, "op_BitwiseOr", yes).Value);
            Assert.Equal(false, call(yes, "op_UnaryNegation").Value);
            // Ordering puts false before true: false < true is true, true < true is false.
            Assert.Equal(true, call(no, "op_LessThan", yes).Value);
            Assert.Equal(false, call(yes, "op_LessThan", value(true)).Value);
            Assert.Equal(true, call(yes, "Equals", value(true)).Value);
            Assert.Equal("True", call(yes, "ToString").Value);
        }

        [Fact]
        public void Int_ArithmeticComparisonsAndToString()
        {
            IInstance seven = value(7), two = value(2);

            Assert.Equal(9, call(seven, "op_Addition", two).Value);
            Assert.Equal(5, call(seven, "op_Subtraction", two).Value);
            Assert.Equal(14, call(seven, "op_Multiply", two).Value);
            // 7 / 2 gives 3, so division truncates as for CLR integers.
            Assert.Equal(3, call(seven, "op_Division", two).Value);
            Assert.Equal(8, call(seven, "op_Increment").Value);
            Assert.Equal(-7, call(seven, "op_UnaryNegation").Value);
            // The result of int arithmetic stays System.Int32.
            Assert.Equal("System.Int32", call(seven, "op_Addition", two).Type.FullName);
            Assert.Equal(true, call(two, "op_LessThan", seven).Value);
            Assert.Equal(false, call(two, "op_GreaterThan", value(2)).Value);
            Assert.Equal(true, call(two, "op_LessThanOrEqual", value(2)).Value);
            Assert.Equal(true, call(seven, "op_GreaterThanOrEqual", two).Value);
            Assert.Equal("7", call(seven, "ToString").Value);
        }

        [Fact]
        public void Operators_RejectOperandsWithoutValue()
        {
            // The Null instance carries no value, so arithmetic, comparison and logical operators
            // all throw InterpretingException.
            Assert.Throws<InterpretingException>(() => call(value(1), "op_Addition", _creator.Null));
            Assert.Throws<InterpretingException>(() => call(value(1), "op_LessThan", _creator.Null));
            Assert.Throws<InterpretingException>(() => call(value(true), "op_LogicalOr", _creator.Null));
        }

        [Fact]
        public void CharAndString_ToStringAndConcat()
        {
            Assert.Equal("a", call(value('a'), "ToString").Value);

            var text = value("text");
            // ToString on a string returns the very same instance.
            Assert.Same(text, call(text, "ToString"));

            // Each argument is turned into text: "a" + 1 + 'c' + true gives "a1cTrue".
            var concat = callStatic("System.String", "Concat", value("a"), value(1), value('c'), value(true));
            Assert.Equal("a1cTrue", concat.Value);
        }

        [Fact]
        public void ValueTypes_LoadOnlyTheirOwnData()
        {
            // Creation returns null when the data's CLR type differs from the named type, even for
            // convertible data such as a long for int.
            Assert.Null(_creator.CreateInstance("bool", 1));
            Assert.Null(_creator.CreateInstance("int", 1L));
            Assert.Null(_creator.CreateInstance("char", "a"));
            Assert.Null(_creator.CreateInstance("string", 'a'));
            Assert.Null(_creator.CreateInstance("System.Type", 1));
        }

        [Fact]
        public void List_AddsRemovesAndIndexesItems()
        {
            var list = construct("System.Collections.Generic.List<System.Object>");
            IInstance first = value("first"), second = value("second"), third = value("third");

            call(list, "Add", first);
            call(list, "Add", second);
            call(list, "Add", first);
            // Duplicates are kept: adding first twice gives a count of 3.
            Assert.Equal(3, call(list, "get_Count").Value);

            // Only one occurrence goes; the count drops to 2 and index 0 now holds second, so the
            // earlier occurrence was removed.
            call(list, "Remove", first);
            Assert.Equal(2, call(list, "get_Count").Value);
            Assert.Same(second, call(list, "get_Item", value(0)));

            // set_Item takes the value before the index, so third lands at index 1.
            call(list, "set_Item", third, value(1));
            Assert.Same(third, call(list, "get_Item", value(1)));
        }

        [Fact]
        public void ICollection_RejectsBadIndexes()
        {
            var list = construct("System.Collections.Generic.List<System.Object>");
            call(list, "Add", value("item"));

            // With one item, both 1 and -1 fall outside the valid range.
            Assert.Contains("out of range", Assert.Throws<InterpretingException>(() => call(list, "get_Item", value(1))).Message);
            Assert.Contains("out of range", Assert.Throws<InterpretingException>(() => call(list, "get_Item", value(-1))).Message);
            // Calling the overload directly skips type matching, so a string index reaches the
            // method and is rejected with a message about the index.
            var getItem = list.Type.GetOverloads("get_Item").Single();
            Assert.Contains("index", Assert.Throws<InterpretingException>(() => list.CallMethod(getItem, new CallInfo(value("0")))).Message);
        }

        [Fact]
        public void IEnumerable_HoldsLoadedInstancesAndHasNoEnumerator()
        {
            var items = new List<IInstance> { value("item") };
            // The enumerable loads a List of instances and keeps that same list object as its
            // value.
            var enumerable = _creator.CreateInstance("System.Collections.Generic.IEnumerable<System.Object>", items);

            Assert.Same(items, enumerable.Value);
            // GetEnumerator yields the creator's Null.
            Assert.Same(_creator.Null, call(enumerable, "GetEnumerator"));
            // A plain string array is not accepted as enumerable data.
            Assert.Null(_creator.CreateInstance("System.Collections.Generic.IEnumerable<System.Object>", new[] { "item" }));
        }

        [Fact]
        public void Lazy_LoadsValueOnFirstReadAndGivesMetadata()
        {
            var loaded = value("loaded");
            var loads = 0;
            // The counter records how many times the loader runs.
            var storage = new ValueWithMetadata(() => { loads++; return loaded; }) { Metadata = value("metadata") };
            var lazy = _creator.CreateInstance("System.Lazy<System.String,System.String>", storage);

            // Creating the Lazy does not run the loader.
            Assert.Equal(0, loads);
            Assert.Same(loaded, call(lazy, "get_Value"));
            Assert.Same(loaded, call(lazy, "get_Value"));
            // Two reads run the loader once, so the value is cached after the first read.
            Assert.Equal(1, loads);
            Assert.Equal(true, call(lazy, "get_IsValueCreated").Value);
            Assert.Same(storage.Metadata, call(lazy, "get_Metadata"));
            // Data that is not a ValueWithMetadata is refused.
            Assert.Null(_creator.CreateInstance("System.Lazy<System.String>", "no storage"));
        }

        [Fact]
        public void TypeAndAssembly_ReadTheEmulatedType()
        {
            var stringType = AssemblyLoader.Runtime.FindType("System.String");
            // The System.Type instance wraps the runtime's type for System.String.
            var type = _creator.CreateInstance("System.Type", stringType);
            Assert.Equal("System.String", call(type, "get_FullName").Value);

            var assembly = callStatic("System.Reflection.Assembly", "GetAssembly", type);
            // The assembly is stored under "WrappedValue" and is the string type's own assembly.
            Assert.Same(stringType.Assembly, assembly.GetData("WrappedValue"));
        }

        [Fact]
        public void Assembly_RejectsNullType()
        {
            // A null type argument throws, with a message naming the type.
            var error = Assert.Throws<InterpretingException>(() => callStatic("System.Reflection.Assembly", "GetAssembly", _creator.Null));
            Assert.Contains("type", error.Message);
        }
    }
}
