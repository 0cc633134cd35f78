/*
 * Collects search settings in a modal dialog. ShowFindOptions creates a fresh FindViewModel, binds
 * it through Init and shows the window modally. OK closes the dialog and then passes the view
 * model to the main window's RequestFind, while Cancel closes without searching.
 */
using DataFlexSouceExplorer.ViewModels;
using Newtonsoft.Json;
using System.Windows;
using System.Windows.Controls;

namespace DataFlexSouceExplorer
{
    /// <summary>
    /// Interaction logic for FindOptions.xaml
    /// </summary>
    public partial class FindOptions : Window
    {
        public FindViewModel viewModel;

        public FindOptions()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The view model is kept in a field as well as the DataContext, because the OK handler
        /// reads it from the field.
        /// </summary>
        public void Init(FindViewModel vm)
        {
            viewModel = vm;
            this.DataContext = vm;
        }

        public static void ShowFindOptions()
        {
            var viewModel = new FindViewModel();
            FindOptions option_window = new FindOptions
            {
                Owner = System.Windows.Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            option_window.Init(viewModel);
            option_window.ShowDialog();
        }

        private void okBtn_Click(object sender, RoutedEventArgs e)
        {
            // Held in a local so it is still at hand after the window has closed.
            FindViewModel fvm = viewModel;
            this.DialogResult = true;
            this.Close();

            // Runs after Close, so the dialog is already gone when the main window performs the
            // search.
            MainWindow.thisWindow.RequestFind(fvm);
        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
