/*
 * Loads a setup file named by the command parameter and applies it to the main view model. Execute
 * reads all lines, turns off selfie mode and sets CoreViewModel.IsSetupOngoing around SetSetup,
 * clearing the flag again on success and on failure. SetSetup applies a fixed set of "Key: value"
 * settings through SetConfigValue. It then passes the lines from the diagram section onward to
 * SetupInfo and asks the view model to apply them to the main and diagram areas. An error stops
 * the load with a message box, and settings applied before the error stay in effect.
 */
using LogViewer.ViewModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace LogViewer.Commands
{
    internal class LoadSetupCommand : ICommand
    {
        private readonly MainViewModel _viewModel;

        public LoadSetupCommand(MainViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            // A non-string parameter becomes null and is reported as a missing file.
            string fileName = parameter as string;

            try
            {
                if (fileName == null)
                {
                    throw new Exception("No file defined.");
                }

                List<string> lines = GetSetupLines(fileName);

                _viewModel.IsSelfieMode = false;
                CoreViewModel.IsSetupOngoing = true;
                SetSetup(lines);
                CoreViewModel.IsSetupOngoing = false;
            }
            catch (Exception e)
            {
                // The flag is reset here as well, so a failed load does not leave it set.
                CoreViewModel.IsSetupOngoing = false;
                MessageBox.Show(e.Message, "Error occurred !", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private List<string> GetSetupLines(string fileName)
        {
            List<string> lines = new List<string>();

            using (System.IO.StreamReader sReader = System.IO.File.OpenText(fileName))
            {
                while (!sReader.EndOfStream)
                {
                    lines.Add(sReader.ReadLine());
                }
            }

            return lines;
        }

        /// <summary>
        /// Simple and dark mode are applied first, then column mode, the file area and the diagram
        /// count, before the section lines are handed over.
        /// </summary>
        private void SetSetup(List<string> lines)
        {
            // set simple mode
            SetConfigValue("Simple mode:", lines);

            // set dark mode
            SetConfigValue("Dark mode:", lines);

            // set mode two columns
            SetConfigValue("Two columns:", lines);

            // set file area
            SetConfigValue("Number of files:", lines);
            SetConfigValue("Show files:", lines);

            // set number of diagrams
            SetConfigValue("Number of diagrams:", lines);

            // collect rest for file area and diagram area
            int startValuePos = 0;
            for (int i = 0; i < lines.Count; i++)
            {
                // The first line starting with this marker begins the section given to SetupInfo;
                // without such a line startValuePos stays 0 and the whole file is passed.
                if (lines[i].StartsWith("# ------------------------------- Diagram"))
                {
                    startValuePos = i;
                    break;
                }
            }
            _viewModel.SetupInfo = lines.GetRange(startValuePos, lines.Count - startValuePos);

            // Main-area settings are applied before diagram settings.
            _viewModel.InvokeSetupInfoSettingMain();
            _viewModel.InvokeSetupInfoSettingDiagram();
        }

        /// <summary>
        /// Only the first non-comment line whose trimmed text starts with configType is used, and
        /// its value is the text after the first ':' up to any next ':', trimmed. A missing key, a
        /// line ending at the colon or a blank value leaves the setting unchanged. i counts lines
        /// from 1 and, because the loop stops at the match, names that line in error messages.
        /// </summary>
        private void SetConfigValue(string configType, List<string> lines)
        {
            string value = null;
            string line = "";
            int i = 0;

            foreach (string iLoop in lines)
            {
                i++;

                line = iLoop.Trim();
                if (line.StartsWith("#"))
                {
                    continue;
                }

                // startMode
                if (line.StartsWith(configType))
                {
                    string[] sArr = line.Split(new char[] { ':' });
                    if (sArr.Length <= 1)
                    {
                        break;
                    }
                    value = sArr[1].Trim();
                    break;
                }
            }

            // nothing defined -> do nothing
            if (string.IsNullOrWhiteSpace(value))
            {
                return;
            }

            // try to handle line
            try
            {
                switch (configType)
                {
                    case "Number of diagrams:":
                        // Convert.ToInt32 throws on non-numeric text, and the catch below turns
                        // that into a line-specific error. Numbers are clamped to 1..6, so 9
                        // becomes 6 and 0 becomes 1.
                        int nr = Convert.ToInt32(value);
                        if (nr < 1)
                        {
                            _viewModel.NrOfDiagrams = 1;
                        }
                        else
                        {
                            if (nr > 6)
                            {
                                _viewModel.NrOfDiagrams = 6;
                            }
                            else
                            {
                                _viewModel.NrOfDiagrams = nr;
                            }
                        }
                        break;

                    case "Two columns:":
                        // Only "False" in any letter case turns the option off; any other text,
                        // not just "True", turns it on.
                        if (value.Equals("False", StringComparison.OrdinalIgnoreCase))
                        {
                            _viewModel.IsTwoColumns = false;
                        }
                        else
                        {
                            _viewModel.IsTwoColumns = true;
                        }
                        break;

                    case "Number of files:":
                        // Clamped to 1..3 files, for example 5 becomes 3.
                        int nrOf = Convert.ToInt32(value);
                        if (nrOf < 1)
                        {
                            _viewModel.NrOfFiles = 1;
                        }
                        else
                        {
                            if (nrOf > 3)
                            {
                                _viewModel.NrOfFiles = 3;
                            }
                            else
                            {
                                _viewModel.NrOfFiles = nrOf;
                            }
                        }
                        break;

                    case "Show files:":
                        if (value.Equals("False", StringComparison.OrdinalIgnoreCase))
                        {
                            _viewModel.IsFileAreaShown = false;
                        }
                        else
                        {
                            _viewModel.IsFileAreaShown = true;
                        }
                        break;

                    case "Simple mode:":
                        // default in diagram area is normal mode
                        if (value.Equals("False", StringComparison.OrdinalIgnoreCase) && _viewModel.IsSimpleMode)
                        {
                            _viewModel.ToggleSimpleModeCommand.Execute(null);
                        }

                        // set simple mode
                        if (value.Equals("True", StringComparison.OrdinalIgnoreCase) && !_viewModel.IsSimpleMode)
                        {
                            _viewModel.ToggleSimpleModeCommand.Execute(null);
                        }
                        break;

                    case "Dark mode:":
                        // In user mode the dark mode setting is ignored; otherwise it is toggled
                        // in the same way as simple mode.
                        if (!_viewModel.IsUserMode)
                        {
                            // default in diagram area will depend on main viewer
                            if (value.Equals("False", StringComparison.OrdinalIgnoreCase) && _viewModel.IsDarkMode)
                            {
                                _viewModel.ToggleDarkModeCommand.Execute(null);
                            }
                            if (value.Equals("True", StringComparison.OrdinalIgnoreCase) && !_viewModel.IsDarkMode)
                            {
                                _viewModel.ToggleDarkModeCommand.Execute(null);
                            }
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                // Rethrown with the 1-based line number, the trimmed line and the original
                // message, which Execute then shows.
                throw new Exception(string.Format("Invalid line in Setup-File (line {0}):\n{1}\n\nError:\n{2}", i, line, e.Message));
            }
        }
    }
}
