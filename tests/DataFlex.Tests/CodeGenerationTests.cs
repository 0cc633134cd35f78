using System.IO;
using System.Linq;
using System.Resources;
using DataFlexSouceExplorer.CodeGenerationModels;
using Xunit;

namespace DataFlex.Tests
{
    public class CodeGenerationTests
    {
        // Renders one of the explorer's templates with a model, as its code generation callbacks do.
        static string Render(string template, object model)
        {
            // The base name must match the explorer's Properties.Resources in the assembly that
            // holds CodeGen_Model, or GetString finds no template.
            var resources = new ResourceManager("DataFlexSouceExplorer.Properties.Resources", typeof(CodeGen_Model).Assembly);
            return HandlebarsDotNet.Handlebars.Compile(resources.GetString(template))(model);
        }

        [Fact]
        public void NewClassTemplateGivesAClassThatParses()
        {
            var code = Render("NewClassTemplate", new CodeGen_Class_Model { PackageFile = "cWebObject.pkg", ClassName = "cOrderView", SuperClassName = "cWebObject" });
            var file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".pkg");
            File.WriteAllText(file, code);
            try
            {
                var parser = new DataFlexParser();
                // The naming patterns are set up before parsing, in the same order the explorer
                // uses.
                parser.CreateVarNameRegex();
                Assert.True(parser.RequestParseFile(file));

                var cls = (DataFlexObject)parser.GetAllClasses().Single();
                Assert.Equal("cOrderView:cWebObject", cls.ClassName + ":" + cls.SuperClassName);
                Assert.Equal(new[] { "Construct_Object", "End_Construct_Object" }, parser.GetAllMethods().Select(m => m.Title));
                // No source folders are added, so the package named by the template's Use line is
                // not found. That missing file is the only error expected.
                Assert.Equal(new[] { "Include file not found" }, parser.errorsAndWarnings.Select(e => e.errorMessage));
            }
            finally
            {
                // The temporary file is deleted even when an assertion fails.
                File.Delete(file);
            }
        }

        [Fact]
        public void WebControlTemplatesTakeTheNamesDerivedFromTheBaseName()
        {
            var model = new CodeGen_zalvabexWebControl_Model { BaseName = "Chart" };
            // The superclass comes from InitFromDFClass. BaseName "Chart" gives cChart,
            // custom.WebChart and jsChart in the three templates.
            model.InitFromDFClass(new dfWebClass("cWebBaseControl", "", ""));

            var pkg = Render("webclassPkgTemplate", model);
            Assert.StartsWith("Use cWebBaseControl.pkg", pkg);
            Assert.Contains("Class cChart is a cWebBaseControl", pkg);
            Assert.Contains("Set psJSClass to \"custom.WebChart\"", pkg);
            Assert.Contains("df.defineClass(\"custom.WebChart\", \"df.WebBaseControl\"", Render("webclassszdfjsTemplate", model));
            Assert.Contains("new jsChart(", Render("webclasstesthtmlTemplate", model));
        }
    }
}
