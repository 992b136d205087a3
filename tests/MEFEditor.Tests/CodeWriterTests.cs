/*
 * Checks that editations the interpreter offers on a sample composition method end up as the
 * expected text in the source file. The constructor passes Source to WriteProject, runs
 * Sample.Program.Compose() and keeps the execution data. xUnit builds the class anew for each
 * test, so this happens again before every test. Most tests find instances by the variable they
 * were assigned to, apply an edit to the unchanged code, flush the languages and compare the file
 * with Source altered by plain Replace calls. The last tests call the C# language definition and
 * CodeWriter directly to check escaping, buffered reads and commits.
 */
using System;
using System.IO;
using System.Linq;

using Extensions.ParsingCSharp;
using MEFEditor.ExtensionPoints;
using MEFEditor.Main.Tools;
using Xunit;

namespace MEFEditor.Tests
{
    /// <summary>
    /// Editations that the interpreter offers on C# code, written to the source through the C#
    /// language definition and its CodeWriter.
    /// </summary>
    [Collection("Main services")]
    public class CodeWriterTests
    {
        /// <summary>
        /// Each expectation is Source with a Replace applied. The patterns assume "\n" line breaks
        /// and twelve-space indentation inside Compose, so changing the spacing here silently
        /// breaks them. The order of the statements also decides where Accept writes, because a
        /// call goes behind whichever of the two variables is assigned later.
        /// </summary>
        private const string Source = @"using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using MEFEditor;

namespace Sample
{
    [Export]
    public class PartA
    {
    }

    [Export]
    public class PartB
    {
    }

    public class Program
    {
        [CompositionPoint]
        public void Compose()
        {
            var a = new PartA();
            var empty = new CompositionContainer();
            var b = new PartB();
            var batch = new CompositionBatch();
            batch.AddPart(b);
            var catalog = new TypeCatalog(typeof(PartA), typeof(PartB));
            var container = new CompositionContainer();
            container.ComposeParts();
            var composed = new CompositionContainer();
            composed.ComposeParts(b);
            batch.AddPart(a);
            var joined = new CompositionContainer();
            joined.ComposeParts(1 + 2);
            var last = new PartB();
        }
    }
}
";

        private readonly MainServicesFixture _services;
        /// <summary>
        /// Path that WriteProject reports for the written source; tests read it back after flushing
        /// to see what reached the disk.
        /// </summary>
        private string _file;
        /// <summary>
        /// Execution of Compose; its ExploredInstances and EntryMethod are the entry points for
        /// finding instances and source positions.
        /// </summary>
        private IExecutionData _data;

        public CodeWriterTests(MainServicesFixture services)
        {
            _services = services;
            _data = Interpreted.Run(services, Interpreted.WriteProject(Source, out _file), "Sample.Program.Compose()");
        }

        private IInstance variable(string name)
        {
            // The instance is found by the scope its variable opened in Compose. Single throws
            // when no instance or several instances carry a scope of that name, so each name used
            // by the tests is assigned only once in Source.
            return Interpreted.Instances(_data).Single(instance => _data.EntryMethod.GetScopes(instance).Any(scope => scope.VariableName == name));
        }

        /// <summary>
        /// Makes the edit from the unchanged code, flushes the languages as the editor does and
        /// reads the file.
        /// </summary>
        private string apply(Func<IEditTransformation, IEditTransformation> edit)
        {
            // The editation is applied to the unchanged state, and the assertion requires it to
            // return a transformation rather than null.
            Assert.NotNull(edit(new Interpreted.Unchanged()));
            // Writes stay buffered in the language until flushed (see Read_SeesTheBufferedWrites),
            // so without this the file would still equal Source.
            Main.Services.FlushLanguages();
            return File.ReadAllText(_file);
        }

        private string applyEditation(IInstance instance, string menuEntry)
        {
            // Picks the editation by its menu caption; Single throws when the instance offers none
            // or offers the caption twice. MakeTransformation itself is passed as the edit
            // delegate.
            return apply(instance.Editations.GetEditations().Single(editation => editation.MenuEntry == menuEntry).MakeTransformation);
        }

        [Fact]
        public void Remove_DeletesTheLinesAndTheCallsOfTheInstance()
        {
            // Removing b removes its declaration and both statements that pass b as an argument,
            // each as a whole line with its indentation and line break. The AddPart(a) and
            // ComposeParts calls of other variables stay.
            var expected = Source.Replace("            var b = new PartB();\n", "")
                .Replace("            batch.AddPart(b);\n", "")
                .Replace("            composed.ComposeParts(b);\n", "");
            Assert.Equal(expected, applyEditation(variable("b"), "Remove"));
        }

        [Fact]
        public void ExcludeFromTypeCatalog_RemovesOneArgument()
        {
            // Single requires that exactly one PartA instance offers this editation.
            var part = _data.ExploredInstances.Single(instance => instance.Type.FullName == "Sample.PartA"
                && instance.Editations.GetEditations().Any(editation => editation.MenuEntry == "Exclude from TypeCatalog"));
            // Only typeof(PartA) and the ", " after it go; the rest of the catalog's argument list
            // stays as written.
            Assert.Equal(Source.Replace("TypeCatalog(typeof(PartA), typeof(PartB))", "TypeCatalog(typeof(PartB))"),
                applyEditation(part, "Exclude from TypeCatalog"));
        }

