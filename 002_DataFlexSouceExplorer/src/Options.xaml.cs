/*
 * Edits program options in a modal dialog. ShowOptions creates an OptionsViewModel, and Init loads
 * the saved options into it before it becomes the data context. OK saves through the view model
 * and closes with DialogResult true. Cancel just closes, so edits made in the dialog are not
 * saved.
 */
using DataFlexSouceExplorer.ViewModels;
using Newtonsoft.Json;
using System.Windows;
using System.Windows.Controls;

namespace DataFlexSouceExplorer
{
    /// <summary>
    /// Interaction logic for Options.xaml
    /// </summary>
    public partial class Options : Window
    {
        public Options()
        {
            InitializeComponent();
        }

        public void Init(OptionsViewModel vm)
        {
            // Loading comes before the DataContext is set, so the bindings first read the loaded
            // values.
            vm.LoadOptions();
            this.DataContext = vm;
        }

        public static void ShowOptions()
        {
            var viewModel = new OptionsViewModel();
            Options option_window = new Options
            {
                Owner = System.Windows.Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            option_window.Init(viewModel);
            option_window.ShowDialog();
        }

        private void okBtn_Click(object sender, RoutedEventArgs e)
        {
            OptionsViewModel ovm = this.DataContext as OptionsViewModel;
            // Saving happens before Close, while the DataContext still holds the edited values.
            ovm.SaveOptions();
            this.DialogResult = true;
            this.Close();
        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
    }
}
