/*
 * Reruns the shared open-file command for the file in the parameter and marks the run as a reload.
 * When SetLastMinutes is set, it runs the command a second time limited to that many minutes
 * before the end time. Errors from either run are shown in a message box.
 */
using LogViewer.ViewModels;

using System;
using System.Windows;
using System.Windows.Input;

namespace LogViewer.Commands
  {
  internal class ReloadFileCommand : ICommand
    {
    #region Private Members
    private readonly MainViewModel _viewModel;
    #endregion

    #region Constructors
    public ReloadFileCommand(MainViewModel viewModel)
      {
      _viewModel = viewModel;
      }
    #endregion

    #region ICommand Members
    public bool CanExecute(object parameter)
      {
      return true;
      }

    public event EventHandler CanExecuteChanged;

    public void Execute(object parameter)
      {
      CoreViewModel.OpenFileInfo openFileInfo = parameter as CoreViewModel.OpenFileInfo;
      try
        {
        if (openFileInfo != null)
          {
          if (openFileInfo.FileName == null)
            {
            // An entry without a file name has nothing to reload.
            return;
            }

          // Raised for both runs and cleared after them, so the open command can tell a
          // reload-button reload from a normal open.
          openFileInfo.IsReloadButtonClick = true;
          _viewModel.OpenFileCommand.Execute(openFileInfo); // internal reload without changing 'profile.txt' file

          // Workaround: Reload without changing view (last set minutes before latest timestamp)
          if (openFileInfo.SetLastMinutes > 0)
            {
            // Example: end time reference + 30 min and SetLastMinutes 10 give start reference + 20
            // min; the second run happens only if this is later than the current start.
            DateTime startTime = openFileInfo.SetEndTime.AddMinutes(-openFileInfo.SetLastMinutes);
            if (startTime > openFileInfo.SetStartTime)
              {
              openFileInfo.SetStartTime = startTime;
              openFileInfo.SetDuration = CoreViewModel.DateTimeReference.AddMinutes(openFileInfo.SetLastMinutes);
              // Set only for the second run so that it reuses the stored lines instead of reading
              // the file again.
              openFileInfo.UseStartEndTimes = true;
              _viewModel.OpenFileCommand.Execute(openFileInfo); // internal reload without changing 'profile.txt' file
              openFileInfo.UseStartEndTimes = false;
              }
            }

          openFileInfo.IsReloadButtonClick = false;
          }
        }
      catch (Exception ex)
        {
        MessageBox.Show(ex.Message, "Error occurred !", MessageBoxButton.OK, MessageBoxImage.Error);
        }
      }
    #endregion
    }
  }