        [Fact]
        public void Accept_WritesTheArgumentOfACallWithoutArguments()
        {
            // With empty parentheses the accepted variable's name becomes the only argument.
            Assert.Equal(Source.Replace("container.ComposeParts();", "container.ComposeParts(a);"),
                apply(t => variable("container").Editations.Accept(variable("a"), t)));
        }

        [Fact]
        public void Accept_AppendsAnArgument()
        {
            // The appended argument follows a comma with no space, e.g. "(b)" becomes "(b,a)".
            Assert.Equal(Source.Replace("composed.ComposeParts(b);", "composed.ComposeParts(b,a);"),
                apply(t => variable("composed").Editations.Accept(variable("a"), t)));
        }

        [Fact]
        public void Accept_AppendsBehindALastArgumentThatIsACall()
        {
            // The last argument is the expression 1 + 2, and the new argument still goes after all
            // of it: "(1 + 2,a)".
            Assert.Equal(Source.Replace("joined.ComposeParts(1 + 2);", "joined.ComposeParts(1 + 2,a);"),
                apply(t => variable("joined").Editations.Accept(variable("a"), t)));
        }

        /// <summary>
        /// The call goes behind the later line, inside the body also when that line is the last.
        /// </summary>
        [Theory]
        [InlineData("a", "var empty = new CompositionContainer();")]
        [InlineData("last", "var last = new PartB();\n        ")]
        public void Accept_AddsACallAfterTheLaterLine(string accepted, string laterLine)
        {
            // Worked cases: a is assigned before empty, so the later line is empty's declaration
            // and the call follows it. last is assigned after empty, so its pattern includes the
            // "\n        " that precedes the closing brace, and the call lands just before "}".
            // The inserted text ends with Environment.NewLine rather than "\n", so the expectation
            // follows the platform's line break.
            Assert.Equal(Source.Replace(laterLine, laterLine + "empty.ComposeParts(" + accepted + ");" + Environment.NewLine),
                apply(t => variable("empty").Editations.Accept(variable(accepted), t)));
        }

        [Fact]
        public void StringLiteral_EscapesLineBreaks()
        {
            // The carriage return, line feed and quote are each written as a backslash escape, and
            // the whole text is wrapped in quotes: a\r\nb" becomes "a\r\nb\"".
            Assert.Equal("\"a\\r\\nb\\\"\"", _data.EntryMethod.Start.Language.StringLiteral("a\r\nb\""));
        }

        [Fact]
        public void Read_SeesTheBufferedWrites()
        {
            var start = _data.EntryMethod.Start;
            // Length 0 makes the write an insertion at Start, which is just after the opening
            // brace of Compose.
            start.Language.Write("//x", start, 0);
            // Reading six characters before any flush returns the three inserted ones followed by
            // the first three of the original text, "\n  ".
            Assert.Equal("//x\n  ", start.Language.Read(start, 6));
            Assert.True(start.Language.Flush());
            // Only after Flush does the file show "//x" directly behind Compose's "{".
            Assert.Equal(Source.Replace("Compose()\n        {", "Compose()\n        {//x"), File.ReadAllText(_file));
        }

        [Fact]
        public void Commit_PlacesWritesOfSeveralElementsOfOneDocument()
        {
            // The class Program starts before the body of Compose, so its write moves the body.
            var start = _data.EntryMethod.Start;
            // Start.Source is Compose as an EnvDTE code function, and its Parent is the class
            // Program.
            var program = (EnvDTE.CodeElement)((EnvDTE.CodeFunction)start.Source).Parent;
            // Offset 0 relative to the class element is the start of "public class Program", so
            // the attribute and indentation are inserted in front of it.
            CodeWriter.Write(new DefaultPosition(start.Language, 0, program), 0, "[Serializable]\n    ");
            // Shifting Start by 13 skips "\n" and twelve spaces. The next twelve characters, "var
            // a = new ", are replaced, leaving "int i = 0;PartA();".
            CodeWriter.Write(start.Shift(13), 12, "int i = 0;");

            // Commit returns null when every buffered write was placed.
            Assert.Null(CodeWriter.Commit());
            Assert.Equal(Source.Replace("    public class Program", "    [Serializable]\n    public class Program").Replace("var a = new PartA();", "int i = 0;PartA();"),
                File.ReadAllText(_file));
        }

        [Fact]
        public void Commit_ReportsAWriteOutsideCodeAndWritesNothing()
        {
            var start = _data.EntryMethod.Start;
            CodeWriter.Write(start, 0, "//x");
            // This position's element is a plain string rather than a code element.
            CodeWriter.Write(new DefaultPosition(start.Language, 0, "no code element"), 0, "//y");

            // One bad write makes Commit report an error, and the file below shows that the valid
            // write to Start was not applied either.
            Assert.Contains("not in a code element", CodeWriter.Commit());
            // A second Commit has nothing left to write, so the failed commit dropped all the
            // buffered writes.
            Assert.Null(CodeWriter.Commit());
            Assert.Equal(Source, File.ReadAllText(_file));
        }
    }
}
