/*
 * Asks which monitoring tool wrote the log. Each image and its button store their type and close
 * the window, and the choice is then read from SelectedLogFileType.
 */
using System;
using System.Windows;
using static LogViewer.ViewModels.CoreViewModel;

namespace LogViewer.Views
{
    public partial class SelectLogFileTypeWindow
    {
        public SelectLogFileTypeWindow(LogFileType logFileType)
        {
            InitializeComponent();
            SelectedLogFileType = logFileType;
        }

        public LogFileType SelectedLogFileType { get; private set; } = LogFileType.Undefined;

        private void OnButtonAfterburnerClick(object sender, RoutedEventArgs e)
        {
            SelectedLogFileType = LogFileType.Afterburner;
            Close();
        }

        private void OnButtonAidaClick(object sender, RoutedEventArgs e)
        {
            SelectedLogFileType = LogFileType.Aida;
            Close();
        }

        private void OnButtonHwInfoClick(object sender, RoutedEventArgs e)
        {
            SelectedLogFileType = LogFileType.HwInfo;
            Close();
        }

        private void OnButtonGpuzClick(object sender, RoutedEventArgs e)
        {
            SelectedLogFileType = LogFileType.Gpuz;
            Close();
        }

        /// <summary>
        /// If a type is already set when the window is activated, including one passed to the
        /// constructor, the window closes at once without asking again.
        /// </summary>
        private void OnWindowActivated(object sender, EventArgs e)
        {
            if (SelectedLogFileType != LogFileType.Undefined)
            {
                Close();
            }
        }
    }
}
