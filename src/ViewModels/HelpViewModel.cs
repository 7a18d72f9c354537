/*
 * Lets a help window close itself through binding. The close command raises HelpWindowClosing with
 * empty arguments for any subscriber to react to; with no subscriber, the null-conditional call
 * does nothing.
 */
using LogViewer.Commands;
using System;
using System.Windows.Input;

namespace LogViewer.ViewModels
{
    /// <summary>
    /// ViewModel for HelpWindow.
    /// </summary>
    class HelpViewModel
    {
        public event EventHandler HelpWindowClosing;

        public ICommand CloseHelpWindowCommand { get; private set; }

        public void InvokeHelpWindowClosing()
        {
            HelpWindowClosing?.Invoke(this, EventArgs.Empty);
        }

        public HelpViewModel()
        {
            CloseHelpWindowCommand = new ActionCommand(OnCloseHelpWindowCommandExecuted);
        }

        private void OnCloseHelpWindowCommandExecuted(object obj)
        {
            InvokeHelpWindowClosing();
        }
    }
}
