/*
 * Menu entry for one project of the open workspace. MainWindowViewModel sets Header to the project
 * file name, and the command hands that name to the main window's DoParseProject, skipping a null
 * or empty Header.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace DataFlexSouceExplorer {
    public class WorkspaceProjectMenuItemViewModel {
        private readonly ICommand _command;
        public WorkspaceProjectMenuItemViewModel() {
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
                MainWindow.thisWindow.DoParseProject(this.Header);
            }

        }
    }
}
