/*
 * Runs the same modal OK/Cancel flow as the class dialog, but for a web control model, and adds a
 * drop-down of known web classes. The constructor binds the drop-down to App.AllDFWebClasses and
 * shows each entry by its dfClassName. Picking an entry calls InitFromDFClass on the model. OK
 * succeeds only once ValidateModel passes; the dialog then closes and the callback receives the
 * model.
 */
using DataFlexSouceExplorer.CodeGenerationModels;
using System;

namespace DataFlexSouceExplorer.CodeGenScreens
{
    /// <summary>
    /// Interaction logic for CodeGen_zalvabexWebControl.xaml
    /// </summary>
    public partial class CodeGen_zalvabexWebControl : System.Windows.Window
    {
        public delegate void CodeGen_ClosedDelegate(CodeGen_Model vm);

        CodeGen_ClosedDelegate closedDelegate;

        public CodeGen_zalvabexWebControl(CodeGen_zalvabexWebControl_Model model, CodeGen_ClosedDelegate dele)
        {
            InitializeComponent();
            DataContext = model;
            closedDelegate = dele;

            // The items are the objects in the App list, so the handlers below cast SelectedItem
            // back to dfWebClass.
            BaseClasses.ItemsSource = App.AllDFWebClasses;
            BaseClasses.DisplayMemberPath = "dfClassName";
        }

        public static bool GenerateControl(CodeGen_ClosedDelegate dele)
        {
            return new CodeGen_zalvabexWebControl(new CodeGen_zalvabexWebControl_Model(), dele)
            {
                Owner = System.Windows.Application.Current.MainWindow,
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner
            }.ShowDialog().Value;
        }

        private void OkButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            CodeGen_zalvabexWebControl_Model vm = DataContext as CodeGen_zalvabexWebControl_Model;

            if (vm == null)
                return;

            string errorMessage = "";

            // A failed check shows the model's message and keeps the dialog open. The callback
            // runs only after a successful close.
            if (!vm.ValidateModel(ref errorMessage))
            {
                System.Windows.MessageBox.Show(errorMessage);
                return;
            }

            DialogResult = true;
            Close();

            if (closedDelegate != null)
            {
                closedDelegate(vm);
            }
        }

        private void CancelButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// This handler and DropDownClosed both call InitFromDFClass, so a single pick with the
        /// mouse can run it twice with the same class.
        /// </summary>
        private void BaseClasses_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            CodeGen_zalvabexWebControl_Model vm = DataContext as CodeGen_zalvabexWebControl_Model;
            dfWebClass dfclass = BaseClasses.SelectedItem as dfWebClass;

            if (dfclass != null && vm != null)
            {
                vm.InitFromDFClass(dfclass);
            }
        }

        /// <summary>
        /// This also fires when the list closes with no change, which applies the current selection
        /// again. A null selection does nothing.
        /// </summary>
        private void BaseClasses_DropDownClosed(object sender, System.EventArgs e)
        {
            CodeGen_zalvabexWebControl_Model vm = DataContext as CodeGen_zalvabexWebControl_Model;
            dfWebClass dfclass = BaseClasses.SelectedItem as dfWebClass;

            if (dfclass != null && vm != null)
            {
                vm.InitFromDFClass(dfclass);
            }
        }
    }
}
