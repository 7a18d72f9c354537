/*
 * Lists the keys and mouse actions. Its view model's close command raises HelpWindowClosing, which
 * closes the window.
 */
using LogViewer.ViewModels;

namespace LogViewer.Views
{
    public partial class HelpWindow
    {
        public HelpWindow()
        {
            InitializeComponent();
            var viewModel = new HelpViewModel();
            viewModel.HelpWindowClosing += (sender, e) => Close();
            DataContext = viewModel;
        }
    }
}
