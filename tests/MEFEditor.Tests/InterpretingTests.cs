/*
 * Runs the built-in definitions exported by MEFEditor.Interpreting through the native interpreter,
 * using instances from a CrossCallData creator. Constructors and methods are found by name or
 * parameter count, not by argument types. The tests cover object identity and hashing, array
 * initialization and rank checks, attributes that keep their arguments as instance data, proxies
 * that take over calls, dirty propagation through casts, closing an analyzed method and the
 * refusal of inline code.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;

using MEFEditor.ExtensionPoints;
using MEFEditor.Main.ObjectModel;
using MEFEditor.Main.ObjectModel.Executing;
using MEFEditor.Main.Tools;
using MEFEditor.Main.TypeSystem;
using Xunit;

namespace MEFEditor.Tests
{
    /// <summary>
    /// The built-in definitions that MEFEditor.Interpreting exports, run by the native interpreter
    /// through the editor's instances.
    /// </summary>
    [Collection("Main services")]
    public class InterpretingTests
    {
        private readonly IInstanceCreator _creator = new CrossCallData().InstanceCreator;

        /// <summary>
        /// The fixture is taken only so xUnit supplies the collection's started services.
        /// </summary>
        public InterpretingTests(MainServicesFixture services)
        {
        }

        private IInstance construct(string typeName, params IInstance[] arguments)
        {
            var instance = _creator.CreateInstance(typeName);
            var ctors = instance.Type.Constructors;
            // A lone constructor is used whatever the arguments; otherwise the first one whose
            // parameter count equals the argument count is chosen.
            var ctor = ctors.Length == 1 ? ctors[0] : ctors.First(method => method.ParametersInfo.Parameters.Length == arguments.Length);
            instance.CallMethod(ctor, new CallInfo(arguments));
            return instance;
        }

        private static IInstance call(IInstance instance, string method, params IInstance[] arguments)
        {
            // Single() requires exactly one overload of that name; argument types are not matched.
            return instance.CallMethod(instance.Type.GetOverloads(method).Single(), new CallInfo(arguments));
        }

        [Fact]
        public void Object_ConstructsWithOwnValue()
        {
            var first = construct("System.Object");
            var second = construct("System.Object");

            Assert.NotNull(first.Value);
            // Each construction yields its own distinct value.
            Assert.NotSame(first.Value, second.Value);
        }

        [Fact]
        public void Object_GetHashCodeIsFoundByItsName()
        {
            var instance = construct("System.Object");

            var hash = call(instance, "GetHashCode").Value;
            Assert.IsType<int>(hash);
            // The hash is an int and repeats across calls on the same instance.
            Assert.Equal(hash, call(instance, "GetHashCode").Value);
        }

        [Fact]
        public void Array_InitializerStoresItemsInOrder()
        {
            var items = new[] { construct("System.Object"), construct("System.Object") };
            // The type name carries the element type and the rank, here 1.
            var array = _creator.CreateInstance("System.Array<System.Object,1>");

            // The initializer returns the array itself; two items give lengths [2], and index 1
            // holds the second item.
            Assert.Same(array, call(array, "op_Initializer", items));
            var data = (IArrayDefinition)array.GetData(".mefeditor.wrappedValue-dataField");
            Assert.Equal(new[] { 2 }, data.DimensionLengths);
            Assert.Same(items[1], data.GetItem(new[] { 1 }));
        }

        [Fact]
        public void Array_RejectsRanksItCannotHold()
        {
            var item = construct("System.Object");
            var twoDimensional = _creator.CreateInstance("System.Array<System.Object,2>");
            var badRank = _creator.CreateInstance("System.Array<System.Object,x>");
            var oneDimensional = _creator.CreateInstance("System.Array<System.Object,1>");

            // A rank-2 array cannot be filled from a flat initializer.
            Assert.Throws<InterpretingException>(() => call(twoDimensional, "op_Initializer", item));
            // A non-numeric rank is rejected by the constructor, which quotes the rank in its
            // message.
            Assert.Contains("rank 'x'", Assert.Throws<InterpretingException>(() => badRank.CallMethod(badRank.Type.Constructors.Single(), new CallInfo())).Message);
            // The rank-1 constructor called with no arguments throws as well.
            Assert.Throws<InterpretingException>(() => oneDimensional.CallMethod(oneDimensional.Type.Constructors.Single(), new CallInfo()));
        }

        [Fact]
        public void Attributes_KeepTheirArgumentsAsData()
        {
            var key = construct("System.Object");
            var value = construct("System.Object");

            // ImportMany without arguments leaves Contract null and sets AllowMany and
            // AllowDefault to true.
            var importMany = construct(typeof(ImportManyAttribute).FullName);
            Assert.Null(importMany.GetData("Contract"));
            Assert.Equal(true, importMany.GetData("AllowMany"));
            Assert.Equal(true, importMany.GetData("AllowDefault"));

            var compositionPoint = construct(typeof(CompositionPointAttribute).FullName, key, value);
            // CompositionPoint keeps all its arguments, in order, as one array.
            Assert.Equal(new[] { key, value }, (IInstance[])compositionPoint.GetData("Arguments"));

            var metadata = construct(typeof(ExportMetadataAttribute).FullName, key, value);
            // The metadata key is stored as the key's Value, while the value is kept as the
            // instance itself; IsMultiple defaults to false.
            Assert.Same(key.Value, metadata.GetData("Key"));
            Assert.Same(value, metadata.GetData("Value"));
            Assert.Equal(false, metadata.GetData("IsMultiple"));
        }

        [Fact]
        public void Proxy_TakesOverEveryCall()
        {
            var objectType = AssemblyLoader.Runtime.FindType("System.Object");
            IMethodInfo called = null;
            // The handler records which method reached it and answers with Void.
            ProxyMethodCall handler = (method, info) =>
            {
                called = method;
                return info.InstanceCreator.Void;
            };

            var proxy = _creator.CreateInstance("System.Proxy<System.Object>", handler);
            var toString = objectType.GetOverloads("ToString").Single();

            // Calling System.Object's ToString goes to the handler, so Void comes back instead of
            // text.
            Assert.Same(_creator.Void, proxy.CallMethod(toString, new CallInfo()));
            Assert.Same(toString, called);
            // Data that is not a ProxyMethodCall is refused.
            Assert.Null(_creator.CreateInstance("System.Proxy<System.Object>", "no proxy call"));
        }

        [Fact]
        public void Cast_OfADirtyInstanceCallsDirty()
        {
            var dirty = (Instance)construct("System.Object");
            // The instance is marked dirty before the cast, and a call on the cast result comes
            // back dirty.
            dirty.SetDirty();

            Assert.True(call(dirty.Cast(dirty.Type), "ToString").IsDirty);
        }

        [Fact]
        public void Analyzing_ClosesAMethodEndedWithoutALine()
        {
            // The ToString execution is assembled by hand: ExecInfo gets a context built from the
            // method's InvokeInfo, and Analyzing runs over it.
            var ccData = new CrossCallData();
            var objectType = AssemblyLoader.Runtime.FindType("System.Object");
            var instance = (Instance)ccData.InstanceCreator.CreateInstance(objectType);
            var toString = instance.Type.GetMethod(objectType.GetOverloads("ToString").Single());
            var execInfo = new ExecInfo(ccData, instance, new CallInfo());
            execInfo.SetContext(new Context(objectType, toString.InvokeInfo, ccData));
            var analyzing = new Analyzing(toString, execInfo, ccData.InterpretingInfo);
            var position = new DefaultPosition(null, 0, "");

            analyzing.SetLine(position, position);
            analyzing.SetJump();
            // The method closes after a jump with no further line, and the only scope's end then
            // reads as null.
            analyzing.CloseMethod();
            Assert.Null(analyzing.InterpretedMethod.GetScopes(instance).Single().GetEnd(new Interpreted.Unchanged()));
        }

        [Fact]
        public void NativeInterpreter_RefusesInlineCode()
        {
            // The native invoke info simply returns This; inline interpretation of it throws
            // NotSupportedException.
            var inline = new NativeInvokeInfo(info => info.This, "System.Object");

            Assert.Throws<NotSupportedException>(() => ObjectModelManager.InterpretInline(AssemblyLoader.Runtime.FindType("System.Object"), inline, new CrossCallData()));
        }
    }
}
