using System;
using System.IO;
using System.Linq;
using Xunit;

namespace DataFlex.Tests
{
    public class ParserTests
    {
        /// <summary>
        /// The test sources are expected beside the test assembly, under data/src.
        /// </summary>
        static readonly string SrcFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "src");

        // Set up as the explorer's DoParseFile and ParseOptions do: naming patterns, then source folders.
        static DataFlexParser Parse(string file)
        {
            var parser = new DataFlexParser();
            parser.CreateVarNameRegex();
            parser.SourceFolders.Add(SrcFolder);
            Assert.True(parser.RequestParseFile(Path.Combine(SrcFolder, file)));
            return parser;
        }

        static string Items(DataFlexParser parser, DataFlexCodeItemType type)
        {
            // Each item is written as Title<ParentTitle. An item with no parent gives just
            // "Title<".
            return string.Join(",", parser.GetAllCodeItems(type).Select(i => i.Title + "<" + i.Parent?.Title));
        }

        [Fact]
        public void ParseFileBuildsTreeDependenciesConstantsAndWarnings()
        {
            var parser = Parse("Order.src");

            // Top-level classes have the Global item as their parent.
            Assert.Equal("cOrderBase<Global,cOrder<Global", Items(parser, DataFlexCodeItemType.Class));
            Assert.Equal("Construct_Object<cOrderBase,Construct_Object<cOrder,ShowOrder<cOrder,OrderTotal<cOrder", Items(parser, DataFlexCodeItemType.Method));
            // Properties are parented to the Construct_Object that declares them, not to the
            // class.
            Assert.Equal("pbSaved<Construct_Object,piQty<Construct_Object,psCustomer<Construct_Object", Items(parser, DataFlexCodeItemType.Property));
            Assert.Equal("oOrder<Global", Items(parser, DataFlexCodeItemType.Object));
            // Used files are listed with their status. Missing.pkg is the file behind the "Include
            // file not found" message.
            Assert.Equal("OrderBase.pkg:Parsed,Missing.pkg:NotFound", string.Join(",", parser.UsedFiles.Select(u => u.FileName + ":" + u.Status)));
            Assert.Equal("C_MAX_ORDERS=100", string.Join(",", parser.Constants.Select(c => c.Name + "=" + c.Value)));

            // Open <root> As <name> names the table by its fourth word.
            var table = (DataFlexTable)parser.GetAllCodeItems(DataFlexCodeItemType.Table).Single();
            Assert.Equal("Orders", table.Title);
            // The root name keeps its quotes as written in the source.
            Assert.Equal("\"sql_orders\"", table.RootName);

            // A separate "[]" word makes the parameter after it an array.
            var function = (DataFlexExternalFunction)parser.GetAllCodeItems(DataFlexCodeItemType.ExternalFunction).Single();
            Assert.Equal("iValues:Integer,iCount:Integer>Integer", string.Join(",", function.Parameters.Select(p => p.Name + ":" + p.Type)) + ">" + function.ReturnType);

            // Only the Construct_Object that does not Forward Send is reported.
            Assert.Equal(new[] { "Include file not found", "Method without Forward Send", "Method requires forward" }, parser.errorsAndWarnings.Select(e => e.errorMessage));
            // The first message is skipped because the include error is not checked against
            // OrderBase.pkg.
            Assert.All(parser.errorsAndWarnings.Skip(1), e => Assert.EndsWith("OrderBase.pkg", e.filePath));
        }

        [Fact]
        public void DeclarationsMissingAWordAreReportedAsSyntaxErrors()
        {
            var parser = new DataFlexParser();
            parser.CreateVarNameRegex();
            // This flag is set so that the variable naming message at the end of the list is
            // reported.
            parser.WarningFlags[(int)WarningFlag.VariableNameForType] = true;
            // Unlike Parse, no source folders are added here.
            Assert.True(parser.RequestParseFile(Path.Combine(SrcFolder, "Faults.pkg")));

            // None of them ends in an exception, and the type member without its type is skipped.
            Assert.Equal(new[] { "Invalid Syntax for External_Function", "Invalid Syntax for External_Function", "missing table name", "TYPE variables deprecated - Use Struct instead",
                "invalid property declaration", "parameter without name", "INTEGER variable naming for " }, parser.errorsAndWarnings.Select(e => e.errorMessage));
        }

        [Fact]
        public void ReferenceScanFindsNamesInExpressionsButNotInStrings()
        {
            var parser = Parse("Order.src");
            parser.ProcessReferences("");

            Assert.True(parser.ReferenceScanCompleted);
            // The counts are of code lines, not of files.
            Assert.Equal(4, parser.codeReferences.GetCodeLines("sOrder").Count);
            Assert.Equal(2, parser.codeReferences.GetCodeLines("iMax").Count);
            Assert.Equal(2, parser.codeReferences.GetCodeLines("ShowOrder").Count);
            // A name never seen gives null rather than an empty list. "der" only occurs inside
            // longer names, and "call" only inside a string.
            Assert.Null(parser.codeReferences.GetCodeLines("der"));
            Assert.Null(parser.codeReferences.GetCodeLines("call"));
        }

        [Fact]
        public void OperatorsAreWholeTokensAndWordOperatorsStandOnlyBetweenNames()
        {
            var parts = new DataFlexExpression("(hoCommand and not bNotFound or nMinimum max 2)").Components.Select(c => c.content);
            // "max" counts as an operator here because it stands between two operands. "and" and
            // "not" stay separate tokens.
            Assert.Equal(new[] { "(", "hoCommand", "and", "not", "bNotFound", "or", "nMinimum", "max", "2", ")" }, parts);
            parts = new DataFlexExpression("(nA <= 2 or nB >= nC or nA <> nB)").Components.Select(c => c.content);
            // Two-character operators stay single tokens and are not split into "<" and "=".
            Assert.Equal(new[] { "(", "nA", "<=", "2", "or", "nB", ">=", "nC", "or", "nA", "<>", "nB", ")" }, parts);
        }

        [Fact]
        public void SplitLineKeepsStringsAndMetaTagsWhole()
        {
            // A meta tag in braces stays one component, spaces included.
            Assert.Equal(new[] { "{ Visibility=Private }", "{ MethodType=Event }" }, "{ Visibility=Private } { MethodType=Event }".SplitSourceLine().Select(c => c.content));
            Assert.Equal(new[] { "Send", "Info_Box", "'Please call ShowOrder (now)'" }, "Send Info_Box 'Please call ShowOrder (now)'".SplitSourceLine().Select(c => c.content));
            // A word that runs into a bracket, or a string inside brackets, keeps its expression whole.
            Assert.Equal(new[] { "Move", "aNames[i + 1]", "to", "sName" }, "Move aNames[i + 1] to sName".SplitSourceLine().Select(c => c.content));
            Assert.Equal(new[] { "Move", "(\"Order \" + sName)", "to", "sName" }, "Move (\"Order \" + sName) to sName".SplitSourceLine().Select(c => c.content));
        }

        [Fact]
        public void GenerateDocWritesClassesWithTheirPropertiesAndMethods()
        {
            // The caller chooses where the page goes.
            var file = Path.Combine(SrcFolder, "..", "Order.htm");
            // The page is written to data/Order.htm and overwritten on every run.
            new DataFlexSourceDoc().GenerateDoc(Parse("Order.src"), file);
            var html = File.ReadAllText(file);
            // The newline after the name keeps this from matching "cOrderBase".
            Assert.Contains("Class: cOrder" + Environment.NewLine, html);
            Assert.Contains("Superclass: cOrderBase", html);
            Assert.Contains("ShowOrder<br/>", html);
        }
    }
}
