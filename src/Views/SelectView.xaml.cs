/*
 * Select page view, created with its view model and using it as the DataContext.
 */
using System.Windows.Controls;
using Installer.Interfaces.Views;
using Installer.ViewModels;

namespace Installer.Views
{
    public partial class SelectView : UserControl, ISelectView
    {
        public SelectView(SelectViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
