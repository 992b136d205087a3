/*
 * The tests read C# through EnvDTE code elements and hand single elements to the editor's inline
 * interpreter, or run a whole composition point through the fixture's Dte. BodiesSource is written
 * into its own project and opened in a separate StandInDTE held by _bodies. element finds a named
 * code element there, and run interprets that element with System.Object as its context. attribute
 * turns an attribute of Operators into an instance, and bodyText gives a function's body text,
 * from which the error offsets are counted.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;

using EnvDTE;
using MEFEditor.ExtensionPoints;
using MEFEditor.Main.ComponentModel;
using MEFEditor.Main.ObjectModel;
using MEFEditor.Main.ObjectModel.Executing;
using MEFEditor.Main.Tools;
using MEFEditor.Main.TypeSystem;
using VisualStudioStandIn;
using Xunit;

namespace MEFEditor.Tests
{
    /// <summary>
    /// C# code read through the code model and run by the editor through its three stages: the
    /// syntax parser, the semantic parser and the semantic interpreter.
    /// </summary>
    [Collection("Main services")]
    public class SyntaxParserTests
    {
        /// <summary>
        /// Two Parts are created but only the first is composed, and the second line is the one
        /// that the Remove edit deletes.
        /// </summary>
        private const string CompositionSource = @"using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using MEFEditor;

namespace SyntaxParserJob
{
    [Export]
    public class Part
    {
    }

    public class Host
    {
        [CompositionPoint]
        public void Compose()
        {
            var first = new Part();
            var second = new Part();
            var container = new CompositionContainer();
            container.ComposeParts(first);
        }
    }
}
";

        /// <summary>
        /// Each method returns object, so the theory can compare ints and strings alike;
        /// SyntaxError and UnknownName do not compile on purpose, and the error test expects their
        /// exceptions.
        /// </summary>
        private const string BodiesSource = @"using System.ComponentModel.Composition;
using System.Collections.Generic;
using MEFEditor;

namespace SyntaxParserBodies
{
    public class Bodies
    {
        private int _field = 2 * (3 + 4), _other = 1;

        [CompositionPoint(1, ""a"")]
        [Import(typeof(string), AllowDefault = true)]
        [Export(""contract"")]
        public object Operators()
        {
            int a = 2, b = a * 3 + 1;        // 7
            b += 3; b -= 2; b *= 2; b /= 4;  // 4
            int c = -(1 + 2) * b;            // -12
            int i = 0;
            i++; ++i; i--;                   // 1
            int d = i++ * 10 + i--;          // 12, i is 1
            if (a <= 2 && b >= 4 && !(c > 0) && c != 0 || false)
                return c + i + d;
            return 0;
        }

        public object ControlFlow()
        {
            int sum = 0;
            for (int i = 0; i < 10; ++i)
            {
                if (i == 2)
                    continue;
                else if (i == 5)
                    break;
                sum += i;
            }
            int k = 0;
            while (true) { k = k + 1; if (k == 3) break; }
            switch (sum + k)
            {
                case 1:
                case 11:
                    sum = 100;
                    break;
                default:
                    sum = -1;
                    break;
            }
            do { k += 2; } while (k < 0);
            for (;;) { return sum + k; }
        }

        public object ContinueInSwitch()
        {
            int sum = 0;
            for (int i = 0; i < 4; ++i)
            {
                switch (i)
                {
                    case 1:
                        continue;
                }
                sum += i;
            }
            return sum;
        }

        public object Literals()
        {
            var text = ""a\t"" + @""b""""c"" + 'd' + 0x10 + true;
            string none = null;
            if (none == null)
                return text;
            return null;
        }

        public object Objects()
        {
            var list = new List<int>();
            list.Add(5);
            list.Add((int)6);
            int[] array = new int[2];
            array[1] = list[1] + list.Count;
            return string.Concat(typeof(string).FullName).ToString() + array[1].ToString();
        }

        public object QualifiedArrays()
        {
            var sized = new System.String[2];
            System.String[] items = new System.String[] { ""a"", ""b"" };
            sized[1] = items[0] + items[1];
            return sized[1];
        }

        public object SyntaxError()
        {
            int a = 1;
            a = (a + ;
            return a;
        }

        public object UnknownName()
        {
            return unknown + 1;
        }
    }
}
";

        /// <summary>
        /// The code model of the bodies, apart from the editor's solution.
        /// </summary>
        private static readonly Lazy<StandInDTE> _bodies = new Lazy<StandInDTE>(() => new StandInDTE(Interpreted.WriteProject(BodiesSource, out _)));

        private readonly MainServicesFixture _services;

        public SyntaxParserTests(MainServicesFixture services)
        {
            _services = services;
        }

        /// <summary>
        /// A depth-first search that returns the first element with the name at any depth, skipping
        /// elements whose Children is null.
        /// </summary>
        private static CodeElement find(CodeElements elements, string name)
        {
            foreach (CodeElement element in elements)
            {
                if (element.Name == name)
                    return element;
                var found = element.Children == null ? null : find(element.Children, name);
                if (found != null)
                    return found;
            }
            return null;
        }

        private static CodeElement element(string name)
        {
            // Only the first project is searched, and items without a FileCodeModel are skipped.
            foreach (ProjectItem item in _bodies.Value.Solution.Projects.Item(1).ProjectItems)
            {
                var found = item.FileCodeModel == null ? null : find(item.FileCodeModel.CodeElements, name);
                if (found != null)
                    return found;
            }
            throw new ArgumentException("No element " + name);
        }

        /// <summary>
        /// System.Object from the runtime assembly serves as the type in whose context inline code
        /// is interpreted.
        /// </summary>
        private static IType contextType
        {
            get { return AssemblyLoader.Runtime.FindType("System.Object"); }
        }

        /// <summary>
        /// Runs the code of the element as the editor runs inline code (attributes, initializers).
        /// </summary>
        private static object run(CodeElement element)
        {
            var invokeInfo = new InlineInvokeInfo(element, element.Language);
            // Each call gets a new CrossCallData, and only the Value of the resulting instance is
            // returned.
            return ObjectModelManager.InterpretInline(contextType, invokeInfo, new CrossCallData()).Value;
        }

        private static IInstance attribute(string name)
        {
            IDependency[] dependencies;
            var attributes = ((CodeFunction)element("Operators")).Attributes.Cast<CodeElement>();
            // Single requires exactly one attribute of that name on Operators; the dependencies
            // that are produced are not used.
            return AttributeTools.InstanceFromAttribute(contextType, attributes.Single(a => a.Name == name), out dependencies);
        }

        private static string bodyText(CodeElement function)
        {
            // The text runs from the start of the body to its end; the error offsets asserted
            // below are positions within this text.
            return function.GetStartPoint(vsCMPart.vsCMPartBody).CreateEditPoint().GetText(function.GetEndPoint(vsCMPart.vsCMPartBody));
        }

        [Fact]
        public void CompositionPoint_BodyRunsAndItsLinesAreEdited()
        {
            string file;
            var result = Interpreted.Run(_services, Interpreted.WriteProject(CompositionSource, out file), "SyntaxParserJob.Host.Compose()");
            var parts = result.ExploredInstances.Where(instance => instance.Type.FullName == "SyntaxParserJob.Part").ToArray();
            Assert.Equal(2, parts.Length);

            // parts[1] is the Part built by "var second"; the Remove edit starts from Unchanged,
            // and FlushLanguages writes the change to the file.
            parts[1].Editations.GetEditations().Single(editation => editation.MenuEntry == "Remove").MakeTransformation(new Interpreted.Unchanged());
            Main.Services.FlushLanguages();
            // The expected file is the source without that one line, whether it was written with
            // CRLF or LF endings.
            Assert.Equal(CompositionSource.Replace("            var second = new Part();\r\n", "").Replace("            var second = new Part();\n", ""),
                File.ReadAllText(file));
        }

        /// <summary>
        /// Traced by hand: in Operators b ends at 4, c is -12, i is 1 and d is 1*10+2 = 12, so the
        /// method returns -12+1+12 = 1. In ControlFlow sum is 0+1+3+4 = 8 and k is 3, so case 11
        /// sets sum to 100 and the do loop makes k 5, giving 105. ContinueInSwitch skips i = 1 and
        /// returns 0+2+3 = 5, and Objects gives 6+2 = 8.
        /// </summary>
        [Theory]
        [InlineData("Operators", 1)]
        [InlineData("ControlFlow", 105)]
        [InlineData("ContinueInSwitch", 5)]
        [InlineData("Literals", "a\tb\"cd16True")]
        [InlineData("Objects", "System.String8")]
        [InlineData("QualifiedArrays", "ab")]
        public void Body_RunsThroughTheThreeStages(string method, object expected)
        {
            Assert.Equal(expected, run(element(method)));
        }

        [Fact]
        public void AttributesAndInitializers_RunAsTheirConstruction()
        {
            // The positional arguments of CompositionPoint(1, "a") are stored as instances under
            // "Arguments".
            var arguments = (IInstance[])attribute("CompositionPoint").GetData("Arguments");
            Assert.Equal(new object[] { 1, "a" }, arguments.Select(argument => argument.Value));
            // typeof(string) in the Import becomes the contract's full type name.
            Assert.Equal("System.String", attribute("Import").GetData("Contract"));
            Assert.Equal("contract", attribute("Export").GetData("Contract"));

            // Field initializers run as inline code: 2 * (3 + 4) = 14.
            Assert.Equal(14, run(element("_field")));
            Assert.Equal(1, run(element("_other")));
        }

        [Fact]
        public void Errors_PointAtTheirToken()
        {
            var function = element("SyntaxError");
            var syntax = Assert.Throws<ParsingException>(() => run(function));
            // The syntax error is reported at the ";" that follows "+", two characters past the
            // start of "+ ;".
            Assert.Equal(bodyText(function).IndexOf("+ ;") + 2, syntax.ErrorPosition.Offset);
            Assert.Same(function, syntax.ErrorPosition.Source);

            function = element("UnknownName");
            // ThrowsAny accepts a type derived from ParsingException for the unknown name, which
            // is reported at its first character.
            var semantic = Assert.ThrowsAny<ParsingException>(() => run(function));
            Assert.Equal(bodyText(function).IndexOf("unknown"), semantic.ErrorPosition.Offset);
        }
    }
}
