/*
 * Saves a screenshot of the application's screen area to an image file the user picks. Before the
 * save dialog opens, it turns on selfie mode and hides the main header. It copies the main
 * window's rectangle, or the whole virtual screen when maximized, converted from logical to
 * physical pixels. The image is saved in the format chosen in the dialog filter, and afterwards
 * only the settings this command changed are restored.
 */
using LogViewer.ViewModels;

using Microsoft.Win32;

using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Input;

namespace LogViewer.Commands
  {
  internal class SaveScreenshotCommand : ICommand
    {
    #region Private Members
    private readonly MainViewModel _viewModel;
    #endregion

    #region Constructors
    public SaveScreenshotCommand(MainViewModel viewModel)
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
      // Saves the prior states so the end of Execute undoes only what this command switched.
      bool isSelfieMode = _viewModel.IsSelfieMode;
      Visibility headerIsShown = _viewModel.MainHeaderIsShown;
      _viewModel.IsSelfieMode = true; // for better screenshots
      _viewModel.MainHeaderIsShown = Visibility.Collapsed;
      SaveFileDialog saveFileDialog = new SaveFileDialog
        {
        Title = "Save Screenshot - Enter Filename (without filetype extension like .png)",
        Filter = "PNG File|*.png|JPEG File|*.jpg|TIFF File|*.tif|Bitmap File|*.bmp"
        };

      if (saveFileDialog.ShowDialog() == true)
        {
        // The capture copies whatever is on screen at that moment, so the dialog must be gone
        // first; the same pause applies whatever format is chosen.
        Thread.Sleep(1000); // to have GUI to close dialog properly
        try
          {
          // must regard Windows properties, like notifications
          // -----------------------------------------------
          double offsetX;
          double offsetY;
          double sizeX;
          double sizeY;
          // The virtual screen bounds span all monitors, so a maximized capture includes every
          // display.
          if (Application.Current.MainWindow.WindowState == WindowState.Maximized)
            {
            offsetX = SystemParameters.VirtualScreenLeft;
            offsetY = SystemParameters.VirtualScreenTop;
            sizeX = SystemParameters.VirtualScreenWidth;
            sizeY = SystemParameters.VirtualScreenHeight;
            }
          else
            {
            offsetX = Application.Current.MainWindow.Left;
            offsetY = Application.Current.MainWindow.Top;
            sizeX = Application.Current.MainWindow.Width;
            sizeY = Application.Current.MainWindow.Height;
            // On Windows 10 and 11 the rectangle is narrowed by 7 units on the left and right and
            // by 7 at the bottom before scaling.
            string productName = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductName", null).ToString();
            if (productName.StartsWith("Windows 10") || productName.StartsWith("Windows 11"))
              {
              offsetX += 7;
              sizeX -= 14;
              sizeY -= 7;
              }
            }

          // Window positions are in 96-DPI logical units while CopyFromScreen works in physical
          // pixels. Example: at 144 DPI the factor is 1.5, so left 100 and width 800 become 150
          // and 1200.
          using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
            {
            double hDpi = g.DpiX;
            double vDpi = g.DpiY;
            if (hDpi != 96 || vDpi != 96)
              {
              // The physical pixels are different from logical pixels
              double hFactor = hDpi / 96;
              double vFactor = vDpi / 96;
              offsetX *= hFactor;
              offsetY *= vFactor;
              sizeX *= hFactor;
              sizeY *= vFactor;
              }
            }

          // -----------------------------------------------

          using (Bitmap bitmap = new Bitmap((int)sizeX, (int)sizeY)) // 'memory' for bitmap to store
            {
            using (Graphics graphics = Graphics.FromImage(bitmap))
              {
              // Copies the screen area starting at the computed offset into the bitmap's top-left
              // corner.
              graphics.CopyFromScreen((int)offsetX, (int)offsetY, 0, 0, bitmap.Size);
              ImageFormat imageFormat = ImageFormat.Png;
              // FilterIndex is 1-based and follows the order of the filter string; the format
              // depends only on this choice, whatever extension the typed name carries.
              switch (saveFileDialog.FilterIndex)
                {
                case 1:
                  imageFormat = ImageFormat.Png;
                  break;
                case 2:
                  imageFormat = ImageFormat.Jpeg;
                  break;
                case 3:
                  imageFormat = ImageFormat.Tiff;
                  break;
                case 4:
                  imageFormat = ImageFormat.Bmp;
                  break;
                }

              bitmap.Save(saveFileDialog.FileName, imageFormat);
              string fileName = new FileInfo(saveFileDialog.FileName).Name;
              MessageBox.Show("Screenshot '" + fileName + "' saved successfully !", "Information", MessageBoxButton.OK, MessageBoxImage.Asterisk);
              }
            }
          }
        catch (Exception ex)
          {
          MessageBox.Show(ex.Message, "Error occurred !", MessageBoxButton.OK, MessageBoxImage.Error);
          }
        }

      // restore state (better usability)
      if (!isSelfieMode)
        {
        _viewModel.IsSelfieMode = false;
        }

      if (headerIsShown == Visibility.Visible)
        {
        _viewModel.MainHeaderIsShown = Visibility.Visible;
        }
      }
    #endregion
    }
  }
