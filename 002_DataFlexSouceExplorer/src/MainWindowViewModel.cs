/*
 * Holds the main window's state for a DataFlex source explorer: the open workspace, the parser's
 * results (constants, file dependencies and code references), editor tabs, the recent-workspace
 * list and compiler status. Collection properties are mostly replaced rather than edited, so their
 * setters announce the change. Menu item lists are rebuilt on each read from dfws and
 * RecentWorkspaces. The Can* guards check dfp.ProcessingReferences and prjInCompile, and leave a
 * reason in LastErrorMessage when they refuse. Settings supply the default encoding, snippet and
 * folding flags and the method-length warning at construction.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DataFlex;


namespace DataFlexSouceExplorer {
    #region ViewModels
    public class MainWindowViewModel : ViewModelBase {

        /// <summary>
        /// Parser whose results are shown here (Constants, UsedFiles, codeReferences); it may be
        /// null, which CanParse, CanChangeWorkspace and ShowReferences check.
        /// </summary>
        public DataFlexParser dfp;

        public DataFlexWorkspace dfws { get; set; }
        public Encoding DefaultEncoding { get; set; }
        public DateTime compileStartDt { get; set; }
        public DateTime compileEndDt { get; set; }
        public bool batchCompile { get; set; }
        /// <summary>
        /// Project being compiled; non-null means a compile is running, which makes CanCompile and
        /// CanChangeWorkspace refuse.
        /// </summary>
        public WorkspaceProject prjInCompile { get; set; }
        public bool compilerEnabled { get; set; }
        public int MaxRecentWorkspaces { get; set; }
        public ObservableCollection<EditorTabItem> Tabs { get; set; }
        public bool DataFlexSnippets { get; set; }

        private bool _dataFlexFolding;
        public bool DataFlexFolding
        {
            get { return _dataFlexFolding; }
            // While MainWindow.thisWindow is null, only the field is stored. Turning folding on
            // first uninstalls any manager, then installs one for the current editor.
            set
            {
                _dataFlexFolding = value;
                if (!value && MainWindow.thisWindow != null)
                {
                    MainWindow.thisWindow.UninstallFoldingManager();
                }
                else if (value && MainWindow.thisWindow != null)
                {
                    MainWindow.thisWindow.UninstallFoldingManager();
                    MainWindow.thisWindow.InstallDataFlexFoldingManagerInCurrentEditor();
                }
            }
        }

        public string ReferenceKeyword { get; set; }
        public ObservableCollection<DataFlexSourceLine> ReferenceLines { get; set; }
        private ObservableCollection<DataFlexFileDependency> _dependencies;
        public ObservableCollection<DataFlexFileDependency> Dependencies
        {
            get { return _dependencies; }
            set
            {
                // Assigning a new collection, as ShowDependencies does, is what raises this
                // notification.
                _dependencies = value;
                RaisePropertyChanged("Dependencies");
            }
        }

        private ObservableCollection<DataFlexConstants> _constants;
        public ObservableCollection<DataFlexConstants> Constants
        {
            get { return _constants; }
            set
            {
                _constants = value;
                RaisePropertyChanged("Constants");
            }
        }

        private ObservableCollection<DataFlexFileDependencyDetail> _dependenciesDetails;
        public ObservableCollection<DataFlexFileDependencyDetail> DependenciesDetails
        {
            get { return _dependenciesDetails; }
            set
            {
                _dependenciesDetails = value;
                RaisePropertyChanged("DependenciesDetails");
            }
        }

        /// <summary>
        /// Copies the parser's constants into a fresh collection so the Constants setter announces
        /// the change.
        /// </summary>
        public void ShowConstants(int mode, int dir)
        {
            this.Constants = new ObservableCollection<DataFlexConstants>(dfp.Constants);
        }

        public void ShowDependencies(int mode, int dir)
        {
            List<DataFlexFileDependency> dependencies = dfp.UsedFiles;

            // Mode 1 sorts by Status and mode 2 by FileName; 0 or any other value keeps the
            // parser's order. Dir 0 sorts ascending and any other value descending, so mode 2 with
            // dir 1 lists file names from Z to A.
            switch (mode)
            {
                case 0:
                    break;
                case 1: //sort by status
                    if (dir == 0)
                    {
                        dependencies = dependencies.OrderBy(e => e.Status).ToList();
                    }
                    else
                    {
                        dependencies = dependencies.OrderByDescending(e => e.Status).ToList();
                    }
                    break;
                case 2: //sort by file name
                    if (dir == 0)
                    {
                        dependencies = dependencies.OrderBy(e => e.FileName).ToList();
                    }
                    else
                    {
                        dependencies = dependencies.OrderByDescending(e => e.FileName).ToList();
                    }
                    break;
            }
             
            // Wrapping the list in a new collection goes through the Dependencies setter, so the
            // change is announced.
            this.Dependencies = new ObservableCollection<DataFlexFileDependency>(dependencies);
        }

        public int MaxMethodLinesWarning { get; set; }

        public bool CanParse
        {
            get
            {
                // Refuses while references are being processed; LastErrorMessage is written only
                // on refusal and otherwise keeps its earlier text.
                if (dfp != null && dfp.ProcessingReferences)
                {
                    this.LastErrorMessage = "System Processing References";
                    return false;
                }
                return true;
            }
        }

        public string LastErrorMessage { get; set; }

        public bool CanCompile
        {
            get
            {
                // Cleared first, so a successful check leaves no earlier reason behind.
                this.LastErrorMessage = "";

                if (!compilerEnabled)
                {
                    this.LastErrorMessage = "Compiler not available";
                    return false;
                }

                if (prjInCompile != null)
                {
                    this.LastErrorMessage = "Compiler already running";
                    return false;
                }
                
                return true;
            }
        }

        public bool CanChangeWorkspace
        {
            get
            {
                // A reference pass and a running compile both block switching workspaces, each
                // with its own reason.
                if (dfp != null && dfp.ProcessingReferences)
                {
                    this.LastErrorMessage = "System Processing References";
                    return false;
                }

                if (prjInCompile != null)
                {
                    this.LastErrorMessage = "Compiler is running";
                    return false;
                }

                return true;
            }
        }

        public bool HasWorkspaceProjectsMenuItems
        {
            get
            {
                // Returns false when there is no workspace or its project list is null, so callers
                // need not build the menu list to learn whether it is empty.
                if (this.dfws == null)
                {
                    return false;
                }

                if (this.dfws.Projects == null)
                {
                    return false;
                }

                return this.dfws.Projects.Count() > 0;
            }
        }

        public ObservableCollection<WorkspaceProjectMenuItemViewModel> WorkspaceProjectsMenuItems
        {
            get
            {
                // Built anew on each read and sorted by project file name; each item's Header is
                // the name its command later passes to DoParseProject.
                var items = new ObservableCollection<WorkspaceProjectMenuItemViewModel>();

                if (this.dfws != null)
                {
                    foreach (var prj in this.dfws.Projects.OrderBy(e => e.projectFile))
                    {
                        items.Add(new WorkspaceProjectMenuItemViewModel { Header = prj.projectFile });
                    }
                }
                return items;
            }
        }

        public bool OpenWorkspace(string wsfilepath)
        {
            // dfws is replaced even when opening fails, so the menus then reflect the unopened
            // workspace; both branches raise the same notifications and only the return value
            // differs.
            dfws = new DataFlexWorkspace(wsfilepath);

            if (!dfws.Opened)
            {
                this.RaisePropertyChanged("WorkspaceProjectsMenuItems");
                this.RaisePropertyChanged("HasWorkspaceProjectsMenuItems");
                return false;
            }

            this.RaisePropertyChanged("WorkspaceProjectsMenuItems");
            this.RaisePropertyChanged("HasWorkspaceProjectsMenuItems");

            return true;
        }

        public ObservableCollection<WorkspaceMenuItemViewModel> RecentWorkspacesMenuItems
        {
            get
            {
                // Rebuilt on each read in list order, which is newest first because
                // AddRecentWorkspace inserts at index 0.
                var items = new ObservableCollection<WorkspaceMenuItemViewModel>();

                foreach (string ws in RecentWorkspaces)
                {
                    items.Add(new WorkspaceMenuItemViewModel { Header = ws });
                }
                return items;
            }
        }

        private ObservableCollection<string> _recentWorkspaces;
        public ObservableCollection<string> RecentWorkspaces
        {
            get
            {
                return _recentWorkspaces; 
            }
            set
            {
                // The menu items are derived from this list, so replacing it must also announce
                // RecentWorkspacesMenuItems.
                SetField(ref _recentWorkspaces, value, "RecentWorkspaces");
                RaisePropertyChanged("RecentWorkspacesMenuItems");
            }
        }

        public bool Allow_CreateWebAppControl
        {
            get
            {
                return App.allowCreateWebControl;
            }
        }

        public MainWindowViewModel()
        {
            batchCompile = false;

            //workspace
            prjInCompile = null;
            compilerEnabled = false;
            DefaultEncoding = System.Text.Encoding.Default;
            Dependencies = new ObservableCollection<DataFlexFileDependency>();
            ReferenceLines = new ObservableCollection<DataFlexSourceLine>();
            ReferenceKeyword = "";

            // Maps a setting name to an encoding; an empty setting or an unrecognised name keeps
            // Encoding.Default from above, and "OEM" uses the current culture's OEM code page.
            string deenc = DataFlexSouceExplorer.Properties.Settings.Default.DefaultEncoding;
            if (!string.IsNullOrEmpty(deenc))
            {
                switch (deenc)
                {
                    case "UTF-8": DefaultEncoding = System.Text.Encoding.UTF8; break;
                    case "ASCII": DefaultEncoding = System.Text.Encoding.ASCII; break;
                    case "OEM": DefaultEncoding = System.Text.Encoding.GetEncoding(System.Globalization.CultureInfo.CurrentCulture.TextInfo.OEMCodePage); break;
                    case "Unicode": DefaultEncoding = System.Text.Encoding.Unicode; break;
                    case "UTF-32": DefaultEncoding = System.Text.Encoding.UTF32; break;
                    case "UTF-7": DefaultEncoding = System.Text.Encoding.UTF7; break;
                    case "BigEndianUnicode": DefaultEncoding = System.Text.Encoding.BigEndianUnicode; break;
                    case "Default": DefaultEncoding = System.Text.Encoding.Default; break;
                }
            }

            DataFlexSnippets = DataFlexSouceExplorer.Properties.Settings.Default.DataFlexSnippets;
            DataFlexFolding = DataFlexSouceExplorer.Properties.Settings.Default.DataFlexFolding;
            DataFlexFolding = false;

            // Cap used by AddRecentWorkspace, which trims the list below this before each insert.
            MaxRecentWorkspaces = 15;

            Tabs = new ObservableCollection<EditorTabItem>();
            RecentWorkspaces = new ObservableCollection<string>();

            MaxMethodLinesWarning = DataFlexSouceExplorer.Properties.Settings.Default.MaxMethodLinesWarning;
        }

        public void ClearAll()
        {
            // Clears the existing collections in place rather than replacing them;
            // ReferenceKeyword is an auto-property, so its change is announced explicitly below.
            ReferenceKeyword = "";
            if (ReferenceLines != null)
            {
                ReferenceLines.Clear();
            }

            if (Dependencies != null)
            {
                Dependencies.Clear();
            }
            
            this.RaisePropertyChanged("ReferenceLines");
            this.RaisePropertyChanged("ReferenceKeyword");
        }

        public void ShowReferences(string refval)
        {
            // Reset first: if the parser exists but GetCodeLines returns null, ReferenceLines
            // stays null rather than empty, while a missing parser gives an empty list.
            ReferenceLines = null;

            ReferenceKeyword = refval;

            if (dfp!=null)
            {
                List<DataFlexSourceLine> rs = MainWindow.thisWindow.viewModel.dfp.codeReferences.GetCodeLines(refval);

                if (rs != null)
                {
                    ReferenceLines = new ObservableCollection<DataFlexSourceLine>(rs);
                }
            }
            else
            {
                ReferenceLines = new ObservableCollection<DataFlexSourceLine>();
            }
            
            
            // ReferenceLines and ReferenceKeyword have no notifying setters, so their changes are
            // announced here.
            this.RaisePropertyChanged("ReferenceLines");
            this.RaisePropertyChanged("ReferenceKeyword");
        }

        public void SaveSettings()
        {
            DataFlexSouceExplorer.Properties.Settings.Default.Save();
        }

        public void AddRecentWorkspace(string wsfilepath)
        {
            // Duplicates are found case-insensitively by upper-casing both paths; an existing
            // entry is left where it is rather than moved to the front.
            if (RecentWorkspaces.Where(ws => ws.ToUpper().Equals(wsfilepath.ToUpper()))?.Count() > 0)
            {
                return;
            }

            // Drops entries from the end until there is room; with MaxRecentWorkspaces 15 and 15
            // entries, one is removed and the insert brings the count back to 15.
            while (RecentWorkspaces.Count() >= MaxRecentWorkspaces)
            {
                RecentWorkspaces.RemoveAt(RecentWorkspaces.Count() - 1);    //Remove last item
            }

            RecentWorkspaces.Insert(0, wsfilepath);

            this.RaisePropertyChanged("RecentWorkspacesMenuItems");
            this.RaisePropertyChanged("RecentWorkspaces");
        }


        public void RemoveRecentWorkspace(string wsfilepath)
        {
            // Uses the same case-insensitive match as AddRecentWorkspace; only the first match is
            // removed, and a path not in the list is ignored.
            var items = RecentWorkspaces.Where(ws => ws.ToUpper().Equals(wsfilepath.ToUpper()));
            if (items == null || items.Count()==0)
            {
                return;
            }

            RecentWorkspaces.Remove(items.First()); 

        }

        public void NotifyReferencesChanged()
        {
            // Forwards the notice to every open editor tab.
            foreach (EditorTabItem ti in Tabs)
            {
                ti.NotifyReferencesChanged();
            }
        }
    }
    #endregion

}
