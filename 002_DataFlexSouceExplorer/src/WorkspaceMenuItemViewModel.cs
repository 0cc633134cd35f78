/*
 * Menu entry for one recent workspace. Its command runs Execute, which asks the main window to
 * open the workspace path held in Header and does nothing when Header is null or empty.
 */
namespace DataFlexSouceExplorer {
    using System;
    using System.Collections.ObjectModel;
    using System.Windows.Input;

    public class WorkspaceMenuItemViewModel {
        private readonly ICommand _command;
        public WorkspaceMenuItemViewModel() {
            _command = new CommandViewModel(Execute);
        }
        public string Header { get; set; }

        public ObservableCollection<WorkspaceMenuItemViewModel> MenuItems {
            get;
            set;
        }

        public ICommand Command {
            get {
                return _command;
            }
        }

        private void Execute() {

            if (!String.IsNullOrEmpty(this.Header)) {
                MainWindow.thisWindow.RequestOpenWorkspace(this.Header);
            }

        }
    }
}
