using System.Windows;

namespace DataFlexSouceExplorer
{
    /// <summary>
    /// Interaction logic for AboutBox.xaml: the program's name and version.
    /// </summary>
    public partial class AboutBox : Window
    {
        public AboutBox()
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            VersionText.Text = "Version " + typeof(AboutBox).Assembly.GetName().Version;
        }
    }
}
