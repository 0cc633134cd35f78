/*
 * Holds a workspace's project groups for data binding. The config owns an observable collection of
 * groups, and each group owns a name and an observable collection of projects. Renaming a group
 * raises PropertyChanged, while project properties are plain and raise it only when
 * NotifyPropertyChanged is called.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace DataFlex
{
    public class WorkspaceLibrary
    {
        public DataFlexWorkspace dfWorkspace;
        public String libraryId { get; set; }
        public string libraryPath { get; set; }

    }

    public class WorkspaceProjectGroup : System.ComponentModel.INotifyPropertyChanged
    {
        String _name;
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;


        public WorkspaceProjectGroup()
        {
            // Starting with an empty collection lets callers and bound views add projects without
            // a null check.
            Projects = new ObservableCollection<WorkspaceProject>();
        }
        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        public void NotifyPropertyChanged(String propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        public String Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                // Raised on every assignment, even when the new name equals the old one.
                NotifyPropertyChanged("Name");
            }
        }
        public ObservableCollection<WorkspaceProject> Projects { get; set; }
    }

    public class WorkspaceProject : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public String projectId { get; set; }
        public String projectFile { get; set; }
        public String projectConfigFileName { get; set; }
        public String platform { get; set; }
        public String suffix32Bit { get; set; }
        public String suffix64Bit { get; set; }

        /// <summary>
        /// The auto-properties above never call this, so listeners hear only changes a caller
        /// reports explicitly.
        /// </summary>
        public void NotifyPropertyChanged(String propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
    }

    public class WorkspaceAllaRoConfig
    {
        public ObservableCollection<WorkspaceProjectGroup> ProjectGroups { get; set; }

        public WorkspaceAllaRoConfig()
        {
            // Starts with no groups.
            ProjectGroups = new ObservableCollection<WorkspaceProjectGroup>();
        }
    }
}
