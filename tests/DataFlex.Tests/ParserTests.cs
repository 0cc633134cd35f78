using System;
using System.IO;
using System.Linq;
using Xunit;

namespace DataFlex.Tests
{
    public class ParserTests
    {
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
            return string.Join(",", parser.GetAllCodeItems(type).Select(i => i.Title + "<" + i.Parent?.Title));
        }

        [Fact]
        public void ParseFileBuildsTreeDependenciesConstantsAndWarnings()
        {
            var parser = Parse("Order.src");

            Assert.Equal("cOrderBase<Global,cOrder<Global", Items(parser, DataFlexCodeItemType.Class));
            Assert.Equal("Construct_Object<cOrderBase,Construct_Object<cOrder,ShowOrder<cOrder,OrderTotal<cOrder", Items(parser, DataFlexCodeItemType.Method));
            Assert.Equal("pbSaved<Construct_Object,piQty<Construct_Object,psCustomer<Construct_Object", Items(parser, DataFlexCodeItemType.Property));
            Assert.Equal("oOrder<Global", Items(parser, DataFlexCodeItemType.Object));
            Assert.Equal("OrderBase.pkg:Parsed,Missing.pkg:NotFound", string.Join(",", parser.UsedFiles.Select(u => u.FileName + ":" + u.Status)));
            Assert.Equal("C_MAX_ORDERS=100", string.Join(",", parser.Constants.Select(c => c.Name + "=" + c.Value)));

            // Open <root> As <name> names the table by its fourth word.
            var table = (DataFlexTable)parser.GetAllCodeItems(DataFlexCodeItemType.Table).Single();
            Assert.Equal("Orders", table.Title);
            Assert.Equal("\"sql_orders\"", table.RootName);

            // Only the Construct_Object that does not Forward Send is reported.
            Assert.Equal(new[] { "Include file not found", "Method without Forward Send", "Method requires forward" }, parser.errorsAndWarnings.Select(e => e.errorMessage));
            Assert.All(parser.errorsAndWarnings.Skip(1), e => Assert.EndsWith("OrderBase.pkg", e.filePath));
        }

        [Fact]
        public void ReferenceScanFindsNamesInExpressionsButNotInStrings()
        {
            var parser = Parse("Order.src");
            parser.ProcessReferences("");

            Assert.True(parser.ReferenceScanCompleted);
            Assert.Equal(4, parser.codeReferences.GetCodeLines("sOrder").Count);
            Assert.Equal(2, parser.codeReferences.GetCodeLines("iMax").Count);
            Assert.Equal(2, parser.codeReferences.GetCodeLines("ShowOrder").Count);
            Assert.Null(parser.codeReferences.GetCodeLines("der"));
            Assert.Null(parser.codeReferences.GetCodeLines("call"));
        }

        [Fact]
        public void WordOperatorsStandOnlyBetweenNames()
        {
            var parts = new DataFlexExpression("(hoCommand and not bNotFound or nMinimum max 2)").Components.Select(c => c.content);
            Assert.Equal(new[] { "(", "hoCommand", "and", "not", "bNotFound", "or", "nMinimum", "max", "2", ")" }, parts);
        }

        [Fact]
        public void SplitLineKeepsStringsAndMetaTagsWhole()
        {
            Assert.Equal(new[] { "{ Visibility=Private }", "{ MethodType=Event }" }, "{ Visibility=Private } { MethodType=Event }".SplitSourceLine().Select(c => c.content));
            Assert.Equal(new[] { "Send", "Info_Box", "'Please call ShowOrder (now)'" }, "Send Info_Box 'Please call ShowOrder (now)'".SplitSourceLine().Select(c => c.content));
        }

        [Fact]
        public void GenerateDocWritesClassesWithTheirPropertiesAndMethods()
        {
            var parser = Parse("Order.src");
            var current = Directory.GetCurrentDirectory();
            try
            {
                // The page goes to the fixed path that the code names; under Mono (MONO_IOMAP) that
                // is the relative folder E:/Playground, here in a working folder of the test's own.
                Directory.SetCurrentDirectory(Directory.CreateDirectory(Path.Combine(SrcFolder, "..", "doc")).FullName);
                Directory.CreateDirectory("E:/Playground");
                new DataFlexSourceDoc().GenerateDoc(parser);
                var html = File.ReadAllText(@"E:\Playground\foo.htm");
                Assert.Contains("Class: cOrder" + Environment.NewLine, html);
                Assert.Contains("Superclass: cOrderBase", html);
                Assert.Contains("ShowOrder<br/>", html);
            }
            finally
            {
                Directory.SetCurrentDirectory(current);
            }
        }
    }
}
