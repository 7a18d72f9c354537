/*
 * Reads a user style file named by the command parameter, turns its "Setting: value" lines into a
 * CoreViewModel.UserModeStyle and gives that style to the main view model before switching it into
 * user mode. Execute reads every line first with GetStyleLines. GetStyleValues then parses them in
 * one pass and sets the flags that depend on several settings together. Any exception from reading
 * or parsing is caught in Execute and shown in a message box, and then neither UserStyle nor
 * IsUserMode is changed.
 */
using LogViewer.ViewModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace LogViewer.Commands
{
    public class ActivateUserModeCommand : ICommand
    {
        private readonly MainViewModel _viewModel;

        public ActivateUserModeCommand(MainViewModel viewModel)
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
            // The parameter must be a string path; any other type becomes null and is reported
            // like a missing file.
            string fileName = parameter as string;

            try
            {
                if (fileName == null)
                {
                    throw new Exception("No file defined.");
                }

                List<string> lines = GetStyleLines(fileName);
                CoreViewModel.UserModeStyle userStyle = GetStyleValues(lines);

                // UserStyle is set before IsUserMode, so the style is in place by the time the
                // mode flag changes.
                _viewModel.UserStyle = userStyle;
                _viewModel.IsUserMode = true;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Error occurred !", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private List<string> GetStyleLines(string fileName)
        {
            List<string> lines = new List<string>();

            // File.OpenText decodes the file as UTF-8 and the reader is disposed even if reading
            // throws; the exception then reaches Execute's handler.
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
        /// Unknown setting names fall through the switch and are ignored. A setting that appears
        /// twice keeps the value from its last line. Settings that are absent keep whatever
        /// UserModeStyle starts with.
        /// </summary>
        private CoreViewModel.UserModeStyle GetStyleValues(List<string> lines)
        {
            CoreViewModel.UserModeStyle userStyle = new CoreViewModel.UserModeStyle();
            bool multiColorTopSet = false;
            bool multiColorBottomSet = false;

            foreach (string line in lines)
            {
                if (string.IsNullOrEmpty(line.Trim()))
                {
                    continue;
                }

                // Everything from the first '/' on is dropped, so "MainFont: Arial / note" is read
                // as "MainFont: Arial". A line that starts with '/' leaves no key and is skipped
                // by the ':' check below.
                string[] sArr = line.Split(new char[] { '/' });
                if (sArr.Length < 1)
                {
                    continue;
                }

                // Only the text between the first and second ':' becomes the value; a line without
                // ':' is skipped.
                string[] sArrVal = sArr[0].Split(new char[] { ':' });
                if (sArrVal.Length < 2)
                {
                    continue;
                }

                string styleSetting = sArrVal[0].Trim();
                string styleValue = sArrVal[1].Trim();
                // One enclosing pair of double quotes is stripped, then one pair of single quotes,
                // so "\"Arial\"" becomes Arial.
                if (styleValue.StartsWith("\"") && styleValue.EndsWith("\""))
                {
                    styleValue = styleValue.Substring(1, styleValue.Length - 2);
                }
                if (styleValue.StartsWith("'") && styleValue.EndsWith("'"))
                {
                    styleValue = styleValue.Substring(1, styleValue.Length - 2);
                }

                switch (styleSetting)
                {
                    case "MainFont":
                        userStyle.MainFont = styleValue;
                        // Only some settings set a Specified flag. MainFontColor,
                        // DiagramGritLineColor, the two multi colors, the stroke thicknesses and
                        // the file and marker colors are stored without one.
                        userStyle.MainFontSpecified = true;
                        break;
                    case "MainFontColor":
                        userStyle.MainFontColor = styleValue;
                        break;
                    case "MainBackgroundColor":
                        userStyle.MainBackgroundColor = styleValue;
                        userStyle.MainBackgroundColorSpecified = true;
                        break;
                    case "DiagramAxisAreaFontColor":
                        userStyle.DiagramAxisAreaFontColor = styleValue;
                        userStyle.DiagramAxisAreaFontColorSpecified = true;
                        break;
                    case "DiagramAxisAreaBackgroundColor":
                        userStyle.DiagramAxisAreaBackgroundColor = styleValue;
                        userStyle.DiagramAxisAreaBackgroundColorSpecified = true;
                        break;
                    case "DiagramGritLineColor":
                        userStyle.DiagramGritLineColor = styleValue;
                        break;
                    case "DiagramPlotAreaBackgroundSolidColor":
                        userStyle.DiagramPlotAreaBackgroundSolidColor = styleValue;
                        userStyle.DiagramPlotAreaBackgroundSolidColorSpecified = true;
                        break;
                    // The two multi colors only take effect together; the local flags record which
                    // ones were seen and are evaluated after the loop.
                    case "DiagramPlotAreaBackgroundMultiColorTop":
                        userStyle.DiagramPlotAreaBackgroundMultiColorTop = styleValue;
                        multiColorTopSet = true;
                        break;
                    case "DiagramPlotAreaBackgroundMultiColorBottom":
                        userStyle.DiagramPlotAreaBackgroundMultiColorBottom = styleValue;
                        multiColorBottomSet = true;
                        break;
                    case "DiagramStrokeThicknessNormalMode":
                        // A non-integer value is reported and skipped while parsing goes on with
                        // the next line. Exceptions other than FormatException, such as
                        // OverflowException for a too large number, are not caught here and end
                        // the whole parse in Execute.
                        try
                        {
                            userStyle.DiagramStrokeThicknessNormalMode = int.Parse(styleValue);
                        }
                        catch (FormatException)
                        {
                            MessageBox.Show("Value of 'DiagramStrokeThicknessNormalMode' is not a number (Integer) -> ignored !",
                                "Error occurred !", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        break;
                    case "DiagramStrokeThicknessSimpleMode":
                        try
                        {
                            userStyle.DiagramStrokeThicknessSimpleMode = int.Parse(styleValue);
                        }
                        catch (FormatException)
                        {
                            MessageBox.Show("Value of 'DiagramStrokeThicknessSimpleMode' is not a number (Integer) -> ignored !",
                                "Error occurred !", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        break;
                    case "File1Color":
                        // File and marker colors pass through CheckColorNameLength before being
                        // stored.
                        userStyle.File1Color = CheckColorNameLength(styleValue);
                        break;
                    case "File2Color":
                        userStyle.File2Color = CheckColorNameLength(styleValue);
                        break;
                    case "File3Color":
                        userStyle.File3Color = CheckColorNameLength(styleValue);
                        break;
                    case "MarkerColor":
                        userStyle.MarkerColor = CheckColorNameLength(styleValue);
                        break;
                }
            }

            // The two background strings are compared exactly as written, so "White" and "white"
            // count as different.
            userStyle.DiagramSameColor = userStyle.MainBackgroundColor.Equals(userStyle.DiagramAxisAreaBackgroundColor);
            // When both gradient colors are present, the gradient wins and the solid plot
            // background flag is cleared even if the file set it. With only one of them, the solid
            // setting stays as parsed.
            if (multiColorTopSet && multiColorBottomSet)
            {
                userStyle.DiagramPlotAreaBackgroundMultiColorSpecified = true;
                userStyle.DiagramPlotAreaBackgroundSolidColorSpecified = false;
            }
            else
            {
                // set default values
                userStyle.DiagramPlotAreaBackgroundMultiColorSpecified = false;
            }

            return userStyle;
        }

        /// <summary>
        /// A nine-character value starting with '#' loses the two characters after '#', so
        /// "#FF112233" becomes "#112233". Every other value, including a seven-character "#112233",
        /// is returned unchanged.
        /// </summary>
        private string CheckColorNameLength(string colorName)
        {
            if (colorName.StartsWith("#") && colorName.Length == 9)
            {
                return "#" + colorName.Substring(3);
            }
            return colorName;
        }
    }
}
