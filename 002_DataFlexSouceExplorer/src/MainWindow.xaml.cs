/*
 * Backs the main window of a WPF editor and explorer for DataFlex source. It opens workspaces and
 * parses a source file with DataFlexParser. From that parse it fills the code and class trees and
 * the error, dependency, constant, reference and find lists, and it shows files in AvalonEdit
 * tabs. Most handlers open or reuse a tab through ShowFile, reach its editor through
 * currentEditor, and move the caret to a parsed line by its per-file sourceLineNumber. State is
 * shared through the static thisWindow reference and the view model, whose dfp parser is replaced
 * on each parse and whose dfws workspace supplies the paths for compiling and code generation.
 * Reference scans run on their own thread and write output through the dispatcher, and the code
 * generators render Handlebars templates into the open workspace.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Microsoft.Win32;

using Newtonsoft.Json;

using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Folding;
using ICSharpCode.AvalonEdit.Snippets;
using ICSharpCode.AvalonEdit.Search;

using vdfcompctl;

using DataFlex;
using DataFlexSouceExplorer.CodeGenerationModels;
using DataFlexSouceExplorer.ViewModels;

namespace DataFlexSouceExplorer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The code item last shown in the right-hand panel by ShowDataForItem. It is set only
        /// after ShowDataForLine has run for the item's first line.
        /// </summary>
        public DataFlexCodeItem ItemShownRight = null;
        /// <summary>
        /// The parsed line last shown by ShowDataForLine. PrevLineBtn_Click and NextLineBtn_Click
        /// step from it through the parser's Lines list, and while it is null they start at the
        /// first line.
        /// </summary>
        public DataFlexSourceLine LineShownRight = null;


        /// <summary>
        /// Compiler wrapper created once in the constructor, where its events are wired.
        /// startCompile sets its Compiler and MakePath before each compile, and CompileProject
        /// calls StopCompile on it when the user cancels a running compile.
        /// </summary>
        public VDFCompiler cl = null;
        // variables
        public static MainWindow thisWindow = null;

        /// <summary>
        /// Shared state behind the window: the current parser (dfp), the workspace (dfws), the
        /// tabs, the recent workspace list and the compile flags. Many methods reach the same
        /// instance as thisWindow.viewModel.
        /// </summary>
        public MainWindowViewModel viewModel = null;

        #region Private Vars
        /// <summary>
        /// True only while CodeExplorerTree_RequestBringIntoView makes its own BringIntoView call,
        /// so the request raised by that call is let through instead of being handled again.
        /// </summary>
        private bool mSuppressRequestBringIntoView = false;
        /// <summary>
        /// Holds the one folding manager in use, attached to a single editor's TextArea. Callers
        /// run UninstallFoldingManager before installing again, so this field only ever refers to
        /// the latest manager.
        /// </summary>
        public ICSharpCode.AvalonEdit.Folding.FoldingManager foldingManager = null;
        #endregion

        /// <summary>
        /// After InitializeComponent, publishes this instance as thisWindow and sets the view model
        /// as DataContext, then subscribes to every compiler event. The recent workspace list and
        /// any workspace path given to the application are handled later, in MainWindow_Loaded.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            thisWindow = this;

            viewModel = new MainWindowViewModel();
            this.DataContext = viewModel;

            // Messages, warnings, errors and critical errors from the compiler all end up in the
            // output pane through AddOutputText. The end-of-compile event runs FinishCompile
            // unless a batch compile is marked in the view model.
            cl = new VDFCompiler();
            cl.OnBeginCompile += Cl_OnBeginCompile;
            cl.OnEndCompile += Cl_OnEndCompile;
            cl.OnCompileMessage += Cl_OnCompileMessage;
            cl.OnCriticalError += Cl_OnCriticalError;
            cl.OnCompileWarning += Cl_OnCompileWarning;
            cl.OnCompileError += Cl_OnCompileError;
            viewModel.compilerEnabled = true;

            this.Loaded += MainWindow_Loaded;
            this.Closing += MainWindow_Closing;
        }

        /// <summary>
        /// Restores the recent workspace list from its JSON setting, then opens the workspace whose
        /// path is held in App.WorkspaceFilePath, if one is set. Any exception in either step is
        /// swallowed, so a corrupt setting keeps the view model's default list and the window still
        /// finishes loading.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                string recentWorkspacesSetting = Properties.Settings.Default.RecentWorkspaces;
                if (!string.IsNullOrEmpty(recentWorkspacesSetting))
                {
                    // Json.NET turns a stored JSON null into a null collection, which the
                    // following check skips.
                    ObservableCollection<string> recentworkspaces = JsonConvert.DeserializeObject<ObservableCollection<string>>(recentWorkspacesSetting);
                    if (recentworkspaces != null)
                    {
                        viewModel.RecentWorkspaces = recentworkspaces;
                    }
                }

                

                // RequestOpenWorkspace runs its own checks and shows its own errors, so only
                // failures outside its try block reach the empty catch below.
                if (!string.IsNullOrEmpty(App.WorkspaceFilePath))
                {
                    RequestOpenWorkspace(App.WorkspaceFilePath);
                }
            }
            catch (Exception)
            {

            }   
        }

        /// <summary>
        /// The reverse of MainWindow_Loaded: it writes the recent workspace list back as JSON and
        /// saves the settings. Closing is never cancelled here.
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            Properties.Settings.Default.RecentWorkspaces = JsonConvert.SerializeObject(viewModel.RecentWorkspaces);

            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Moves the caret to the right-clicked point, so that the methods reading the caret act on
        /// the clicked word rather than on the earlier caret position. textValueUnderCursor, used
        /// by MI_FindReferences_Click and MI_OpenFileUnderCursor_Click, is one such method.
        /// </summary>
        private void TextArea_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            var ta = currentEditor();

            if(ta != null)
            {
                    // GetPositionFromPoint returns null when no text position lies under the
                    // point, for example below the last line. In that case the caret stays where
                    // it was.
                    ICSharpCode.AvalonEdit.TextViewPosition? tvp = ta.GetPositionFromPoint(e.GetPosition(ta));
                    if(tvp != null)
                    {
                        ta.TextArea.Caret.Position = tvp.Value;
                    }            
            }
        }

        /// <summary>
        /// Returns null when nothing is selected, or when the selection is not an EditorTabItem.
        /// </summary>
        private EditorTabItem currentEditorTab()
        {
            return EditorTabs.SelectedItem as EditorTabItem;
        }

        /// <summary>
        /// Finds the TextEditor that shows the selected tab. The editor lives in the tab control's
        /// ContentTemplate, so it is looked up by the name textEditor inside the template part
        /// PART_SelectedContentHost, not through the tab item. The result is null when no
        /// EditorTabItem is selected or when the presenter has no DataContext yet, so every caller
        /// has to allow for null.
        /// </summary>
        private TextEditor currentEditor()
        {
            TextEditor editor = null;

            TabControl tabc = EditorTabs;

            if(tabc.SelectedItem as EditorTabItem == null)
            {
                return null;
            }

            ContentPresenter myPresenter = tabc.Template.FindName("PART_SelectedContentHost", tabc) as ContentPresenter;
            if(myPresenter.DataContext == null)
            {
                return null;
            }
            editor = tabc.ContentTemplate.FindName("textEditor", myPresenter) as TextEditor;

            return editor;
        }

        /// <summary>
        /// A non-empty selection wins, which lets a user look up text that holds spaces or brackets
        /// by selecting it. Otherwise the word around the caret is used.
        /// </summary>
        private String textValueUnderCursorOrSelection()
        {
            TextEditor te = currentEditor();
            if(te == null)
            {
                return "";
            }

            if (!string.IsNullOrEmpty(te.SelectedText))
            {
                return te.SelectedText;
            }

            return textValueUnderCursor();
        }

        /// <summary>
        /// Returns the word around the caret, bounded by whitespace or brackets. Opening brackets
        /// end the backward scan, and both opening and closing brackets end the forward scan. For
        /// example, in Send Foo(x) with the caret between the two o characters (offset 7), the
        /// backward scan stops on the space at 4, so startpos becomes 5. The forward scan stops on
        /// the ( at 8, and Substring(5, 3) gives Foo. A caret between two whitespace characters
        /// gives an empty string.
        /// </summary>
        private String textValueUnderCursor()
        {
            TextEditor te = currentEditor();
            if (te == null)
            {
                return "";
            }

            int curpos = te.CaretOffset;

            string fulltext = te.Text;

            if (string.IsNullOrEmpty(fulltext))
            {
                return "";
            }

            int startpos = curpos - 1;

            // Scans backwards from the character before the caret to the first whitespace or
            // opening bracket, so a caret just after a word still finds that word.
            for(; startpos >= 0; startpos--)
            {
                if(startpos>=fulltext.Length)
                {
                    break;
                }
                char curchar = fulltext[startpos];

                if(char.IsWhiteSpace(curchar) || curchar == '(' || curchar == '[' || curchar == '{')
                {
                    break;
                }
            }
            // Steps past the boundary character. When the scan ran off the start of the text, this
            // turns -1 into 0.
            startpos++;

            // The forward scan begins at the caret itself, so the character just after the caret
            // is the first one tested. A caret directly before ( therefore gives a word that ends
            // at the caret.
            int endpos = curpos;

            for (; endpos < fulltext.Length; endpos++)
            {
                char curchar = fulltext[endpos];

                if (char.IsWhiteSpace(curchar) || curchar == '(' || curchar == '[' || curchar == '{' || curchar == ')' || curchar == ']' || curchar == '}')
                {
                    break;
                }
            }

            if (startpos > endpos)
            {
                return "";
            }

            return fulltext.Substring(startpos, endpos-startpos);
        }

        /// <summary>
        /// Returns only the part of the word to the left of the caret, from the last whitespace or
        /// opening bracket up to the caret. Unlike textValueUnderCursor it ignores the text after
        /// the caret, so textEditor_KeyDown can match a keyword just typed. For example, in a line
        /// of two spaces followed by For, with the caret right after the r, the scan stops on the
        /// second space (offset 1) and the result is Substring(2, 3), For. With the caret at offset
        /// 0 the loop never runs and the result is empty.
        /// </summary>
        private String textValueBeforeCursor()
        {
            TextEditor te = currentEditor();
            if (te == null)
            {
                return "";
            }

            int curpos = te.CaretOffset;

            string fulltext = te.Text;

            if (string.IsNullOrEmpty(fulltext))
            {
                return "";
            }

            int startpos = curpos-1;

            for (; startpos >= 0; startpos--)
            {
                char curchar = fulltext[startpos];

                if (char.IsWhiteSpace(curchar) || curchar == '(' || curchar == '[' || curchar == '{')
                {
                    break;
                }
            }

            int endpos = curpos;

            if (startpos > endpos)
            {
                return "";
            }

            startpos++;

            return fulltext.Substring(startpos, endpos - startpos);
        }

        /// <summary>
        /// Adds one flat node per item to ClassTree, with no child nodes. Each node is tagged with
        /// its code item so ClassTree_SelectedItemChanged can show it. Only Class items get an icon
        /// name. For any other type the image URI names no file, and the try only ensures that a
        /// failure there never stops the node, with its title, from being added.
        /// </summary>
        private void AddItemsToClassExplorer(string filePath, DataFlexParser dfp, List<DataFlexCodeItem> items)
        {
            foreach(DataFlexCodeItem item in items)
            {
                TreeViewItem tvi = new TreeViewItem();
                tvi.Tag = item;
                
                StackPanel topPanel = new StackPanel();
                topPanel.Orientation = Orientation.Horizontal;

                string imageName = "";
                switch(item.ItemType)
                {
                    case DataFlexCodeItemType.Class:
                        imageName = "tree_class20.png";
                        break;
                    default:
                        break;
                }
                try
                {
                    var image = new System.Windows.Controls.Image();
                    image.Source = new BitmapImage(new Uri("pack://application:,,,/Images/" + imageName));
                    image.Width = 16;
                    image.Height = 16;
                    topPanel.Children.Add(image);
                }
                catch(Exception)
                {

                }

                var textBlock = new TextBlock();
                textBlock.Text = item.Title;
                textBlock.Margin = new Thickness(3);
                topPanel.Children.Add(textBlock);

                tvi.Header = topPanel;


                ClassTree.Items.Add(tvi);
            }
        }

        /// <summary>
        /// Searches depth first, testing each node before its children, and returns the first
        /// TreeViewItem whose Tag equals the item by ==, or null. It only finds nodes in the
        /// collection passed in, and the code explorer holds only the current file's items, so
        /// items of other files are not found. The cast relies on every node's Tag being a
        /// DataFlexCodeItem, which holds for the nodes built by AddItemsToCodeExplorer.
        /// </summary>
        public TreeViewItem FindCodeItemInTree(ItemCollection nodes, DataFlexCodeItem item)
        {
            foreach (TreeViewItem node in nodes)
            {
                if ((DataFlexCodeItem)node.Tag == item)
                {
                    return node;
                }

                TreeViewItem rnode = FindCodeItemInTree(node.Items, item);
                if(rnode != null)
                {
                    return rnode;
                }
            }
            return null;
        }

        /// <summary>
        /// Builds the code explorer recursively. Each item becomes a node with an icon chosen by
        /// its type and its title, is added to nodes, and then has its children added under it by
        /// this same method. Child items from other files are filtered out, so the contents of
        /// included files do not appear in the current file's tree. A child dropped this way takes
        /// its own children with it, since they are never visited.
        /// </summary>
        private void AddItemsToCodeExplorer(string filePath, DataFlexParser dfp, System.Windows.Controls.ItemCollection nodes, List<DataFlexCodeItem> items)
        {
            foreach (DataFlexCodeItem item in items)
            {

                TreeViewItem tvi = new TreeViewItem();
                tvi.Tag = item;

                StackPanel topPanel = new StackPanel();
                topPanel.Orientation = Orientation.Horizontal;

                string imageName = "";
                switch (item.ItemType)
                {
                    case DataFlexCodeItemType.Class:
                        imageName = "tree_class20.png";
                        break;
                    case DataFlexCodeItemType.Object:
                        imageName = "tree_object20.png";
                        break;
                    case DataFlexCodeItemType.Method:
                        imageName = "tree_meth20.png";
                        break;
                    case DataFlexCodeItemType.Property:
                        imageName = "tree_prop20.png";
                        break;
                    case DataFlexCodeItemType.Command:
                        imageName = "tree_command20.png";
                        break;
                    // Include items get no icon, the same as the default case. Their empty name
                    // skips the image step below.
                    case DataFlexCodeItemType.Include:
                        imageName = "";
                        break;
                    case DataFlexCodeItemType.ExternalFunction:
                        imageName = "tree_extfunc20.png";
                        break;
                    case DataFlexCodeItemType.IfElse:
                    case DataFlexCodeItemType.Case:
                        imageName = "tree_ifelse20.png";
                        break;
                    case DataFlexCodeItemType.Image:
                        imageName = "tree_image20.png";
                        break;
                    case DataFlexCodeItemType.Loop:
                        imageName = "tree_loop20.png";
                        break;
                    case DataFlexCodeItemType.Struct:
                        imageName = "tree_struct20.png";
                        break;
                    case DataFlexCodeItemType.Table:
                        imageName = "tree_table20.png";
                        break;
                    case DataFlexCodeItemType.Transaction:
                        imageName = "tree_trans20.png";
                        break;
                    default:
                        imageName = "";
                        break;
                }

                // An empty name leaves the node with its text only. A failure while loading an
                // icon is swallowed, with the same result.
                if(!string.IsNullOrEmpty(imageName))
                {
                    try
                    {
                        var image = new System.Windows.Controls.Image();
                        image.Source = new BitmapImage(new Uri("pack://application:,,,/Images/" + imageName));
                        image.Width = 16;
                        image.Height = 16;
                        topPanel.Children.Add(image);
                    }
                    catch (Exception)
                    {

                    }
                }

                var textBlock = new TextBlock();
                textBlock.Text = item.Title;
                textBlock.Margin = new Thickness(3);
                topPanel.Children.Add(textBlock);

                tvi.Header = topPanel;

                nodes.Add(tvi);


                // Add child items
                var childItems = item.Items.Where(ci => ci.sourceFilePath == filePath).ToList();
                // tvi is already in nodes at this point, so the tree is built from the top down
                // and each child goes under its parent's node.
                AddItemsToCodeExplorer(filePath, dfp, tvi.Items, childItems);
            }
        }

        /// <summary>
        /// Rebuilds the code explorer for one file from the current parser. The roots are items of
        /// any type in that file that are flagged IsRootInFile, and AddItemsToCodeExplorer adds
        /// everything below them. The tree is cleared first, so it stays empty when there is no
        /// parse or when the parse did not include the file. thisWindow is the same window, set in
        /// the constructor.
        /// </summary>
        private void FillCodeExplorerForFile(string filePath)
        {
            this.CodeExplorerTree.Items.Clear();
            if (MainWindow.thisWindow.viewModel.dfp != null)
            {
                var rootItems = MainWindow.thisWindow.viewModel.dfp.GetAllCodeItems(DataFlexCodeItemType.Any).Where(ci => ci.sourceFilePath == filePath && ci.IsRootInFile == true).ToList();

                AddItemsToCodeExplorer(filePath, MainWindow.thisWindow.viewModel.dfp, this.CodeExplorerTree.Items, rootItems);
            }
        }

        /// <summary>
        /// Does the same for the class list, but takes only Class items flagged IsRootInFile in the
        /// file. Classes without that flag are not listed, and no children are shown.
        /// </summary>
        private void FillClassExplorerForFile(string filePath)
        {
            this.ClassTree.Items.Clear();
            if (MainWindow.thisWindow.viewModel.dfp != null)
            {
                var rootItems = MainWindow.thisWindow.viewModel.dfp.GetAllCodeItems(DataFlexCodeItemType.Class).Where(ci => ci.sourceFilePath == filePath && ci.IsRootInFile == true).ToList();

                AddItemsToClassExplorer(filePath, MainWindow.thisWindow.viewModel.dfp, rootItems);
            }
        }


        /// <summary>
        /// Makes a tab for filePath current. It reuses the first tab that already has that path
        /// unless forceNew asks for another, then refills both explorers for the file and hooks the
        /// caret handler. A new tab gets a highlighting definition picked from the upper-cased
        /// extension, so .Xml and .XML both map to XML. The extensions .src and .pkg, any other
        /// extension, and the empty path of an untitled tab all keep DataFlex. Every call in this
        /// window that passes an empty path also passes forceNew, so each untitled tab is a
        /// separate tab.
        /// </summary>
        private void ShowFile(string filePath, bool forceNew)
        {
            EditorTabItem editortab = null;

            // Paths are matched as exact strings, so the same file reached through a differently
            // spelled or differently cased path opens a second tab.
            var editors = viewModel.Tabs.Where(ti => ti.FilePath == filePath);

            if(editors.Count() == 0 || forceNew)
            {
                var def = HighlightingManager.Instance.GetDefinition("DataFlex");

                switch (Path.GetExtension(filePath).ToUpper())
                {
                    case ".XML":
                        def = HighlightingManager.Instance.GetDefinition("XML");
                        break;
                    case ".HTM":
                    case ".HTML":
                        def = HighlightingManager.Instance.GetDefinition("HTML");
                        break;
                    case ".CSS":
                        def = HighlightingManager.Instance.GetDefinition("CSS");
                        break;
                    case ".CS":
                        def = HighlightingManager.Instance.GetDefinition("C#");
                        break;
                    case ".C":
                        def = HighlightingManager.Instance.GetDefinition("C++");
                        break;
                    case ".JS":
                        def = HighlightingManager.Instance.GetDefinition("JavaScript");
                        break;
                    default:
                        break;
                }

                editortab = new EditorTabItem
                {
                    FilePath = filePath,
                    HighlightDef = def
                };
                viewModel.Tabs.Add(editortab);

            }
            else
            {
                editortab = editors.First();
            }

            // currentEditor reads the selected content host, so the selection is set before the
            // editor is looked up below.
            EditorTabs.SelectedItem = editortab;

            // Both explorers are rebuilt from the parser on every call, even when the tab was
            // already shown.
            FillCodeExplorerForFile(filePath);
            FillClassExplorerForFile(filePath);

            
            TextEditor ted = currentEditor();
            if(ted != null)
            {
                // The handler is removed first, so ShowFile never adds it twice to an editor.
                ted.TextArea.Caret.PositionChanged -= Caret_PositionChanged;
                ted.TextArea.Caret.PositionChanged += Caret_PositionChanged;
            }


        }

        private void Caret_PositionChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Opens an untitled tab. forceNew gives a fresh tab even when other untitled tabs already
        /// exist.
        /// </summary>
        private void RequestNewFile()
        {
            ShowFile("", true);
        }

        /// <summary>
        /// Opens the chosen file in a tab without parsing it. The explorers stay empty unless the
        /// current parse already covers that path.
        /// </summary>
        private void RequestOpenFile()
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.DefaultExt = "*.*"; 
            dlg.Filter = "Source (*.src)|*.src|Packages (*.pkg)|*.pkg|All Files (*.*)|*.*"; 

            Nullable<bool> result = dlg.ShowDialog();

            if (result == true)
            {
                string filename = dlg.FileName;
                ShowFile(filename, false);
            }
        }

        /// <summary>
        /// Empties the output pane, the view model's lists and the error list before a new parse,
        /// so results from the previous parse are not mixed in.
        /// </summary>
        private void ClearAllDisplay()
        {
            OutputText.Clear();
            viewModel.ClearAll();
            errorList.ItemsSource = null;
        }


        /// <summary>
        /// Resolves a project file name against the workspace's first AppSrcPath, made fully
        /// qualified, and parses that file. When CanParse is false, the parse is refused and the
        /// view model's last error message is shown instead.
        /// </summary>
        public void DoParseProject(string filename)
        {
            if(!viewModel.CanParse)
            {
                MessageBox.Show(viewModel.LastErrorMessage);
                return;
            }

            string fullname = System.IO.Path.Combine(viewModel.dfws.FullyQualifiedWsPath(viewModel.dfws.FirstAppSrcPath), filename);

            DoParseFile(fullname);

        }

        /// <summary>
        /// Runs DoProcessReferences on a new thread so the window stays responsive during the scan.
        /// The thread is not marked as a background thread.
        /// </summary>
        public void RequestProcessReferences()
        {
            Thread myNewThread = new Thread(DoProcessReferences);
            myNewThread.Start();
        }

        /// <summary>
        /// Parses the file with a parser of its own that is never stored in the view model, then
        /// shows the file. The explorers, error list and navigation therefore keep using the
        /// previous parse.
        /// </summary>
        public void DoPrettyFile(string srcfilepath)
        {
            DataFlexParser parser = new DataFlexParser();
            parser.RequestParseFile(srcfilepath);

            ShowFile(srcfilepath, false);
        }


        /// <summary>
        /// Runs a full parse of one file and refreshes the whole display from it. A new parser
        /// replaces the view model's parser and is configured before the ParseOptions dialog opens.
        /// Cancelling the dialog therefore still leaves the display cleared and an unparsed parser
        /// in place. After a confirmed parse the file is shown and the error, dependency and
        /// constant lists are filled, and a reference scan follows only when the dialog's deep scan
        /// box is checked. Any exception is shown in a message box.
        /// </summary>
        public void DoParseFile(string wsfilepath)
        {
            ClearAllDisplay();
            try
            {
                DataFlexParser aParser = new DataFlexParser();
                thisWindow.viewModel.dfp = aParser;

                // Each variable type has one name setting for local variables and one for global
                // variables, and both are copied into the parser as a pair.
                aParser.VarName_String = Properties.Settings.Default.VarName_String;
                aParser.VarName_GlobalString = Properties.Settings.Default.VarName_StringGlobal;

                aParser.VarName_Integer = Properties.Settings.Default.VarName_Integer;
                aParser.VarName_GlobalInteger = Properties.Settings.Default.VarName_IntegerGlobal;

                aParser.VarName_Number = Properties.Settings.Default.VarName_Number;
                aParser.VarName_GlobalNumber = Properties.Settings.Default.VarName_NumberGlobal;

                aParser.VarName_Date = Properties.Settings.Default.VarName_Date;
                aParser.VarName_GlobalDate = Properties.Settings.Default.VarName_DateGlobal;

                aParser.VarName_Real = Properties.Settings.Default.VarName_Real;
                aParser.VarName_GlobalReal = Properties.Settings.Default.VarName_RealGlobal;

                aParser.VarName_Address = Properties.Settings.Default.VarName_Address;
                aParser.VarName_GlobalAddress = Properties.Settings.Default.VarName_AddressGlobal;

                aParser.VarName_Handle = Properties.Settings.Default.VarName_Handle;
                aParser.VarName_GlobalHandle = Properties.Settings.Default.VarName_HandleGlobal;

                aParser.VarName_RowId = Properties.Settings.Default.VarName_RowId;
                aParser.VarName_GlobalRowId = Properties.Settings.Default.VarName_RowIdGlobal;

                aParser.VarName_Boolean = Properties.Settings.Default.VarName_Boolean;
                aParser.VarName_GlobalBoolean = Properties.Settings.Default.VarName_BooleanGlobal;

                aParser.VarName_Variant = Properties.Settings.Default.VarName_Variant;
                aParser.VarName_GlobalVariant = Properties.Settings.Default.VarName_VariantGlobal;

                aParser.VarName_BigInt = Properties.Settings.Default.VarName_BigInt;
                aParser.VarName_GlobalBigInt = Properties.Settings.Default.VarName_BigIntGlobal;

                aParser.VarName_LongPtr = Properties.Settings.Default.VarName_LongPtr;
                aParser.VarName_GlobalLongPtr = Properties.Settings.Default.VarName_LongPtrGlobal;

                aParser.VarName_DWord = Properties.Settings.Default.VarName_DWord;
                aParser.VarName_GlobalDWord = Properties.Settings.Default.VarName_DWordGlobal;

                aParser.VarName_Pointer = Properties.Settings.Default.VarName_Pointer;
                aParser.VarName_GlobalPointer = Properties.Settings.Default.VarName_PointerGlobal;

                aParser.VarName_UInteger = Properties.Settings.Default.VarName_UInteger;
                aParser.VarName_GlobalUInteger = Properties.Settings.Default.VarName_UIntegerGlobal;

                aParser.VarName_Float = Properties.Settings.Default.VarName_Float;
                aParser.VarName_GlobalFloat = Properties.Settings.Default.VarName_FloatGlobal;

                aParser.VarName_DateTime = Properties.Settings.Default.VarName_DateTime;
                aParser.VarName_GlobalDateTime = Properties.Settings.Default.VarName_DateTimeGlobal;

                aParser.VarName_TimeSpan = Properties.Settings.Default.VarName_TimeSpan;
                aParser.VarName_GlobalTimeSpan = Properties.Settings.Default.VarName_TimeSpanGlobal;

                aParser.VarName_Short = Properties.Settings.Default.VarName_Short;
                aParser.VarName_GlobalShort = Properties.Settings.Default.VarName_ShortGlobal;

                aParser.VarName_UChar = Properties.Settings.Default.VarName_UChar;
                aParser.VarName_GlobalUChar = Properties.Settings.Default.VarName_UCharGlobal;

                aParser.VarName_UBigInt = Properties.Settings.Default.VarName_UBigInt;
                aParser.VarName_GlobalUBigInt = Properties.Settings.Default.VarName_UBigIntGlobal;

                aParser.VarName_UShort = Properties.Settings.Default.VarName_UShort;
                aParser.VarName_GlobalUShort = Properties.Settings.Default.VarName_UShortGlobal;

                aParser.VarName_Decimal = Properties.Settings.Default.VarName_Decimal;
                aParser.VarName_GlobalDecimal = Properties.Settings.Default.VarName_DecimalGlobal;

                aParser.VarName_Currency = Properties.Settings.Default.VarName_Currency;
                aParser.VarName_GlobalCurrency = Properties.Settings.Default.VarName_CurrencyGlobal;

                aParser.VarName_Char = Properties.Settings.Default.VarName_Char;
                aParser.VarName_GlobalChar = Properties.Settings.Default.VarName_CharGlobal;

                aParser.VarName_Time = Properties.Settings.Default.VarName_Time;
                aParser.VarName_GlobalTime = Properties.Settings.Default.VarName_TimeGlobal;

                // Runs only after every name setting above has been assigned, so it sees the
                // complete set.
                aParser.CreateVarNameRegex();

                // The method length limit comes from the view model, not from the settings read
                // above.
                thisWindow.viewModel.dfp.MaxMethodLinesWarning = thisWindow.viewModel.MaxMethodLinesWarning;

                thisWindow.viewModel.dfp.InfoEvent += Dfp_InfoEvent;

                // The dialog gets the workspace, the new parser and the path before the parse
                // runs. Its owner is set to the application's main window, so it opens centred
                // over it.
                ParseOptions popts = new ParseOptions(thisWindow.viewModel.dfws, thisWindow.viewModel.dfp, wsfilepath);
                popts.Owner = Application.Current.MainWindow;
                popts.WindowStartupLocation = WindowStartupLocation.CenterOwner;  
                

                if (popts.ShowDialog() != true)
                {
                    return;
                }
                // RequestParseFile below runs on the UI thread, so the window does not respond
                // until the parse returns.
                DateTime starttime = DateTime.Now;

                AddOutputText(string.Format(@"Parse {0} Starting at {1}", wsfilepath, starttime));
                thisWindow.viewModel.dfp.RequestParseFile(wsfilepath);
                
                DateTime endtime = DateTime.Now;
                var timedif = endtime.Subtract(starttime);

                // Elapsed time is written without padding and without days, so a parse of 1 minute
                // 5 seconds reads 0:1:5.
                string timedifString = string.Format("{0}:{1}:{2}", timedif.Hours, timedif.Minutes, timedif.Seconds);

                AddOutputText(string.Format(@"Parsing Finished At {0}. Parsing time: {1}", endtime, timedifString));
                AddOutputText(string.Format(@"Parsed {0} Lines", thisWindow.viewModel.dfp.Lines.Count()));


                // View the file
                ShowFile(wsfilepath, false);


                // Show Warnings
                errorList.ItemsSource = new ObservableCollection<DataFlexErrorOrWarning>(thisWindow.viewModel.dfp.errorsAndWarnings);

                // Show Dependencies
                viewModel.ShowDependencies(0, 0);

                // Show Constants
                viewModel.ShowConstants(0, 0);

                // Initial Load of References
                viewModel.DependenciesDetails = new ObservableCollection<DataFlexFileDependencyDetail>();

                // With the deep scan box checked, the reference scan starts on its own thread.
                // Otherwise no scan runs until MI_ScanForReference_Click requests one.
                if (popts.deepScanCk.IsChecked == true)
                {
                    RequestProcessReferences();
                }

                
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            
        }

        /// <summary>
        /// Refuses to start a parse while a reference scan is running. DoParseFile replaces
        /// viewModel.dfp, and the scan thread reads viewModel.dfp again after its scan returns.
        /// </summary>
        private void RequestParseFile()
        {
            if(thisWindow.viewModel.dfp != null)
            {
                if(thisWindow.viewModel.dfp.ProcessingReferences)
                {
                    MessageBox.Show("System Processing References");
                    return;
                }
            }

            try
            {
                Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
                dlg.DefaultExt = "*.*"; 
                dlg.Filter = "Source (*.src)|*.src|Packages (*.pkg)|*.pkg|All Files (*.*)|*.*"; 

                Nullable<bool> result = dlg.ShowDialog();

                if (result == true)
                {
                    string filename = dlg.FileName;
                    DoParseFile(filename);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Appends a line to the output pane through Dispatcher.Invoke, so the reference scan
        /// thread and the compiler handlers can call it. Invoke waits until the UI thread has done
        /// the append. Each line ends with a carriage return only.
        /// </summary>
        private void AddOutputText(string text)
        {

            this.Dispatcher.Invoke(() => {
                this.OutputText.AppendText(text);
                this.OutputText.AppendText("\r");
            });

        }

        /// <summary>
        /// Runs on the thread started by RequestProcessReferences. It notifies the view model
        /// before and after ProcessReferences, then reports the keyword count whether the scan
        /// finished or was cancelled through MI_CancelReferenceScan_Click. Every step reads
        /// thisWindow.viewModel.dfp afresh, so each one uses whichever parser is current at that
        /// moment.
        /// </summary>
        private void DoProcessReferences()
        {
            AddOutputText(string.Format(@"Parsing References started at {0}", DateTime.Now));

            this.viewModel.NotifyReferencesChanged();
             thisWindow.viewModel.dfp.ProcessReferences("");

            if(thisWindow.viewModel.dfp.ReferenceScanCancelled == true)
            {
                AddOutputText(string.Format(@"Parsing References cancelled at {0}", DateTime.Now));
                AddOutputText(string.Format(@"Found {0} keywords", thisWindow.viewModel.dfp.codeReferences.References.Count()));
            }
            else
            {
                AddOutputText(string.Format(@"Parsing References finished at {0}", DateTime.Now));
                AddOutputText(string.Format(@"Found {0} keywords", thisWindow.viewModel.dfp.codeReferences.References.Count()));
            }

            this.viewModel.NotifyReferencesChanged();

        }

        /// <summary>
        /// Answers every info message from the parser with true and shows nothing.
        /// </summary>
        private bool Dfp_InfoEvent(ParserInfoDelegate_Type infoType, string infoMsg)
        {
            return true;
        }

        private void ExecuteOpen(object sender, ExecutedRoutedEventArgs e)
        {
        }

        private void CanExecuteOpen(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Shows one parsed line. If the selected tab holds another file it switches to the line's
        /// file, then moves the caret to the start of the line, hides every item panel, and fills
        /// in the line number, content, comment and split components. With no selected tab it only
        /// records the line and returns.
        /// </summary>
        private void ShowDataForLine(DataFlexSourceLine topLine)
        {
            
            this.LineShownRight = topLine;
            EditorTabItem editortab = EditorTabs.SelectedItem as EditorTabItem;
            if(editortab == null)
            {
                return;
            }

            // Only a different file calls ShowFile, and ShowFile reuses that file's tab if one is
            // open, so moving between lines of one file opens no new tabs.
            if(!editortab.FilePath.Equals(topLine.FilePath))
            {
                ShowFile(topLine.FilePath, false);
            }


            TextEditor ted = currentEditor();
            if(ted != null)
            {
                // sourceLineNumber is the line within its own file and is used directly as the
                // editor's 1-based line number. The zero-length selection at the line's offset
                // simply places the caret there.
                ted.ScrollToLine((int)topLine.sourceLineNumber);
                ted.Select(ted.Document.GetLineByNumber((int)topLine.sourceLineNumber).Offset, 0);
            }


            // Every item panel is hidden here. ShowDataForItem shows the one that matches its item
            // type after calling this method.
            IncludeFile_Properties.Visibility = System.Windows.Visibility.Collapsed;
            IncludeFile_Class.Visibility = System.Windows.Visibility.Collapsed;
            IncludeFile_Object.Visibility = System.Windows.Visibility.Collapsed;
            IncludeFile_Method.Visibility = System.Windows.Visibility.Collapsed;
            IncludeFile_Table.Visibility = System.Windows.Visibility.Collapsed;
            IncludeFile_Transaction.Visibility = System.Windows.Visibility.Collapsed;
            

            // Display Line View
            LineNumber.Text = topLine.sourceLineNumber.ToString();

            sourceLineContent.Text = topLine.content;

            sourceLineComment.Text = topLine.comment;

            sourceLineComponents.Text = "";
            // SplitSourceLine breaks the line content into components, which are shown one per
            // line.
            var components = topLine.content.SplitSourceLine();
            foreach(DataFlexSourceLineComponent c in components)
            {
                sourceLineComponents.Text += c.content + "\r\n";
                
            }
        }

        /// <summary>
        /// Shows a code item in the right-hand panel: its first line as ShowDataForLine does, then
        /// the panel for its kind, its parameters and variables, and its comments and meta tags.
        /// </summary>
        public void ShowDataForItem(DataFlexCodeItem item)
        {
            // LineNumber indexes the parser's combined Lines list, unlike sourceLineNumber, which
            // counts lines within one file. ShowDataForLine must run first because it hides all
            // item panels: run after the settings below, it would undo them.
            ShowDataForLine(item.dfParser.Lines[(int)item.LineNumber]);
            this.ItemShownRight = item;

            // One panel becomes visible when the type is Method, Class, Object, Property, Table or
            // Transaction. Any other type, such as Command, leaves all six hidden.
            IncludeFile_Method.Visibility = (item.ItemType == DataFlexCodeItemType.Method) ? Visibility.Visible : Visibility.Collapsed;
            IncludeFile_Class.Visibility = (item.ItemType == DataFlexCodeItemType.Class) ? Visibility.Visible : Visibility.Collapsed;
            IncludeFile_Object.Visibility = (item.ItemType == DataFlexCodeItemType.Object) ? Visibility.Visible : Visibility.Collapsed;
            IncludeFile_Properties.Visibility = (item.ItemType == DataFlexCodeItemType.Property) ? Visibility.Visible : Visibility.Collapsed;
            IncludeFile_Table.Visibility = (item.ItemType == DataFlexCodeItemType.Table) ? Visibility.Visible : Visibility.Collapsed;
            IncludeFile_Transaction.Visibility = (item.ItemType == DataFlexCodeItemType.Transaction) ? Visibility.Visible : Visibility.Collapsed;

            DataFlexMethod method = item as DataFlexMethod;
            // Only methods have parameters. For any other item the parameter list is unbound.
            MethodParamsList.ItemsSource = (method != null) ? method.Parameters : null;
            VariablesList.ItemsSource = item.Variables;

            priorCommentsTB.Text = string.Join("\r\n", item.priorComments);
            xmlCommentsTB.Text = string.Join("\r\n", item.XmlComments);
            MetaDataTB.Text = string.Join("\r\n", item.MetaTagLines);
        }

        /// <summary>
        /// Copies the open workspace into the workspace panel: its file and DataFlex version, the
        /// system info for that version, the path settings as Name=value lines, and the library,
        /// package, table and project lists. PathsList is cleared first, so reopening a workspace
        /// does not add its lines twice.
        /// </summary>
        private void ShowWorkspaceInfo()
        {
            dfWorkspaceTB.Text = thisWindow.viewModel.dfws.swsFilePath;
            dfRevTB.Text = thisWindow.viewModel.dfws.dfVersion;

            dfInfo.DataContext = DataFlexWorkspace.GetDFSystemInfo(thisWindow.viewModel.dfws.dfVersion);
            wsInfo.DataContext = thisWindow.viewModel.dfws;


            PathsList.Items.Clear();
            PathsList.Items.Add("Home=" + thisWindow.viewModel.dfws.Home);
            PathsList.Items.Add("AppSrcPath=" + thisWindow.viewModel.dfws.AppSrcPath);
            PathsList.Items.Add("BitmapPath=" + thisWindow.viewModel.dfws.BitmapPath);
            PathsList.Items.Add("DataPath=" + thisWindow.viewModel.dfws.DataPath);
            PathsList.Items.Add("DdSrcPath=" + thisWindow.viewModel.dfws.DdSrcPath);
            PathsList.Items.Add("HelpPath=" + thisWindow.viewModel.dfws.HelpPath);
            PathsList.Items.Add("IdeSrcPath=" + thisWindow.viewModel.dfws.IdeSrcPath);
            PathsList.Items.Add("ProgramPath=" + thisWindow.viewModel.dfws.ProgramPath);
            PathsList.Items.Add("AppHtmlPath=" + thisWindow.viewModel.dfws.AppHtmlPath);
            PathsList.Items.Add("FileList=" + thisWindow.viewModel.dfws.FileList);

            librariesList.ItemsSource = thisWindow.viewModel.dfws.Libraries;
            packagesList.ItemsSource = thisWindow.viewModel.dfws.PackagesConfig.Packages;
            tablesList.ItemsSource = thisWindow.viewModel.dfws.fileList.Entries;
            projectsList.ItemsSource = thisWindow.viewModel.dfws.Projects;
        }

        /// <summary>
        /// Opens a workspace from wsfilepath, asking with a file dialog when the path is empty. A
        /// cancelled dialog leaves the path empty, and nothing more happens. If the workspace
        /// reports Opened as false, its path is removed from the recent list. A successful open is
        /// shown and then added to the list. Exceptions are shown in a message box and leave the
        /// recent list unchanged.
        /// </summary>
        public void RequestOpenWorkspace(string wsfilepath)
        {
            if(!viewModel.CanChangeWorkspace)
            {
                MessageBox.Show(viewModel.LastErrorMessage);
                return;
            }

            if(string.IsNullOrEmpty(wsfilepath))
            {
                Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
                dlg.DefaultExt = ".sws"; 
                dlg.Filter = "DataFlex Workspace (*.sws)|*.sws|All Files (*.*)|*.*"; 

                Nullable<bool> result = dlg.ShowDialog();

                if (result == true)
                {
                    wsfilepath = dlg.FileName;
                }
            }

            if (!string.IsNullOrEmpty(wsfilepath))
            {
                try
                {
                    viewModel.OpenWorkspace(wsfilepath);

                    if (thisWindow.viewModel.dfws.Opened == false)
                    {
                        MessageBox.Show("Unable to open DataFlex workspace");
                        viewModel.RemoveRecentWorkspace(wsfilepath);
                        return;
                    }

                    ShowWorkspaceInfo();

                    viewModel.AddRecentWorkspace(wsfilepath);
                    
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }

        }
        #region Menu

        /// <summary>
        /// An empty path makes RequestOpenWorkspace ask for the workspace with a file dialog.
        /// </summary>
        private void SelWorkspaceBtn_Click(object sender, RoutedEventArgs e)
        {
            RequestOpenWorkspace("");
        }

        /// <summary>
        /// Opens the file of the double-clicked reference line, places the caret at the start of
        /// that line, and scrolls the caret into view.
        /// </summary>
        private void referenceList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var selectedLine = this.referenceList.SelectedItem as DataFlexSourceLine;
            if (selectedLine == null)
            {
                return;
            }

            ShowFile(selectedLine.FilePath, false);
            TextEditor ted = currentEditor();
            if (ted != null)
            {
                ted.ScrollToLine((int)selectedLine.sourceLineNumber);
                ted.Select(ted.Document.GetLineByNumber((int)selectedLine.sourceLineNumber).Offset, 0);
                ted.TextArea.Caret.BringCaretToView();
            }
        }

        /// <summary>
        /// lineNum indexes the parser's combined Lines list. The file and the line within it are
        /// then read from that entry.
        /// </summary>
        private void errorList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var selectedError = this.errorList.SelectedItem as DataFlexErrorOrWarning;
            if(selectedError == null)
            {
                return;
            }

            // Find the entry in the list
            DataFlexSourceLine dfsl = thisWindow.viewModel.dfp.Lines[(int)selectedError.lineNum];
            if(dfsl == null)
            {
                return;
            }

            ShowFile(dfsl.FilePath, false);
            TextEditor ted = currentEditor();
            if (ted != null)
            {
                ted.ScrollToLine((int)dfsl.sourceLineNumber);
                ted.Select(ted.Document.GetLineByNumber((int)dfsl.sourceLineNumber).Offset, 0);
                ted.TextArea.Caret.BringCaretToView();
            }
        }

        /// <summary>
        /// Shows the selected class in the right-hand panel. A selection that is not a
        /// TreeViewItem, or a node without a code item, is ignored.
        /// </summary>
        private void ClassTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeViewItem tvitem = e.NewValue as TreeViewItem;
            if(tvitem == null)
            {
                return;
            }

            DataFlexCodeItem dfci = tvitem.Tag as DataFlexCodeItem;
            if(dfci != null)
            {
                ShowDataForItem(dfci);
            }
        }

        /// <summary>
        /// Closes every tab, asking about each one that has unsaved changes. If no tab is left, an
        /// empty untitled tab is opened, so the tab control always keeps at least one tab. The
        /// folding manager is removed first because it is attached to an editor whose tab may be
        /// closed.
        /// </summary>
        private void MenuItem_CloseAll_Click(object sender, RoutedEventArgs e)
        {
            if (viewModel.DataFlexFolding)
            {
                UninstallFoldingManager();
            }

            TabControl tc = EditorTabs;

            int startcount = tc.Items.Count;
            int keptcount = 0;

            // Runs once per tab that was open at the start. Tabs the user chooses to keep stay in
            // front, so keptcount is both the number of kept tabs and the index of the next
            // candidate. For example, with three tabs where the second is kept: the first pass
            // removes index 0, the second keeps the new index 0 and moves to 1, and the third
            // removes index 1, leaving one tab.
            for (int i = 0; i < startcount; i++)
            {
                // Selecting the candidate puts its content on screen while the question about it
                // is open.
                tc.SelectedIndex = keptcount;

                bool removetab = true;
                if ((tc.SelectedItem as EditorTabItem).IsDirty)
                {
                    if (MessageBox.Show("Are you sure you want to close this file?", "File has been changed", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                    {
                        removetab = false;
                    }
                }

                if(removetab)
                {
                    viewModel.Tabs.Remove(tc.Items[keptcount] as EditorTabItem);
                }
                else
                {
                    keptcount++;
                }
            }

            if(viewModel.Tabs.Count == 0)
            {
                ShowFile("", true);
            }
        }

        /// <summary>
        /// Opens the web control generator, which hands its model to OnGenerateControl.
        /// </summary>
        private void MI_CreateWebAppControl(object sender, RoutedEventArgs e)
        {

            CodeGenScreens.CodeGen_zalvabexWebControl.GenerateControl(OnGenerateControl);
        }

        #region Code Generator callbacks

        /// <summary>
        /// Renders a web control's files from Handlebars templates in the resources. When a
        /// workspace is open, each file is written and then opened in a tab. The package and the
        /// sample web object go into the first AppSrcPath, the JavaScript and CSS files into
        /// jsSubFolder under AppHtmlPath, and the sample page into AppHtmlPath itself. Declining an
        /// overwrite returns from the whole method, so files later in the order are not generated.
        /// A failed directory creation or write is only reported, and the remaining steps go on,
        /// including opening the path in a tab.
        /// </summary>
        private void OnGenerateControl(CodeGen_Model model)
        {
            CodeGenerationModels.CodeGen_zalvabexWebControl_Model data_model = model as CodeGenerationModels.CodeGen_zalvabexWebControl_Model;
            if(data_model != null)
            {
                // These stay empty when no workspace is open. Every write below is guarded by
                // workspaceOpen, so in that case the templates are rendered but nothing is written
                // or opened.
                string wspath = "";
                string wshtmlpath = "";

                string jsFolder = "";
                bool workspaceOpen = false;

                // The null-conditional comparison treats a missing workspace the same as a closed
                // one.
                if(viewModel.dfws?.Opened == true)
                {
                    // Workspace Open
                    workspaceOpen = true;
                    wspath = viewModel.dfws.FullyQualifiedWsPath(viewModel.dfws.FirstAppSrcPath);
                    wshtmlpath = viewModel.dfws.FullyQualifiedWsPath(viewModel.dfws.AppHtmlPath);
                    // jsFolder is AppHtmlPath resolved to a full path, with the model's
                    // jsSubFolder appended.
                    jsFolder = System.IO.Path.Combine(wshtmlpath, data_model.jsSubFolder);
                }
                
                // Create Package File
                string templatedPkg = Properties.Resources.webclassPkgTemplate;
                var renderPkg = HandlebarsDotNet.Handlebars.Compile(templatedPkg);
                string pkgFileContent = renderPkg(data_model);

                if(workspaceOpen)
                {
                    // Create Package File
                    try
                    {
                        System.IO.Directory.CreateDirectory(wspath);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }

                    // File names come from the trimmed DFClassName, so a class name entered as
                    // cMyControl with a trailing space gives cMyControl.pkg.
                    string filepath = System.IO.Path.Combine(wspath, data_model.DFClassName.Trim() + ".pkg");
                    if(System.IO.File.Exists(filepath))
                    {                        
                        var dlgres = System.Windows.Forms.MessageBox.Show(string.Format("{0} already exists. Are you sure you want to overwrite this file?", data_model.DFClassName.Trim() + ".pkg"), "Warning", System.Windows.Forms.MessageBoxButtons.YesNo);
                        if(dlgres != System.Windows.Forms.DialogResult.Yes)
                        {
                            return;
                        }
                    }

                    try
                    {
                        System.IO.File.WriteAllText(filepath, pkgFileContent);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }

                    ShowFile(filepath, false);
                }
                    
                // Create WO File
                if(data_model.CreateSampleView)
                {
                    // The sample view is written next to the package, named from the same trimmed
                    // DFClassName with the .wo extension.
                    string templatedWo = Properties.Resources.weblasswoTemplate;
                    var renderWo = HandlebarsDotNet.Handlebars.Compile(templatedWo);
                    string woFileContent = renderWo(data_model);

                    if(workspaceOpen)
                    {
                        // Create Web Object File
                        try
                        {
                            System.IO.Directory.CreateDirectory(wspath);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }

                        string filepath = System.IO.Path.Combine(wspath, data_model.DFClassName.Trim() + ".wo");
                        if (System.IO.File.Exists(filepath))
                        {
                            var dlgres = System.Windows.Forms.MessageBox.Show(string.Format("{0} already exists. Are you sure you want to overwrite this file?", data_model.DFClassName.Trim() + ".wo"), "Warning", System.Windows.Forms.MessageBoxButtons.YesNo);
                            if (dlgres != System.Windows.Forms.DialogResult.Yes)
                            {
                                return;
                            }
                        }

                        try
                        {
                            System.IO.File.WriteAllText(filepath, woFileContent);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }

                        ShowFile(filepath, false);
                    }
                }

                // Create Class.js File
                string templatedClassJs = Properties.Resources.webclassszdfjsTemplate;
                // The class JavaScript file is generated whether or not any option is set, named
                // from DFJSClassName, and placed in jsFolder.
                var renderDfJs = HandlebarsDotNet.Handlebars.Compile(templatedClassJs);
                string szdfjsFileContent = renderDfJs(data_model);

                if(workspaceOpen)
                {
            
                    // Create Class JS File
                    try
                    {
                        System.IO.Directory.CreateDirectory(jsFolder);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }

                    // For example, a DFJSClassName of WebMyControl gives WebMyControl.js in
                    // jsFolder. The optional CSS file below, WebMyControl.css, goes beside it.
                    string fileName = data_model.DFJSClassName.Trim() + ".js";
                    string filepath = System.IO.Path.Combine(jsFolder, fileName);

                    if (System.IO.File.Exists(filepath))
                    {
                        var dlgres = System.Windows.Forms.MessageBox.Show(string.Format("{0} already exists. Are you sure you want to overwrite this file?", data_model.DFJSClassName.Trim() + ".js"), "Warning", System.Windows.Forms.MessageBoxButtons.YesNo);
                        if (dlgres != System.Windows.Forms.DialogResult.Yes)
                        {
                            return;
                        }
                    }

                    try
                    {
                        System.IO.File.WriteAllText(filepath, szdfjsFileContent);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }

                    ShowFile(filepath, false);
                }


                // Create DF.css file
                if (data_model.CreateDFCSSFile)
                {

                    // This CSS file is written only when CreateDFCSSFile is set, and it is named
                    // from DFJSClassName with .css.
                    string templatedCss = Properties.Resources.webclasscssTemplate;
                    var renderDfCss = HandlebarsDotNet.Handlebars.Compile(templatedCss);
                    string dfcssFileContent = renderDfCss(data_model);

                    if(workspaceOpen)
                    {
                        // Create DF css File
                        try
                        {
                            System.IO.Directory.CreateDirectory(jsFolder);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }

                        string fileName = data_model.DFJSClassName.Trim() + ".css";
                        string filepath = System.IO.Path.Combine(jsFolder, fileName);

                        if (System.IO.File.Exists(filepath))
                        {
                            var dlgres = System.Windows.Forms.MessageBox.Show(string.Format("{0} already exists. Are you sure you want to overwrite this file?", fileName), "Warning", System.Windows.Forms.MessageBoxButtons.YesNo);
                            if (dlgres != System.Windows.Forms.DialogResult.Yes)
                            {
                                return;
                            }
                        }

                        try
                        {
                            System.IO.File.WriteAllText(filepath, dfcssFileContent);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }

                        ShowFile(filepath, false);
                    }
                }

                // Create JS File
                if(data_model.CreateJSFile)
                {
                    // The plain JavaScript file, its CSS file and the sample page all sit under
                    // CreateJSFile, so with that flag off, CreateCSSFile and CreateSampleHtmlPage
                    // have no effect. These three files are named from JSClassName rather than
                    // DFJSClassName.
                    string templatedJS = Properties.Resources.webclassszjsTemplate;
                    var renderJs = HandlebarsDotNet.Handlebars.Compile(templatedJS);
                    string jsFileContent = renderJs(data_model);

                    if(workspaceOpen)
                    {
                        // Create JS File
                        try
                        {
                            System.IO.Directory.CreateDirectory(jsFolder);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }

                        string fileName = data_model.JSClassName.Trim() + ".js";
                        string filepath = System.IO.Path.Combine(jsFolder, fileName);

                        if (System.IO.File.Exists(filepath))
                        {
                            var dlgres = System.Windows.Forms.MessageBox.Show(string.Format("{0} already exists. Are you sure you want to overwrite this file?", fileName), "Warning", System.Windows.Forms.MessageBoxButtons.YesNo);
                            if (dlgres != System.Windows.Forms.DialogResult.Yes)
                            {
                                return;
                            }
                        }

                        try
                        {
                            System.IO.File.WriteAllText(filepath, jsFileContent);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }

                        ShowFile(filepath, false);
                    }

                    // Create JS css File
                    if(data_model.CreateCSSFile)
                    {
                        string templatedCSS = Properties.Resources.webclasscssTemplate;
                        var renderCss = HandlebarsDotNet.Handlebars.Compile(templatedCSS);
                        string cssFileContent = renderCss(data_model);

                        if (workspaceOpen)
                        {  
                            // Create JS css File
                            try
                            {
                                System.IO.Directory.CreateDirectory(jsFolder);
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(ex.Message);
                            }

                            string fileName = data_model.JSClassName.Trim() + ".css";
                            string filepath = System.IO.Path.Combine(jsFolder, fileName);

                            if (System.IO.File.Exists(filepath))
                            {
                                var dlgres = System.Windows.Forms.MessageBox.Show(string.Format("{0} already exists. Are you sure you want to overwrite this file?", fileName), "Warning", System.Windows.Forms.MessageBoxButtons.YesNo);
                                if (dlgres != System.Windows.Forms.DialogResult.Yes)
                                {
                                    return;
                                }
                            }

                            try
                            {
                                System.IO.File.WriteAllText(filepath, cssFileContent);
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(ex.Message);
                            }

                            ShowFile(filepath, false);
                        }
                    }


                    // Create Sample Html Page
                    if(data_model.CreateSampleHtmlPage)
                    {
                        string templatedSampleHtml = Properties.Resources.webclasstesthtmlTemplate;

                        var renderSampleHtml = HandlebarsDotNet.Handlebars.Compile(templatedSampleHtml);
                        string sampleHtmlFileContent = renderSampleHtml(data_model);

                        if(workspaceOpen)
                        {
                            // Create Sample HTML File
                            try
                            {
                                System.IO.Directory.CreateDirectory(wshtmlpath);
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(ex.Message);
                            }

                            // For example, a JSClassName of myControl gives test_myControl.html in
                            // AppHtmlPath.
                            string fileName = "test_" + data_model.JSClassName.Trim() + ".html";
                            string filepath = System.IO.Path.Combine(wshtmlpath, fileName);

                            if (System.IO.File.Exists(filepath))
                            {
                                var dlgres = System.Windows.Forms.MessageBox.Show(string.Format("{0} already exists. Are you sure you want to overwrite this file?", fileName), "Warning", System.Windows.Forms.MessageBoxButtons.YesNo);
                                if (dlgres != System.Windows.Forms.DialogResult.Yes)
                                {
                                    return;
                                }
                            }

                            try
                            {
                                System.IO.File.WriteAllText(filepath, sampleHtmlFileContent);
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(ex.Message);
                            }

                            ShowFile(filepath, false);
                        }
                    }
                }
            }
            return;
        }

        #endregion

        /// <summary>
        /// Closes the selected tab, asking first when it has unsaved changes. The folding manager
        /// is removed before the question is asked, so it stays removed even if the user keeps the
        /// tab. When the last tab closes, an empty untitled tab replaces it.
        /// </summary>
        private void MI_CloseFile_Click(object sender, RoutedEventArgs e)
        {
            if (viewModel.DataFlexFolding)
            {
                UninstallFoldingManager();
            }

            TabControl tc = EditorTabs;
            EditorTabItem tab = tc.SelectedItem as EditorTabItem;

            if (tab == null)
            {
                return;
            }

            if (tab.IsDirty)
            {
                if (MessageBox.Show("Are you sure you want to close this file?", "File has been changed", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                {
                    return;
                }
            }

            viewModel.Tabs.Remove(tab);

            if (viewModel.Tabs.Count == 0)
            {
                ShowFile("", true);
            }
        }

        private void MI_LocateInCodeExplorer_Click(object sender, RoutedEventArgs e)
        {
            TextEditor ted = currentEditor();

            if(thisWindow.viewModel.dfp == null)
            {
                return;
            }

            EditorTabItem tab = EditorTabs.SelectedItem as EditorTabItem;

            if (tab == null)
            {
                return;
            }

            string LoadedFilePath = tab.FilePath;
            // Caret.Line is 1-based, the same numbering the editor uses for sourceLineNumber.
            int linenum = ted.TextArea.Caret.Line;

            DataFlexSourceLine curline = thisWindow.viewModel.dfp.Lines.Where(dfpl => dfpl.FilePath == LoadedFilePath && dfpl.sourceLineNumber == linenum).FirstOrDefault();

            if(curline != null)
            {
                // Find last item with lower lin number
                var items = thisWindow.viewModel.dfp.GetAllCodeItems(DataFlexCodeItemType.Any).Where(dfpc => dfpc.sourceFilePath == LoadedFilePath && dfpc.sourceLineNumber <= linenum).OrderByDescending(dfpc => dfpc.sourceLineNumber).Take(1);

                // Take(1) never returns null, so the Count check is what handles a file with no
                // item at or above the caret line.
                if(items != null)
                {
                    if(items.Count() > 0)
                    {
                        // Find this item in the treeview
                        var treeItem = FindCodeItemInTree(CodeExplorerTree.Items, items.First());
                        if(treeItem != null)
                        {
                            treeItem.BringIntoView();
                            treeItem.IsSelected = true;
                        }
                    }
                }

                
            }
        }

        /// <summary>
        /// These edit commands act on the selected tab's editor, and each one does nothing when
        /// there is no editor.
        /// </summary>
        private void MenuItem_Undo_Click(object sender, RoutedEventArgs e)
        {
            TextEditor te = currentEditor();
            if(te == null)
            {
                return;
            }
            te.Undo();
        }

        private void MenuItem_Redo_Click(object sender, RoutedEventArgs e)
        {
            TextEditor te = currentEditor();
            if (te == null)
            {
                return;
            }
            te.Redo(); 
        }

        private void MI_Cut_Click(object sender, RoutedEventArgs e)
        {
            TextEditor te = currentEditor();
            if (te == null)
            {
                return;
            }
            te.Cut();
        }
        private void MI_About_Click(object sender, RoutedEventArgs e)
        {
            AboutBox ab = new AboutBox();
            ab.ShowDialog();
        }

        private void MI_Delete_Click(object sender, RoutedEventArgs e)
        {
            TextEditor te = currentEditor();
            if (te == null)
            {
                return;
            }
            te.Delete();
        }

        private void MI_Copy_Click(object sender, RoutedEventArgs e)
        {
            TextEditor te = currentEditor();
            if (te == null)
            {
                return;
            }
            te.Copy();
        }

        private void MI_Paste_Click(object sender, RoutedEventArgs e)
        {
            TextEditor te = currentEditor();
            if (te == null)
            {
                return;
            }
            te.Paste();
        }

        /// <summary>
        /// Takes the word around the caret, as bounded by textValueUnderCursor, and has the parser
        /// look for a file by that name in its paths. The file opens only when the search returns a
        /// non-empty path, and the command needs a parse because the search is done by the parser.
        /// </summary>
        private void MI_OpenFileUnderCursor_Click(object sender, RoutedEventArgs e)
        {
            if(thisWindow.viewModel.dfp == null)
            {
                return;
            }
            string curValue = textValueUnderCursor();
            if(string.IsNullOrEmpty(curValue))
            {
                return;
            }

            string fndFileName = thisWindow.viewModel.dfp.FindFIleNameInPaths(curValue);
            if(!string.IsNullOrEmpty(fndFileName))
            {
                ShowFile(fndFileName, false);
            }
        }

        /// <summary>
        /// Starts a reference scan over the current parse. A request made while a scan is running
        /// is ignored without any message, unlike in MI_FindReferences_Click.
        /// </summary>
        private void MI_ScanForReference_Click(object sender, RoutedEventArgs e)
        {
            if(thisWindow.viewModel.dfp == null)
            {
                return;
            }

            if(thisWindow.viewModel.dfp.ProcessingReferences == true)
            {
                return;
            }

            RequestProcessReferences();
        }

        /// <summary>
        /// Only asks the parser to cancel. DoProcessReferences reports the cancellation once
        /// ProcessReferences returns and ReferenceScanCancelled is set.
        /// </summary>
        private void MI_CancelReferenceScan_Click(object sender, RoutedEventArgs e)
        {
            if (thisWindow.viewModel.dfp == null)
            {
                return;
            }

            thisWindow.viewModel.dfp.ReqeustCancelReferenceScan();
            
        }

        /// <summary>
        /// Renders the class template and puts the result into the current editor in place of the
        /// selection. With no selection, SelectionLength is 0, so the text is inserted at
        /// SelectionStart, which is then the caret offset.
        /// </summary>
        private void OnGenerateClass_Insert(CodeGen_Model model)
        {
            CodeGenerationModels.CodeGen_Class_Model data_model = model as CodeGenerationModels.CodeGen_Class_Model;

            if(data_model != null)
            {
                string templatedClassCode = Properties.Resources.NewClassTemplate;
                var renderClass = HandlebarsDotNet.Handlebars.Compile(templatedClassCode);
                string fileContent = renderClass(data_model);


                TextEditor te = currentEditor();

                te.Document.Replace(te.SelectionStart, te.SelectionLength, fileContent);
            }
        }

        private void MI_InsertClass_Click(object sender, RoutedEventArgs e)
        {
            CodeGenScreens.CodeGen_Class.GenerateClass(OnGenerateClass_Insert);
        }

        /// <summary>
        /// Renders the same class template as OnGenerateClass_Insert, but writes it to a package in
        /// the first AppSrcPath named from the trimmed ClassName, asks before overwriting, and
        /// opens the file. With no open workspace the template is rendered and nothing else
        /// happens.
        /// </summary>
        private void OnCreateDataFlexClass(CodeGen_Model model)
        {
            CodeGenerationModels.CodeGen_Class_Model data_model = model as CodeGenerationModels.CodeGen_Class_Model;

            if (data_model != null)
            {
                string wspath = "";
                bool workspaceOpen = false;

                if (viewModel.dfws?.Opened == true)
                {
                    // Workspace Open
                    workspaceOpen = true;
                    wspath = viewModel.dfws.FullyQualifiedWsPath(viewModel.dfws.FirstAppSrcPath);
                }

                string templatedClassCode = Properties.Resources.NewClassTemplate;
                var renderClass = HandlebarsDotNet.Handlebars.Compile(templatedClassCode);
                string fileContent = renderClass(data_model);

                if (workspaceOpen)
                {
                    // Create Package File
                    try
                    {
                        System.IO.Directory.CreateDirectory(wspath);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }

                    string filepath = System.IO.Path.Combine(wspath, data_model.ClassName.Trim() + ".pkg");
                    if (System.IO.File.Exists(filepath))
                    {
                        var dlgres = System.Windows.Forms.MessageBox.Show(string.Format("{0} already exists. Are you sure you want to overwrite this file?", data_model.ClassName.Trim() + ".pkg"), "Warning", System.Windows.Forms.MessageBoxButtons.YesNo);
                        if (dlgres != System.Windows.Forms.DialogResult.Yes)
                        {
                            return;
                        }
                    }

                    try
                    {
                        System.IO.File.WriteAllText(filepath, fileContent);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }

                    ShowFile(filepath, false);
                }
                
                

            }
        }

        private void MI_CreateDataFlexClass(object sender, RoutedEventArgs e)
        {
            CodeGenScreens.CodeGen_Class.GenerateClass(OnCreateDataFlexClass);
        }

        /// <summary>
        /// Shows the references to the selected text or, when nothing is selected, to the word at
        /// the caret. It is refused with a message while a scan is running, and an empty lookup
        /// value does nothing.
        /// </summary>
        private void MI_FindReferences_Click(object sender, RoutedEventArgs e)
        {

            if (thisWindow.viewModel.dfp == null)
            {
                return;
            }

            if (thisWindow.viewModel.dfp.ProcessingReferences == true)
            {
                MessageBox.Show("System Processing References");
                return;
            }

            // Figure out what we are searching
            string selval = textValueUnderCursorOrSelection();
            if(string.IsNullOrEmpty(selval))
            {
                return;
            }


            ShowReferences(selval);
        }


        /// <summary>
        /// Switches the bottom tab control to index 2 so the references are in view. Elsewhere
        /// index 1 is selected for compiling and index 5 for find results.
        /// </summary>
        private void ShowReferences(string refval)
        {
            thisWindow.viewModel.ShowReferences(refval);
            BottomTab.SelectedIndex = 2;
        }

        /// <summary>
        /// Refills both explorers for the newly selected tab's file and removes the folding
        /// manager, which is attached to the previous editor's TextArea. A selection that is not an
        /// EditorTabItem changes nothing.
        /// </summary>
        private void EditorTabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            EditorTabItem item = EditorTabs.SelectedItem as EditorTabItem;
            if (item == null)
            {
                return;
            }
            FillCodeExplorerForFile(item.FilePath);
            FillClassExplorerForFile(item.FilePath);

            if (viewModel.DataFlexFolding)
            {
                UninstallFoldingManager();
            }
        }

        private void MenuItem_Parse_Click(object sender, RoutedEventArgs e)
        {
            RequestParseFile();
        }

        private void MenuItem_Open_Click(object sender, RoutedEventArgs e)
        {
            RequestOpenFile();
        }

        private void MenuItem_New_Click(object sender, RoutedEventArgs e)
        {
            RequestNewFile();
        }

        /// <summary>
        /// Environment.Exit ends the process at once with exit code 0.
        /// </summary>
        private void MenuItem_Exit_Click(object sender, RoutedEventArgs e)
        {
            Environment.Exit(0);
        }

        private void MenuItem_OpenWorkspace_Click(object sender, RoutedEventArgs e)
        {
            RequestOpenWorkspace("");
        }

        /// <summary>
        /// Adds folding to the editor area
        /// </summary>
        /// <param name="tedit"></param>
        public void InstallDataFlexFoldingManager(TextEditor tedit)
        {
            // The document will be null before loaded
            if (tedit.Document == null)
            {
                return;
            }

            // Install attaches the manager to this editor's TextArea. The foldings are computed
            // once here from the document's current text, and UpdateFoldings is not called again
            // until the manager is installed anew.
            this.foldingManager = FoldingManager.Install(tedit.TextArea);
            DataFlexFoldingStrategy foldingStrategy = new DataFlexFoldingStrategy();
            foldingStrategy.UpdateFoldings(this.foldingManager, tedit.Document);
        }

        /// <summary>
        /// Installs the folder manager in the currently selected tab
        /// </summary>
        public void InstallDataFlexFoldingManagerInCurrentEditor()
        {
            TextEditor tedit = currentEditor();
            if (tedit != null)
            {
                InstallDataFlexFoldingManager(tedit);
            }

        }
        /// <summary>
        /// Clears the DataFlex Folder manager
        /// </summary>
        public void UninstallFoldingManager()
        {
            // Clear removes the folding sections and Uninstall detaches the manager from its
            // TextArea. Setting the field to null lets the next install start fresh and makes a
            // second call do nothing.
            if (this.foldingManager != null)
            {
                this.foldingManager.Clear();
                FoldingManager.Uninstall(this.foldingManager);
                this.foldingManager = null;
            }
        }

        /// <summary>
        /// Sets up each editor as it loads: the system default encoding, the AvalonEdit search
        /// panel, and a new options object. The new options replace the old ones entirely, turning
        /// on tab-to-space conversion with an indent of 4 and current-line highlighting. Folding is
        /// installed only when the DataFlex folding option is on.
        /// </summary>
        private void textEditor_Loaded(object sender, RoutedEventArgs e)
        {
            var tedit = sender as TextEditor;
            tedit.Encoding = Encoding.Default;

            SearchPanel.Install(tedit);

            tedit.Options = new TextEditorOptions() { ConvertTabsToSpaces = true, HighlightCurrentLine = true, IndentationSize = 4 };


            if (viewModel.DataFlexFolding)
            {
                InstallDataFlexFoldingManager(tedit);
            }
        }

        private void MenuItem_Close_Click(object sender, RoutedEventArgs e)
        {
            MI_CloseFile_Click(sender, e);
        }

        /// <summary>
        /// Saves the selected tab using its TextEncoding, which is copied to the editor first
        /// because TextEditor.Save writes with the editor's Encoding. An untitled tab goes through
        /// a save dialog, and cancelling that dialog leaves the tab dirty and untitled.
        /// </summary>
        private void MenuItem_Save_Click(object sender, RoutedEventArgs e)
        {
            var tab = currentEditorTab();
            var ted = currentEditor();

            if (tab == null)
            {
                return;
            }

            ted.Encoding = tab.TextEncoding;

            // Test for Save-As
            if (string.IsNullOrEmpty(tab.FilePath))
            {
                System.Windows.Forms.SaveFileDialog svFileDialog = new System.Windows.Forms.SaveFileDialog();
                svFileDialog.Filter = "Text files (*.src)|*.src|DataFlex Package (*.pkg)|*.pkg|All files (*.*)|*.*";
                if (svFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    tab.FilePath = svFileDialog.FileName;
                    ted.Save(tab.FilePath);
                    tab.IsDirty = false;
                }
            }
            else
            {
                ted.Save(tab.FilePath);
                tab.IsDirty = false;
            }
        }

        /// <summary>
        /// Always asks for a path, starting from the tab's current one. It then saves there, makes
        /// that the tab's path, and marks the tab clean.
        /// </summary>
        private void MenuItem_SaveAs_Click(object sender, RoutedEventArgs e)
        {
            TextEditor ted = currentEditor();

            EditorTabItem tab = EditorTabs.SelectedItem as EditorTabItem;

            if (tab == null)
            {
                return;
            }

            var dlg = new System.Windows.Forms.SaveFileDialog();
            if (!string.IsNullOrEmpty(tab.FilePath))
            {
                dlg.FileName = tab.FilePath;
            }

            dlg.Filter = "Text files (*.src)|*.src|DataFlex Package (*.pkg)|*.pkg|All files (*.*)|*.*";
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Set Filename on Tab

                tab.FilePath = dlg.FileName;
                ted.Save(tab.FilePath);
                tab.IsDirty = false;
            }
        }

        /// <summary>
        /// With Ctrl held, the wheel changes the editor's font size instead of scrolling. Delta is
        /// divided by 120 in integer math and subtracted from the size. One notch up (Delta 120)
        /// shrinks 12 to 11, and one notch down (Delta -120) grows it to 13. Shrinking happens only
        /// above 6 and growing only below 24, both checked before the change. A partial notch such
        /// as Delta 60 gives 0 and changes nothing.
        /// </summary>
        private void textEditor_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The modifier state comes from Windows Forms Control.ModifierKeys, which reads the
            // keyboard at the moment the event is handled.
            if(System.Windows.Forms.Control.ModifierKeys.HasFlag(System.Windows.Forms.Keys.Control))
            {
                var te = currentEditor() as Control;
                double fontsz = te.FontSize;

                if(e.Delta > 6)
                {
                    if(fontsz > 6)
                    {
                        fontsz -= e.Delta/120;
                    }
                }
                else
                {
                    if(fontsz < 24)
                    {
                        fontsz -= e.Delta/120;
                    }
                }
                te.FontSize = fontsz;

                e.Handled = true;
            }
        }

        /// <summary>
        /// Compiles the project selected in the workspace's project list. Nothing happens when no
        /// project is selected.
        /// </summary>
        private void MI_CompileProjectFromListClick(object sender, RoutedEventArgs e)
        {
            if(!viewModel.CanCompile)
            {
                MessageBox.Show(viewModel.LastErrorMessage);
                return;
            }

            WorkspaceProject selectedprojectitem = projectsList.SelectedValue as WorkspaceProject;

            if(selectedprojectitem != null)
            {
                CompileProject(selectedprojectitem);
            }
        }
        /// <summary>
        /// Checks that compiling is allowed and that the workspace's DataFlex version is installed.
        /// If a project is already compiling, the call becomes a cancel request instead. Any answer
        /// other than No stops the compiler, and no new compile starts either way. Otherwise the
        /// compile is marked as a single one, so that Cl_OnEndCompile calls FinishCompile, and it
        /// is started.
        /// </summary>
        private void CompileProject(WorkspaceProject projectitem)
        {
            if (!viewModel.CanCompile)
            {
                MessageBox.Show(viewModel.LastErrorMessage);
                return;
            }

            DataFlexSystemInfo sysInfo = viewModel.dfws.GetDFSystemInfo();
            if (sysInfo == null)
            {
                MessageBox.Show("DataFlex not installed");
                return;
            }

            if (!sysInfo.Installed)
            {
                MessageBox.Show("DataFlex not installed");
                return;
            }


            if (viewModel.prjInCompile != null)
            {
                if (MessageBox.Show("Are you sure you want to cancel the compiler?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) != MessageBoxResult.No)
                {
                    cl.StopCompile();
                }
                return;
            }


            if (projectitem != null)
            {
                viewModel.batchCompile = false;
                startCompile(projectitem);
            }
        }

        /// <summary>
        /// Builds three paths: the compiler as bin\dfc.exe under the installed DataFlex root, the
        /// output as the project's name with .exe in ProgramPath, and the source as the project
        /// file in the first AppSrcPath. For example, a project file Order.src gives Order.exe. A
        /// missing compiler is reported, but a missing source file ends the call without a message.
        /// </summary>
        private void startCompile(WorkspaceProject projectitem)
        {
            if(!viewModel.CanCompile)
            {
                MessageBox.Show(viewModel.LastErrorMessage);
                return;
            }

            viewModel.compileStartDt = DateTime.Now;

            String dfcDir = viewModel.dfws.GetDFSystemInfo().VDFRootDir;
            string compilerPath = System.IO.Path.Combine(dfcDir, @"bin");
            compilerPath = System.IO.Path.Combine(compilerPath, @"dfc.exe");

            if (!System.IO.File.Exists(compilerPath))
            {
                MessageBox.Show("Unable to find Compiler");
                return;
            }


            string exepath = System.IO.Path.Combine(viewModel.dfws.FullyQualifiedWsPath(viewModel.dfws.ProgramPath), System.IO.Path.GetFileNameWithoutExtension(projectitem.projectFile) + ".exe");
            string srcpath = System.IO.Path.Combine(viewModel.dfws.FullyQualifiedWsPath(viewModel.dfws.FirstAppSrcPath), projectitem.projectFile);
            if (System.IO.File.Exists(srcpath))
            {
                try
                {
                    BottomTab.SelectedIndex = 1;

                    // Dispatcher.Invoke called from the UI thread runs the action at once, so the
                    // project is scrolled to and selected before the compile begins.
                    this.Dispatcher.Invoke(() => {
                        this.projectsList.ScrollIntoView(projectitem);
                        this.projectsList.SelectedItem = projectitem;
                    });

                    cl.Compiler = compilerPath;
                    cl.MakePath = viewModel.dfws.CompilerMakePath;
                    // prjInCompile is set before Compile is called, so CompileProject treats any
                    // further request as a cancel. An exception from Compile clears it again so a
                    // later compile can start.
                    viewModel.prjInCompile = projectitem;
                    cl.Compile(srcpath, exepath, true);                    
                }
                catch (Exception ex)
                {
                    viewModel.prjInCompile = null;
                    AddOutputText(ex.Message);
                }
            }
        }

        /// <summary>
        /// During a batch compile FinishCompile is not called here, so prjInCompile stays set after
        /// each project.
        /// </summary>
        private void Cl_OnEndCompile(bool compileSuccessful)
        {
            if (!viewModel.batchCompile)
            {
                FinishCompile();
            }
        }

        /// <summary>
        /// Every kind of compiler output is appended to the output pane as it arrives.
        /// </summary>
        private void Cl_OnCompileMessage(string text)
        {
            AddOutputText(text);
        }

        private void Cl_OnCriticalError(string text)
        {
            AddOutputText(text);
        }

        private void Cl_OnCompileWarning(string text)
        {
            AddOutputText(text);
        }

        private void Cl_OnCompileError(string text)
        {
            AddOutputText(text);
        }

        private void Cl_OnBeginCompile()
        {
        }
        /// <summary>
        /// Records the end time and clears the compile state, so CompileProject starts the next
        /// compile instead of offering to cancel one.
        /// </summary>
        private void FinishCompile()
        {
            viewModel.compileEndDt = DateTime.Now;
            viewModel.prjInCompile = null;
            viewModel.batchCompile = false;

            this.Dispatcher.Invoke(() => {
            });

        }

        /// <summary>
        /// Opens the selected project's source file from the first AppSrcPath. A project whose file
        /// is missing is ignored.
        /// </summary>
        private void MI_OpenProjectFromListClick(object sender, RoutedEventArgs e)
        {
            WorkspaceProject selectedprojectitem = projectsList.SelectedValue as WorkspaceProject;

            if(selectedprojectitem!=null)
            {
                string filepath = System.IO.Path.Combine(viewModel.dfws.FullyQualifiedWsPath(viewModel.dfws.FirstAppSrcPath), selectedprojectitem.projectFile);

                if(System.IO.File.Exists(filepath))
                {
                    ShowFile(filepath, false);
                }
            }
        }

        /// <summary>
        /// Uses the clicked menu item's Header text as the name of the selected tab's highlighting
        /// definition. Only the names listed are accepted: any other header, or one that is not a
        /// string, changes nothing.
        /// </summary>
        private void MI_ChangeSyntaxHighlight(object sender, RoutedEventArgs e)
        {
            EditorTabItem tab = EditorTabs.SelectedItem as EditorTabItem;
            if (tab == null)
            {
                return;
            }

            MenuItem mi = (MenuItem)sender;
            if (mi.Header != null)
            {
                switch (mi.Header as string)
                {
                    case "XML":
                        tab.HighlightDef = HighlightingManager.Instance.GetDefinition(mi.Header.ToString());
                        break;
                    case "DataFlex":
                        tab.HighlightDef = HighlightingManager.Instance.GetDefinition(mi.Header.ToString());
                        break;
                    case "PowerShell":
                        tab.HighlightDef = HighlightingManager.Instance.GetDefinition(mi.Header.ToString());
                        break;
                    case "HTML":
                        tab.HighlightDef = HighlightingManager.Instance.GetDefinition(mi.Header.ToString());
                        break;
                    case "PHP":
                        tab.HighlightDef = HighlightingManager.Instance.GetDefinition(mi.Header.ToString());
                        break;
                    case "JavaScript":
                        tab.HighlightDef = HighlightingManager.Instance.GetDefinition(mi.Header.ToString());
                        break;
                    case "CSS":
                        tab.HighlightDef = HighlightingManager.Instance.GetDefinition(mi.Header.ToString());
                        break;
                    case "C#":
                        tab.HighlightDef = HighlightingManager.Instance.GetDefinition(mi.Header.ToString());
                        break;
                    case "Java":
                        tab.HighlightDef = HighlightingManager.Instance.GetDefinition(mi.Header.ToString());
                        break;
                    case "C++":
                        tab.HighlightDef = HighlightingManager.Instance.GetDefinition(mi.Header.ToString());
                        break;
                    default:
                        break;
                }
            }
        }


        #endregion

        /// <summary>
        /// Replaces the tree item's own scroll request with one for a rectangle stretched 1000
        /// units to its left. The outer call marks the event handled, sets the flag and calls
        /// BringIntoView again. The request raised by that nested call returns early without being
        /// handled, so it is processed normally, and the flag is then cleared.
        /// </summary>
        private void CodeExplorerTree_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            if (mSuppressRequestBringIntoView)
                return;

            e.Handled = true;
            mSuppressRequestBringIntoView = true;

            TreeViewItem tvItem = sender as TreeViewItem;
            if (tvItem != null)
            {
                // Get the TreeViewItem's bounds... but limit its width to the 
                // width of its ancestor TreeView so it doesn't generate a 
                // horizontal scrollbar due to any redundant line indentation.
                System.Windows.Rect tvItemRect =
                    new System.Windows.Rect(-1000, 0, tvItem.ActualWidth+1000, tvItem.ActualHeight);
                tvItem.BringIntoView(tvItemRect);
            }

            mSuppressRequestBringIntoView = false;

        }

        /// <summary>
        /// Shows the selected node's code item in the right-hand panel and scrolls the node into
        /// view. Marking the event handled stops it from going any further up the element tree.
        /// </summary>
        private void CodeExplorerTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeViewItem tvitem = e.NewValue as TreeViewItem;
            if (tvitem == null)
            {
                return;
            }

            DataFlexCodeItem dfci = tvitem.Tag as DataFlexCodeItem;
            if (dfci != null)
            {
                ShowDataForItem(dfci);
            }

            tvitem.BringIntoView();
            e.Handled = true;
        }

        /// <summary>
        /// Shows file details for the current editor and tab, and needs a selected tab.
        /// </summary>
        private void MI_FileInfo_Click(object sender, RoutedEventArgs e)
        {
            TextEditor ted = currentEditor();

            EditorTabItem tab = EditorTabs.SelectedItem as EditorTabItem;

            if (tab == null)
            {
                return;
            }

            FileInfo.ShowFileInfo(ted, tab);
        }

        private void MenuItem_Options_Click(object sender, RoutedEventArgs e)
        {
            Options.ShowOptions();
        }

        /// <summary>
        /// The Any item type is excluded, so nothing is listed for it. The rest are listed sorted
        /// by Title.
        /// </summary>
        public void RequestFind(FindViewModel vm)
        {
            if(vm.SelectedCodeItemType.CodeItemType == DataFlexCodeItemType.Any)
            {
                return;
            }

            var items = this.viewModel.dfp.GetAllCodeItems(vm.SelectedCodeItemType.CodeItemType);

            ObservableCollection<FindResult> findresults = new ObservableCollection<FindResult>();

            // The items are sorted by Title before filtering, so the results come out in Title
            // order.
            foreach(DataFlexCodeItem item in items.OrderBy(e => e.Title))
            {
                string itemTitle = item.Title;
                if (vm.SearchFullLine)
                {
                    // With SearchFullLine, the whole source line of the item is matched, found
                    // through LineNumber in the combined Lines list. The result still shows the
                    // item's Title.
                    itemTitle = item.dfParser.Lines[(int)item.LineNumber].content;
                }

                // The three branches here exclude each other: a regular expression, a plain
                // substring, or no find text at all, which lists every item.
                if (vm.UseRegExp && !string.IsNullOrEmpty(vm.FindText))
                {
                    // Add or Filter By RegEx
                    RegexOptions regopts = RegexOptions.None;
                    if (!vm.MatchCase)
                    {
                        regopts = RegexOptions.IgnoreCase;
                    }

                    bool regexMatched = false;
                    try
                    {
                        // An invalid pattern throws ArgumentException, which counts as no match. A
                        // half-typed pattern therefore gives no results instead of an error.
                        regexMatched = System.Text.RegularExpressions.Regex.Match(itemTitle, vm.FindText, regopts).Success;
                    }
                    catch (ArgumentException)
                    {
                        regexMatched = false;
                    }

                    if (regexMatched)
                    {
                        findresults.Add(new FindResult
                        {
                            Title = item.Title,
                            CodeItemType = item.ItemType,
                            CodeItem = item
                        });
                    }
                }

                if(!vm.UseRegExp && !string.IsNullOrEmpty(vm.FindText))
                {
                    // Contains
                    bool isMatch = false;

                    if(!vm.MatchCase)
                    {
                        // Without MatchCase both sides are upper-cased, so find text order matches
                        // a title such as cOrderView.
                        isMatch = itemTitle.ToUpper().Contains(vm.FindText.ToUpper());
                    }
                    else
                    {
                        isMatch = itemTitle.Contains(vm.FindText);
                    }

                    if(isMatch)
                    {
                        findresults.Add(new FindResult
                        {
                            Title = item.Title,
                            CodeItemType = item.ItemType,
                            CodeItem = item
                        });
                    }
                }


                if (string.IsNullOrEmpty(vm.FindText))
                {
                    // add all
                    findresults.Add(new FindResult()
                    {
                        Title = item.Title,
                        CodeItemType = item.ItemType,
                        CodeItem = item
                    });
                }
            }

            findresultList.ItemsSource = findresults;
            // Switches the bottom tab control to index 5 so the results are in view.
            BottomTab.SelectedIndex = 5;
        }

        /// <summary>
        /// Goes to the found item's line. LineNumber indexes the parser's combined Lines list, and
        /// that entry gives the file and the line within it.
        /// </summary>
        public void findresultList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var selectedResult = this.findresultList.SelectedItem as FindResult;
            if (selectedResult == null)
            {
                return;
            }

            // Find the entry in the list
            DataFlexSourceLine dfsl = thisWindow.viewModel.dfp.Lines[(int)selectedResult.CodeItem.LineNumber];
            if (dfsl == null)
            {
                return;
            }

            ShowFile(dfsl.FilePath, false);
            TextEditor ted = currentEditor();
            if (ted != null)
            {
                ted.ScrollToLine((int)dfsl.sourceLineNumber);
                ted.Select(ted.Document.GetLineByNumber((int)dfsl.sourceLineNumber).Offset, 0);
                ted.TextArea.Caret.BringCaretToView();
            }
        }

        private void MI_Find_Click(object sender, RoutedEventArgs e)
        {
            FindOptions.ShowFindOptions();
        }

        /// <summary>
        /// Expands a DataFlex snippet when Tab is pressed right after one of the keywords For,
        /// Class, Object, Property, Procedure or Function, matched without regard to case. The
        /// keyword stays in the text and the snippet is inserted after it, which is why each
        /// snippet starts with a space. Marking the event handled keeps the Tab itself from being
        /// inserted. This works only with snippets turned on and a tab whose highlighting is
        /// DataFlex.
        /// </summary>
        private void textEditor_KeyDown(object sender, KeyEventArgs e)
        {
            // test for code snippets
            if(!viewModel.DataFlexSnippets)
            {
                return;
            }

            TabControl tc = EditorTabs;
            TextEditor te = currentEditor();
            EditorTabItem tab = tc.SelectedItem as EditorTabItem;

            if (tab == null)
            {
                return;
            }

            if (tab.HighlightDef.Name != "DataFlex")
            {
                return;
            }

            if (e.Key == Key.Tab)
            {
                // textValueBeforeCursor ignores everything after the caret, so For followed by Tab
                // matches even when other text follows the caret.
                string sval = textValueBeforeCursor();
                if (sval.ToUpper() == "FOR")
                {
                    // For example, For then Tab gives For i From 0 to end, then a line holding a
                    // tab and the caret, then Loop. i, 0 and end are fields the user can type
                    // over.
                    var forVarElem = new SnippetReplaceableTextElement { Text = "i" };

                    var snippet = new Snippet();
                    snippet.Elements.Add(new SnippetTextElement { Text = " " });
                    snippet.Elements.Add(forVarElem);
                    snippet.Elements.Add(new SnippetTextElement { Text = " From " });
                    snippet.Elements.Add(new SnippetReplaceableTextElement { Text = "0" });
                    snippet.Elements.Add(new SnippetTextElement { Text = " to " });
                    snippet.Elements.Add(new SnippetReplaceableTextElement { Text = "end" });
                    snippet.Elements.Add(new SnippetTextElement { Text = "\n" });
                    snippet.Elements.Add(new SnippetTextElement { Text = "\t" });
                    snippet.Elements.Add(new SnippetCaretElement());
                    snippet.Elements.Add(new SnippetTextElement { Text = "\n" });
                    snippet.Elements.Add(new SnippetTextElement { Text = "Loop" });

                    snippet.Insert(te.TextArea);
                    e.Handled = true;

                }

                if (sval.ToUpper() == "CLASS")
                {
                    var namevarElem = new SnippetReplaceableTextElement { Text = "cName"};

                    var snippet = new Snippet();
                    snippet.Elements.Add(new SnippetTextElement { Text = " " });
                    snippet.Elements.Add(namevarElem);
                    snippet.Elements.Add(new SnippetTextElement { Text = " Is A " });
                    snippet.Elements.Add(new SnippetReplaceableTextElement { Text = "cBaseClass" });
                    snippet.Elements.Add(new SnippetTextElement { Text = "\n" });
                    snippet.Elements.Add(new SnippetTextElement { Text = "\t" });
                    snippet.Elements.Add(new SnippetTextElement { Text = "Procedure Construct_Object" });
                    snippet.Elements.Add(new SnippetTextElement { Text = "\n" });
                    snippet.Elements.Add(new SnippetTextElement { Text = "\t" });
                    snippet.Elements.Add(new SnippetTextElement { Text = "\t" });
                    snippet.Elements.Add(new SnippetTextElement { Text = "Forward Send Construct_Object" });
                    snippet.Elements.Add(new SnippetTextElement { Text = "\n" });
                    snippet.Elements.Add(new SnippetTextElement { Text = "\t" });
                    snippet.Elements.Add(new SnippetTextElement { Text = "End_Procedure // Construct_Object" });
                    snippet.Elements.Add(new SnippetTextElement { Text = "\n" });
                    snippet.Elements.Add(new SnippetTextElement { Text = "\n" });
                    snippet.Elements.Add(new SnippetTextElement { Text = "\t" });
                    snippet.Elements.Add(new SnippetTextElement { Text = "Procedure End_Construct_Object" });
                    snippet.Elements.Add(new SnippetTextElement { Text = "\n" });
                    snippet.Elements.Add(new SnippetTextElement { Text = "\t" });
                    snippet.Elements.Add(new SnippetTextElement { Text = "\t" });
                    snippet.Elements.Add(new SnippetTextElement { Text = "Forward Send End_Construct_Object" });
                    snippet.Elements.Add(new SnippetTextElement { Text = "\n" });
                    snippet.Elements.Add(new SnippetTextElement { Text = "\t" });
                    snippet.Elements.Add(new SnippetTextElement { Text = "End_Procedure // End_Construct_Object" });
                    snippet.Elements.Add(new SnippetTextElement { Text = "\n" });
                    snippet.Elements.Add(new SnippetTextElement { Text = "\t" });
                    snippet.Elements.Add(new SnippetCaretElement());
                    snippet.Elements.Add(new SnippetTextElement { Text = "\n" });
                    snippet.Elements.Add(new SnippetTextElement { Text = "End_Class // " });
                    // This bound element repeats whatever is typed into the class name field, so
                    // the End_Class comment stays in step with the name.
                    snippet.Elements.Add(new SnippetBoundElement { TargetElement = namevarElem });
                    snippet.Insert(te.TextArea);
                    e.Handled = true;
                }

                if (sval.ToUpper() == "OBJECT")
                {
                    var namevarElem = new SnippetReplaceableTextElement { Text = "oName"};

                    var snippet = new Snippet();
                    snippet.Elements.Add(new SnippetTextElement { Text = " " });
                    snippet.Elements.Add(namevarElem);
                    snippet.Elements.Add(new SnippetTextElement { Text = " Is A " });
                    snippet.Elements.Add(new SnippetReplaceableTextElement { Text = "cClass" });
                    snippet.Elements.Add(new SnippetTextElement { Text = "\n" });
                    snippet.Elements.Add(new SnippetTextElement { Text = "\t" });
                    snippet.Elements.Add(new SnippetCaretElement());
                    snippet.Elements.Add(new SnippetTextElement { Text = "\n" });
                    snippet.Elements.Add(new SnippetTextElement { Text = "End_Object // " });
                    // Bound to the object name field, so the End_Object comment repeats the name
                    // typed there.
                    snippet.Elements.Add(new SnippetBoundElement { TargetElement = namevarElem });
                    snippet.Insert(te.TextArea);
                    e.Handled = true;

                }

                // The property snippet has three separate fields, Type, Name and Value, with no
                // bound elements, and leaves the caret at the start of the next line.
                if (sval.ToUpper() == "PROPERTY")
                {

                    var snippet = new Snippet();
                    snippet.Elements.Add(new SnippetTextElement { Text = " " });
                    snippet.Elements.Add(new SnippetReplaceableTextElement { Text = "Type"});
                    snippet.Elements.Add(new SnippetTextElement { Text = " " });
                    snippet.Elements.Add(new SnippetReplaceableTextElement { Text = "Name" });
                    snippet.Elements.Add(new SnippetTextElement { Text = " " });
                    snippet.Elements.Add(new SnippetReplaceableTextElement { Text = "Value" });
                    snippet.Elements.Add(new SnippetTextElement { Text = "\n" });
                    snippet.Elements.Add(new SnippetCaretElement());
                    snippet.Insert(te.TextArea);
                    e.Handled = true;
                }

                if (sval.ToUpper() == "PROCEDURE")
                {
                    var namevarElem = new SnippetReplaceableTextElement { Text = "procname" };

                    var snippet = new Snippet();
                    snippet.Elements.Add(new SnippetTextElement { Text = " " });
                    snippet.Elements.Add(namevarElem);
                    snippet.Elements.Add(new SnippetTextElement { Text = "\n" });
                    snippet.Elements.Add(new SnippetTextElement { Text = "\t" });
                    snippet.Elements.Add(new SnippetTextElement { Text = "Forward Send " });
                    // Both the Forward Send line and the End_Procedure comment are bound to the
                    // procedure name field, so typing the name fills all three places.
                    snippet.Elements.Add(new SnippetBoundElement { TargetElement = namevarElem});
                    snippet.Elements.Add(new SnippetTextElement { Text = "\n" });
                    snippet.Elements.Add(new SnippetTextElement { Text = "\t" });
                    snippet.Elements.Add(new SnippetCaretElement());
                    snippet.Elements.Add(new SnippetTextElement { Text = "\n" });
                    snippet.Elements.Add(new SnippetTextElement { Text = "End_Procedure // " });
                    snippet.Elements.Add(new SnippetBoundElement { TargetElement = namevarElem });
                    snippet.Insert(te.TextArea);
                    e.Handled = true;

                }

                if (sval.ToUpper() == "FUNCTION")
                {
                    var namevarElem = new SnippetReplaceableTextElement { Text = "funcname" };
                    var datatypevarElem = new SnippetReplaceableTextElement { Text = "Integer" };

                    var snippet = new Snippet();
                    snippet.Elements.Add(new SnippetTextElement { Text = " " });
                    snippet.Elements.Add(namevarElem);
                    snippet.Elements.Add(new SnippetTextElement { Text = " Returns " });
                    snippet.Elements.Add(datatypevarElem);
                    snippet.Elements.Add(new SnippetTextElement { Text = "\n" });
                    snippet.Elements.Add(new SnippetTextElement { Text = "\t" });
                    // Bound to the return type field, so the retVal declaration takes the type
                    // typed after Returns, with Integer as the default.
                    snippet.Elements.Add(new SnippetBoundElement { TargetElement = datatypevarElem});
                    snippet.Elements.Add(new SnippetTextElement { Text = " retVal" });
                    snippet.Elements.Add(new SnippetTextElement { Text = "\n" });
                    snippet.Elements.Add(new SnippetTextElement { Text = "\t" });
                    snippet.Elements.Add(new SnippetTextElement { Text = "Forward Get " });
                    snippet.Elements.Add(new SnippetBoundElement { TargetElement = namevarElem });
                    snippet.Elements.Add(new SnippetTextElement { Text = " To retVal" });
                    snippet.Elements.Add(new SnippetTextElement { Text = "\n" });
                    snippet.Elements.Add(new SnippetTextElement { Text = "\t" });
                    snippet.Elements.Add(new SnippetCaretElement());
                    snippet.Elements.Add(new SnippetTextElement { Text = "\n" });
                    snippet.Elements.Add(new SnippetTextElement { Text = "\t" });
                    snippet.Elements.Add(new SnippetTextElement { Text = "Function_Return retVal " });
                    snippet.Elements.Add(new SnippetTextElement { Text = "\n" });
                    snippet.Elements.Add(new SnippetTextElement { Text = "End_Function // " });
                    snippet.Elements.Add(new SnippetBoundElement { TargetElement = namevarElem });
                    

                    snippet.Insert(te.TextArea);
                    e.Handled = true;

                }
            }
        }

        /// <summary>
        /// Shows the selected dependency's details as a copy in a new collection. With nothing
        /// selected, the details list is emptied.
        /// </summary>
        private void dependenciesList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Show details for this dependency
            var selectedDependency = this.dependenciesList.SelectedItem as DataFlexFileDependency;
            if (selectedDependency != null)
            {
                // Show details
                this.viewModel.DependenciesDetails = new ObservableCollection<DataFlexFileDependencyDetail>(selectedDependency.Details);
            }
            else
            {
                this.viewModel.DependenciesDetails = new ObservableCollection<DataFlexFileDependencyDetail>();
            }
                       
        }

        /// <summary>
        /// Opens the dependency's file when it has a path. A dependency without a path is ignored.
        /// </summary>
        private void dependenciesList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var selectedDependency = this.dependenciesList.SelectedItem as DataFlexFileDependency;
            if (selectedDependency == null)
            {
                return;
            }

            if(!string.IsNullOrEmpty(selectedDependency.FilePath))
            {
                ShowFile(selectedDependency.FilePath, false);
                TextEditor ted = currentEditor();
                if(ted != null)
                {
                    ted.TextArea.Caret.BringCaretToView();
                }
            }
        }

        /// <summary>
        /// LineNumber indexes the parser's combined Lines list, as for errors and find results. The
        /// entry gives the file and the line within it.
        /// </summary>
        private void dependenciesDetailList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var selectedDetail = this.dependenciesDetailList.SelectedItem as DataFlexFileDependencyDetail;
            if (selectedDetail == null)
            {
                return;
            }

            // Find the entry in the list
            DataFlexSourceLine dfsl = viewModel.dfp.Lines[(int)selectedDetail.LineNumber];
            if (dfsl == null)
            {
                return;
            }

            ShowFile(dfsl.FilePath, false);
            TextEditor ted = currentEditor();
            if (ted != null)
            {
                ted.ScrollToLine((int)dfsl.sourceLineNumber);
                ted.Select(ted.Document.GetLineByNumber((int)dfsl.sourceLineNumber).Offset, 0);
                ted.TextArea.Caret.BringCaretToView();
            }
        }
        /// <summary>
        /// Calls ShowDependencies with a first argument chosen by the clicked header's text: 0 for
        /// #, 1 for Status and 2 for File, with 0 as the second argument. Clicks that do not come
        /// from a column header, or headers with other text, change nothing.
        /// </summary>
        private void dependenciesListColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;

            if (headerClicked != null)
            {
                switch (headerClicked.Content as string)
                {
                    case "#":
                        viewModel.ShowDependencies(0, 0);
                        break;
                    case "Status":
                        viewModel.ShowDependencies(1, 0);
                        break;
                    case "File":
                        viewModel.ShowDependencies(2, 0);
                        break;
                    default:
                        break;
                }
                
            }            
        }

        /// <summary>
        /// A constant carries its own source line, so no index into Lines is needed to find the
        /// file and line.
        /// </summary>
        private void constantsList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var selectedConstant = this.constantsList.SelectedItem as DataFlexConstants;
            if (selectedConstant == null)
            {
                return;
            }

            // Find the entry in the list
            DataFlexSourceLine dfsl = selectedConstant.Line;
            if (dfsl == null)
            {
                return;
            }

            ShowFile(dfsl.FilePath, false);
            TextEditor ted = currentEditor();
            if (ted != null)
            {
                ted.ScrollToLine((int)dfsl.sourceLineNumber);
                ted.Select(ted.Document.GetLineByNumber((int)dfsl.sourceLineNumber).Offset, 0);
                ted.TextArea.Caret.BringCaretToView();
            }
        }

        /// <summary>
        /// Starts the editor area with one empty untitled tab.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.ShowFile("", true);
        }

        /// <summary>
        /// When the editor receives a new document, the folding manager is removed and installed
        /// again on this editor so the foldings are computed for the new text.
        /// InstallDataFlexFoldingManager returns early while the document is still null.
        /// </summary>
        private void textEditor_DocumentChanged(object sender, EventArgs e)
        {
            if(viewModel.DataFlexFolding)
            {
                var ted = sender as TextEditor;

                // Clear and Redraw the folds
                UninstallFoldingManager();
                InstallDataFlexFoldingManager(ted);

            }
        }

        /// <summary>
        /// Renders a Handlebars template, read from a fixed file path, with the selected code
        /// explorer item as its data and copies the result to the clipboard. A missing file or a
        /// template error is shown in a message box.
        /// </summary>
        private void DocTestBtn_Click(object sender, RoutedEventArgs e)
        {
            var tvitem = CodeExplorerTree.SelectedItem as TreeViewItem;
            if (tvitem == null)
            {
                return;
            }

            DataFlexCodeItem dfci = tvitem.Tag as DataFlexCodeItem;
            if (dfci != null)
            {
                try
                {
                    Clipboard.SetText(HandlebarsDotNet.Handlebars.Compile(File.ReadAllText(@"e:\backup\classtemplate.txt"))(dfci));
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// Steps one line back in the parser's combined Lines list and shows that line. With no
        /// line shown yet, the first line is shown.
        /// </summary>
        private void PrevLineBtn_Click(object sender, RoutedEventArgs e)
        {
            DataFlexParser dfp = viewModel.dfp;
            if(dfp == null)
            {
                return;
            }

            var lines = dfp.Lines;

            if(LineShownRight != null)
            {
                // IndexOf finds the line by reference in the parser's combined list. The step
                // stops at the first line here and at the last line in NextLineBtn_Click. A line
                // from an earlier parse is not found, and the first line is shown.
                int indx = lines.IndexOf(LineShownRight);
                if(indx > 0)
                {
                    indx--;
                }
                ShowDataForLine(lines.ElementAt(Math.Max(indx, 0)));
            }
            else
            {
                ShowDataForLine(lines.ElementAt(0));
            }
        }

        /// <summary>
        /// Steps one line forward from the line shown. At the last line the index stays put: with
        /// 100 lines, index 99 stays 99. A line missing from the current list gives an index of -1,
        /// which steps to index 0, the first line.
        /// </summary>
        private void NextLineBtn_Click(object sender, RoutedEventArgs e)
        {
            DataFlexParser dfp = viewModel.dfp;
            if (dfp == null)
            {
                return;
            }

            var lines = dfp.Lines;

            if (LineShownRight != null)
            {
                int indx = lines.IndexOf(LineShownRight);
                if (indx < lines.Count() - 1)
                {
                    indx++;
                }
                ShowDataForLine(lines.ElementAt(indx));
            }
            else
            {
                ShowDataForLine(lines.ElementAt(0));
            }
        }

        /// <summary>
        /// Rebuilds the shown list from the parser's full list, bringing back any warnings removed
        /// by RemoveAllWarningsForThisFile_Click. Those removals never change the parser's own
        /// list.
        /// </summary>
        private void ResetWarnings_Click(object sender, RoutedEventArgs e)
        {
            // Show Warnings
            errorList.ItemsSource = new ObservableCollection<DataFlexErrorOrWarning>(thisWindow.viewModel.dfp.errorsAndWarnings);
        }

        /// <summary>
        /// Removes from the displayed collection every warning whose filePath equals that of the
        /// selected warning. The matches are copied into a list first, because removing items from
        /// the collection while the Where query is still reading it would throw.
        /// </summary>
        private void RemoveAllWarningsForThisFile_Click(object sender, RoutedEventArgs e)
        {
            if(this.errorList.SelectedIndex > -1)
            {
                // Dereference the selected item
                var item = this.errorList.SelectedItem as DataFlexErrorOrWarning;
                if(item != null)
                {
                    // Filter

                    var src = this.errorList.ItemsSource as ObservableCollection<DataFlexErrorOrWarning>;
                    if(src != null)
                    {

                        var elementsToDelete = src.Where(ele => ele.filePath == item.filePath).ToList();
                        foreach (var ele in elementsToDelete)
                        {
                            src.Remove(ele);
                        }

                    }
                }
            }
        }
    }
}
