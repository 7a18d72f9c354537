/*
 * Reorders the diagram blocks in the view model's setup lines and then applies the result. Each
 * block runs from a "Diagram type:" line to the next empty line, and a header containing "locked"
 * marks a locked block. While the setup control is visible, it gathers the setup lines and swaps
 * blocks until no locked header follows an unlocked one, so locked blocks end up first. It then
 * applies main and diagram settings with IsSetupOngoing raised only during those calls.
 */
using LogViewer.ViewModels;

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace LogViewer.Commands
  {
  internal class SortDiagramsCommand : ICommand
    {
    #region Private Members
    private readonly MainViewModel _viewModel;
    #endregion

    #region Constructors
    public SortDiagramsCommand(MainViewModel viewModel)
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
      // we only sort, if in setup mode
      if (_viewModel.SetupControlIsShown == Visibility.Collapsed)
        {
        return;
        }

      // Fills SetupInfo from the current state before sorting reads it.
      _viewModel.InvokeSetupInfoGettingDiagram();
      _viewModel.InvokeSetupInfoGettingMain();
      // Each pass moves one locked block ahead, and the loop ends once no locked header comes
      // after the first unlocked header.
      while (SomethingToSort())
        {
        SortDiagrams();
        }

      CoreViewModel.IsSetupOngoing = true;
      _viewModel.InvokeSetupInfoSettingMain();
      _viewModel.InvokeSetupInfoSettingDiagram();
      CoreViewModel.IsSetupOngoing = false;
      }

    // sorting locked diagrams at last positions
    private bool SomethingToSort()
      {
      // Returns true only when a locked header appears after the first unlocked header; locked
      // blocks that already come first need no work.
      bool someHeadersFound = false;
      bool needsSorting = false;
      foreach (string setupLine in _viewModel.SetupInfo)
        {
        if (!someHeadersFound)
          {
          if (setupLine.StartsWith("Diagram type:") && !setupLine.Contains("locked"))
            {
            someHeadersFound = true;
            }
          }
        else
          {
          if (setupLine.StartsWith("Diagram type:") && setupLine.Contains("locked"))
            {
            needsSorting = true;
            break;
            }
          }
        }

      if (!needsSorting)
        {
        return false;
        }

      return true;
      }

    /// <summary>
    /// Swaps the first unlocked block with the first locked block after it. Example: [M, U, u, "",
    /// L, l, "", R] becomes [M, L, l, "", U, u, "", R], so the separating empty lines stay in
    /// place.
    /// </summary>
    private void SortDiagrams()
      {
      List<string> setupList = _viewModel.SetupInfo;
      int position = -1;
      bool someHeadersFound = false;
      int posLockedStart = 0;
      int posLockedEnd = 0;
      int posNonLockedStart = 0;
      int posNonLockedEnd = 0;
      bool lockedHeaderFound = false;
      foreach (string setupLine in setupList)
        {
        position++;
        if (!someHeadersFound)
          {
          if (setupLine.StartsWith("Diagram type:") && !setupLine.Contains("locked"))
            {
            someHeadersFound = true;
            posNonLockedStart = position;
            }
          }
        else
          {
          // end reached
          if (posNonLockedEnd == 0 && string.IsNullOrEmpty(setupLine))
            {
            posNonLockedEnd = position;
            continue;
            }

          // A locked header seen after the first unlocked header becomes the start of the block to
          // move forward.
          if (setupLine.StartsWith("Diagram type:") && setupLine.Contains("locked"))
            {
            lockedHeaderFound = true;
            posLockedStart = position;
            continue;
            }
          }

        if (someHeadersFound && lockedHeaderFound && string.IsNullOrEmpty(setupLine))
          {
          posLockedEnd = position;
          break; // only one locked block provided
          }
        }

      // Rebuilds the list in five parts: lines before the unlocked block, the locked block, the
      // lines between the two blocks, the unlocked block, and everything after the locked block.
      List<string> setupInfoNew = new List<string>();
      for (int i = 0; i < posNonLockedStart; i++)
        {
        setupInfoNew.Add(setupList[i]);
        }

      for (int i = posLockedStart; i < posLockedEnd; i++)
        {
        setupInfoNew.Add(setupList[i]);
        }

      for (int i = posNonLockedEnd; i < posLockedStart; i++)
        {
        setupInfoNew.Add(setupList[i]);
        }

      for (int i = posNonLockedStart; i < posNonLockedEnd; i++)
        {
        setupInfoNew.Add(setupList[i]);
        }

      // application rest
      for (int i = posLockedEnd; i < setupList.Count; i++)
        {
        setupInfoNew.Add(setupList[i]);
        }

      // Replaces SetupInfo with a new list, so the next pass and the later apply calls see the new
      // order.
      _viewModel.SetupInfo = setupInfoNew;
      }
    #endregion
    }
  }
