/*
 * Progress page view, created with its view model and using it as the DataContext.
 */
using System.Windows.Controls;
using Installer.Interfaces.Views;
using Installer.ViewModels;

namespace Installer.Views
{
    public partial class ProgressView : UserControl, IProgressView
    {
        public ProgressView(ProgressViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
