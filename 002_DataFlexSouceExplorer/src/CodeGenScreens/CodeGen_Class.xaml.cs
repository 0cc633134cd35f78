/*
 * Collects a package file, class name and base class name in a modal dialog and passes the filled
 * model to a callback supplied by the caller. GenerateClass creates the window with a new empty
 * model, owns it to the main window and blocks on ShowDialog. OK validates the model, closes with
 * a true result and then calls the callback. Cancel closes without setting a result, so ShowDialog
 * reports false.
 */
using DataFlexSouceExplorer.CodeGenerationModels;

namespace DataFlexSouceExplorer.CodeGenScreens
{
    /// <summary>
    /// Interaction logic for CodeGen_Class.xaml
    /// </summary>
    public partial class CodeGen_Class : System.Windows.Window
    {
        public delegate void CodeGen_ClosedDelegate(CodeGen_Model vm);

        CodeGen_ClosedDelegate closedDelegate;

        public CodeGen_Class(CodeGen_Class_Model model, CodeGen_ClosedDelegate dele)
        {
            InitializeComponent();
            DataContext = model;
            closedDelegate = dele;
        }

        public static bool GenerateClass(CodeGen_ClosedDelegate dele)
        {
            return new CodeGen_Class(new CodeGen_Class_Model(), dele)
            {
                Owner = System.Windows.Application.Current.MainWindow,
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner
            }.ShowDialog().Value;
        }

        private void OkButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            CodeGen_Class_Model vm = DataContext as CodeGen_Class_Model;

            if (vm == null)
                return;

            string errorMessage = "";

            // Validation stops at the first empty field. The message box leaves the dialog open so
            // the user can fix the field, and the callback does not run.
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
    }
}
