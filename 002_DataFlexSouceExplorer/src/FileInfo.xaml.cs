/*
 * Shows a modal dialog describing the file in an editor tab. ShowFileInfo builds a
 * FileInfo_ViewModel from the editor and the tab, makes it the data context of a new window
 * centred on the application's main window, and blocks until the window closes.
 */
using DataFlexSouceExplorer.ViewModels;
using Newtonsoft.Json;
using System.Windows;
using System.Windows.Controls;
using ICSharpCode.AvalonEdit.Document;

namespace DataFlexSouceExplorer
{
    /// <summary>
    /// Interaction logic for FileInfo.xaml
    /// </summary>
    public partial class FileInfo : Window
    {
        public FileInfo()
        {
            InitializeComponent();
        }

        public static void ShowFileInfo(ICSharpCode.AvalonEdit.TextEditor txtedit, EditorTabItem tabitem)
        {
            var viewModel = new DataFlexSouceExplorer.ViewModels.FileInfo_ViewModel(txtedit, tabitem);
            FileInfo fi_window = new FileInfo
            {
                Owner = System.Windows.Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                DataContext = viewModel
            };
            // The dialog result is ignored.
            fi_window.ShowDialog();
            return;
        }
    }
}
