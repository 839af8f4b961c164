/*
 * License page view, created with its view model and using it as the DataContext.
 */
using System.Windows.Controls;
using Installer.Interfaces.Views;
using Installer.ViewModels;

namespace Installer.Views
{
    public partial class LicenseView : UserControl, ILicenseView
    {
        public LicenseView(LicenseViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
