using System.Windows;

namespace Installer.Views
{
    /// <summary>
    /// The installer's message box; its CustomMessageBoxViewModel comes as DataContext from Helpers.MessageBox.
    /// </summary>
    public partial class CustomMessageBox : Window
    {
        public CustomMessageBox()
        {
            InitializeComponent();
        }
    }
}
