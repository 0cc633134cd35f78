using System.Collections.Generic;
using System.Windows;
using System.Xml;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using DataFlexSouceExplorer.CodeGenerationModels;

namespace DataFlexSouceExplorer
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// A workspace (.sws) path given as the first command line argument; MainWindow opens it
        /// once it has loaded.
        /// </summary>
        public static string WorkspaceFilePath = "";

        public static bool allowCreateWebControl = true;

        /// <summary>
        /// The DataFlex web classes offered as base classes for a new web control. Package and
        /// JavaScript class names are derived from the DataFlex class name.
        /// </summary>
        public static IEnumerable<dfWebClass> AllDFWebClasses = new List<dfWebClass>
        {
            new dfWebClass("cWebBaseControl", "", ""),
            new dfWebClass("cWebBaseDEO", "", ""),
            new dfWebClass("cWebBaseUIObject", "", ""),
            new dfWebClass("cWebBaseContainer", "", ""),
            new dfWebClass("cWebHtmlBox", "", ""),
            new dfWebClass("cWebForm", "", "")
        };

        /// <summary>
        /// Registers the DataFlex highlighting definition that ships with the program, so that
        /// "DataFlex" can be found by name, then takes the workspace argument.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            using (var reader = new XmlTextReader(typeof(App).Assembly.GetManifestResourceStream("DataFlexSouceExplorer.DataFlex.xshd")))
            {
                HighlightingManager.Instance.RegisterHighlighting("DataFlex", new[] { ".src", ".pkg", ".inc", ".wo", ".dg", ".vw", ".sl" }, HighlightingLoader.Load(reader, HighlightingManager.Instance));
            }

            if (e.Args.Length > 0)
            {
                WorkspaceFilePath = System.IO.Path.GetFullPath(e.Args[0]);
            }
        }
    }
}
