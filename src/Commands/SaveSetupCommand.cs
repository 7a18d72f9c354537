/*
 * Writes the current viewer setup to the text file named by the command parameter. The file starts
 * with a commented banner, then main settings read from the view model, then the lines the view
 * model has gathered in SetupInfo. Failures, including a missing file name, show a message box
 * instead of being thrown.
 */
using LogViewer.Helpers;
using LogViewer.ViewModels;

using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace LogViewer.Commands
  {
  internal class SaveSetupCommand : ICommand
    {
    #region Private Members
    private readonly MainViewModel _viewModel;
    #endregion

    #region Constructors
    public SaveSetupCommand(MainViewModel viewModel)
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
      string fileName = parameter as string;
      try
        {
        if (fileName == null)
          {
          throw new Exception("No file defined.");
          }

        List<string> setupLines = GetSetupLines();
        // File.CreateText replaces any existing file of that name, and the writer is closed before
        // Execute returns.
        using (StreamWriter streamWriter = File.CreateText(fileName))
          {
          foreach (string line in setupLines)
            {
            streamWriter.WriteLine(line);
            }
          }
        }
      catch (Exception ex)
        {
        MessageBox.Show(ex.Message, "Error occurred !", MessageBoxButton.OK, MessageBoxImage.Error);
        }
      }

    private List<string> GetSetupLines()
      {
      List<string> setupLines = new List<string>();

      Version version = Assembly.GetExecutingAssembly().GetName().Version;

      // The timestamp uses the original culture, and the length of this line sets the width of the
      // dashed lines. Example: a 40-character timestamp line gives "# " followed by 38 dashes.
      string currentLine = string.Format(CoreViewModel.OriginalCultureInfo, "# Created: {0:dddd, dd MMMM yyyy - HH:mm:ss}", DateTime.Now);
      string line = "# ";
      setupLines.Add("");
      setupLines.Add(line.PadRight(currentLine.Length, '-'));
      setupLines.Add("# -------> Generic Log Viewer Setup File");
      setupLines.Add(currentLine);
      // Only the major and minor parts of the assembly version are written.
      setupLines.Add(string.Format("# Version: {0}.{1}", version.Major, version.Minor));
      setupLines.Add(line.PadRight(currentLine.Length, '-'));
      setupLines.Add("");
      setupLines.Add("# ------------------------------- Main");
      setupLines.Add("Log Application: " + GetLogApplication());
      setupLines.Add(string.Format("{0} {1}", StaticSetupStrings.NumberOfDiagrams, _viewModel.NrOfDiagrams));
      setupLines.Add(string.Format("{0} {1}", StaticSetupStrings.NumberOfFiles, _viewModel.NrOfFiles));
      setupLines.Add("Two columns: " + _viewModel.IsTwoColumns);
      setupLines.Add("Show files: " + _viewModel.IsFileAreaShown);
      setupLines.Add("Simple mode: " + _viewModel.IsSimpleMode);
      setupLines.Add("Dark mode: " + _viewModel.IsDarkMode);
      // Both calls come before SetupInfo is appended and in this order, diagram then main, as
      // SortDiagramsCommand also calls them.
      _viewModel.InvokeSetupInfoGettingDiagram();
      _viewModel.InvokeSetupInfoGettingMain();
      setupLines.Add("");
      setupLines.AddRange(_viewModel.SetupInfo);

      return setupLines;
      }

    /// <summary>
    /// Maps the log file type to the label written in the setup file; any other value writes "?".
    /// </summary>
    private string GetLogApplication()
      {
      switch (_viewModel.UsedLogFileType)
        {
        case CoreViewModel.LogFileType.Afterburner:
          return "Afterburner";
        case CoreViewModel.LogFileType.Aida:
          return "AIDA64";
        case CoreViewModel.LogFileType.HwInfo:
          return "HWINFO";
        case CoreViewModel.LogFileType.Gpuz:
          return "GPU-Z";
        default:
          return "?";
        }
      }
    #endregion
    }
  }
