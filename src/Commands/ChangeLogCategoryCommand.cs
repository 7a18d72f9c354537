/*
 * Works out, for each visible diagram slot, how far its selected log category moves when the user
 * steps categories up or down. It stores that offset through
 * CoreViewModel.SetDiagramChangeAllValue and then raises the increasing or decreasing event on the
 * main view model. Slots 1 to 12 index the static CoreViewModel lists, and DiagramIsVisible
 * decides which slots count for the current diagram count and column mode. Execute makes two
 * passes: the first gathers distinct categories, distinct chart mode types and the min and max
 * category of unlocked diagrams, and the second walks the slots in the step direction and assigns
 * offsets. HandleSetAllValue hands out new offsets from a running counter, and
 * CheckNewLogCategoryForLockedCategories pushes that counter past categories already held by
 * locked diagrams.
 */
using LogViewer.ViewModels;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace LogViewer.Commands
{
    public class ChangeLogCategoryCommand : ICommand
    {
        private readonly MainViewModel _viewModel;

        public ChangeLogCategoryCommand(MainViewModel viewModel)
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
            string direction = parameter as string;
            // Only the exact string "increase" steps upward; any other non-empty string steps
            // downward, and null or empty does nothing.
            if (string.IsNullOrEmpty(direction))
            {
                return;
            }

            bool increasing = direction.Equals("increase");

            // Nothing is changed and no event is raised while the setup control is collapsed.
            if (_viewModel.SetupControlIsShown == Visibility.Collapsed)
            {
                return;
            }

            // collect needed parameters
            int nrOfDiagrams = _viewModel.NrOfDiagrams;
            bool isTwoColumns = _viewModel.IsTwoColumns;

            // reset setAllValuesNr
            for (int pos = 1; pos <= 12; pos++)
            {
                // Every slot's offset is cleared first, visible or not, so hidden diagrams, locked
                // diagrams and diagrams the passes below skip all keep 0.
                CoreViewModel.SetDiagramChangeAllValue(pos, 0);
            }

            Dictionary<int, int> logCategories = new Dictionary<int, int>();
            Dictionary<CoreViewModel.ChartModeType, int> chartModeTypeCats = new Dictionary<CoreViewModel.ChartModeType, int>();
            // 1000 and 0 act as starting values for min and max; if every visible diagram is
            // locked, they stay unchanged.
            int logCategorySelectedMin = 1000;
            int logCategorySelectedMax = 0;
            for (int pos = 1; pos <= 12; pos++)
            {
                if (!DiagramIsVisible(nrOfDiagrams, isTwoColumns, pos))
                {
                    continue;
                }

                int category = CoreViewModel.ListDiagramLogCategoriesSelected[pos];

                if (!logCategories.ContainsKey(category))
                {
                    logCategories.Add(category, 0);
                }

                if (!chartModeTypeCats.ContainsKey(CoreViewModel.ListDiagramChartModeTypes[pos]))
                {
                    chartModeTypeCats.Add(CoreViewModel.ListDiagramChartModeTypes[pos], 0);
                }

                if (!CoreViewModel.ListLockedDiagrams[pos])
                {
                    if (category < logCategorySelectedMin)
                    {
                        logCategorySelectedMin = category;
                    }
                    if (category > logCategorySelectedMax)
                    {
                        logCategorySelectedMax = category;
                    }
                }
            }

            // A setup counts as unique when all visible diagrams show the same category. The
            // layouts below are excluded: a single diagram, or a layout where every visible
            // diagram has its own chart mode type.
            bool isUniqueSetup = logCategories.Count < 2;
            if (isUniqueSetup && nrOfDiagrams == 1 && !isTwoColumns)
            {
                isUniqueSetup = false;
            }
            if (isUniqueSetup && nrOfDiagrams == 2 && !isTwoColumns && chartModeTypeCats.Count == 2)
            {
                isUniqueSetup = false;
            }
            if (isUniqueSetup && nrOfDiagrams == 3 && !isTwoColumns && chartModeTypeCats.Count == 3)
            {
                isUniqueSetup = false;
            }
            if (isUniqueSetup && nrOfDiagrams == 1 && isTwoColumns && chartModeTypeCats.Count == 2)
            {
                isUniqueSetup = false;
            }

            // In a unique setup the counter starts at -1, so the first HandleSetAllValue call
            // raises it to 0. For example, if all diagrams show category 3, the first one gets
            // offset 0 and the next new offset is 1.
            int nrOfChange = 0;
            if (isUniqueSetup)
            {
                nrOfChange = -1;
            }

            logCategories.Clear();
            // The second pass runs from 1 to 12 when increasing and from 12 to 1 when decreasing,
            // so "earlier" below means earlier in the step direction.
            for (int pos = increasing ? 1 : 12; increasing ? pos <= 12 : pos >= 1; pos = increasing ? pos + 1 : pos - 1)
            {
                if (!DiagramIsVisible(nrOfDiagrams, isTwoColumns, pos))
                {
                    continue;
                }

                int category = CoreViewModel.ListDiagramLogCategoriesSelected[pos];

                // A category is registered on its first visible slot even when that diagram is
                // locked. Later unlocked diagrams with the same category are then decided by the
                // state switch, while the first unlocked one gets a fresh offset.
                if (!logCategories.ContainsKey(category))
                {
                    logCategories.Add(category, 0);

                    if (CoreViewModel.ListLockedDiagrams[pos])
                    {
                        continue;
                    }

                    nrOfChange = HandleSetAllValue(increasing, nrOfDiagrams, isTwoColumns, logCategorySelectedMin, logCategorySelectedMax, 
                        pos, category, nrOfChange);
                    continue;
                }

                if (CoreViewModel.ListLockedDiagrams[pos])
                {
                    continue;
                }

                bool foundSameCategorySameChartModeType = false;
                bool foundSameCategoryDifferentChartModeType = false;
                int posOfFound = 0;

                // Scans only the slots already passed in this direction; posOfFound keeps the last
                // such slot whose category matches but whose chart mode type differs.
                for (int posTo = increasing ? 1 : 12; increasing ? posTo < pos : posTo > pos; posTo = increasing ? posTo + 1 : posTo - 1)
                {
                    if (!DiagramIsVisible(nrOfDiagrams, isTwoColumns, posTo))
                    {
                        continue;
                    }

                    if (CoreViewModel.ListDiagramLogCategoriesSelected[posTo] == category && 
                        CoreViewModel.ListDiagramChartModeTypes[posTo] == CoreViewModel.ListDiagramChartModeTypes[pos])
                    {
                        foundSameCategorySameChartModeType = true;
                    }
                    if (CoreViewModel.ListDiagramLogCategoriesSelected[posTo] == category && 
                        CoreViewModel.ListDiagramChartModeTypes[posTo] != CoreViewModel.ListDiagramChartModeTypes[pos])
                    {
                        foundSameCategoryDifferentChartModeType = true;
                        posOfFound = posTo;
                    }
                }

                // state packs three flags: 4 for a unique setup, 2 for an earlier same-category
                // diagram with another chart mode type, and 1 for one with the same type. For
                // example, a unique setup with both kinds found gives 7.
                int state = 0;
                if (isUniqueSetup)
                {
                    state += 4;
                }
                if (foundSameCategoryDifferentChartModeType)
                {
                    state += 2;
                }
                if (foundSameCategorySameChartModeType)
                {
                    state += 1;
                }
                switch (state)
                {
                    // States 0 and 4, which have no case of their own, leave the offset at 0.
                    case 0:
                        break;
                    // A same-type duplicate gets its own new offset; this covers same-type only,
                    // both kinds in a non-unique setup, and same-type in a unique setup.
                    case 1:
                    case 3:
                    case 5:
                        nrOfChange = HandleSetAllValue(increasing, nrOfDiagrams, isTwoColumns, logCategorySelectedMin, logCategorySelectedMax,
                            pos, category, nrOfChange);
                        break;
                    // With only other-type matches, the diagram copies the offset of that diagram,
                    // so both get the same offset.
                    case 2:
                    case 6:
                        CoreViewModel.SetDiagramChangeAllValue(pos, CoreViewModel.ListDiagramChangeAllChange[posOfFound]);
                        break;
                    // In two-column mode the diagram copies the offset of the slot six positions
                    // across in the other column, but only when that slot has the same category
                    // and a different chart mode type; otherwise its offset stays 0. In one column
                    // it gets a new offset as in state 1.
                    case 7:
                        if (isTwoColumns)
                        {
                            // handle special setups of two columns mode
                            if (increasing)
                            {
                                if (pos > 6)
                                {
                                    if (category == CoreViewModel.ListDiagramLogCategoriesSelected[pos - 6] &&
                                        CoreViewModel.ListDiagramChartModeTypes[pos] != CoreViewModel.ListDiagramChartModeTypes[pos - 6])
                                    {
                                        CoreViewModel.SetDiagramChangeAllValue(pos, CoreViewModel.ListDiagramChangeAllChange[pos - 6]);
                                    }
                                }
                            }
                            else
                            {
                                if (pos < 7)
                                {
                                    if (category == CoreViewModel.ListDiagramLogCategoriesSelected[pos + 6] &&
                                        CoreViewModel.ListDiagramChartModeTypes[pos] != CoreViewModel.ListDiagramChartModeTypes[pos + 6])
                                    {
                                        CoreViewModel.SetDiagramChangeAllValue(pos, CoreViewModel.ListDiagramChangeAllChange[pos + 6]);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // default setup
                            nrOfChange = HandleSetAllValue(increasing, nrOfDiagrams, isTwoColumns, logCategorySelectedMin, logCategorySelectedMax,
                                pos, category, nrOfChange);
                        }
                        break;

                }
            }

            // last step: last selection
            if (increasing)
            {
                // Raised only after every offset has been stored.
                _viewModel.InvokeLogCategorySelectedIncreasing(new EventArgs());
            }
            else
            {
                _viewModel.InvokeLogCategorySelectedDecreasing(new EventArgs());
            }
        }

        /// <summary>
        /// Returns the advanced counter and stores the distance from the diagram's category to the
        /// target, positive in both directions. Increasing example: max 5, category 3, counter 0
        /// becomes 1, target 6; with no locked diagram on 6 the offset is 5 - 3 + 1 = 3. Decreasing
        /// example: min 2, category 4, counter 1 gives 4 - 2 + 1 = 3, reaching 1.
        /// </summary>
        private int HandleSetAllValue(bool isIncrease, int nrOfDiagrams, bool isTwoColumns, int logCategorySelectedMin, int logCategorySelectedMax, 
            int pos, int logCategorySelectedPos, int nrOfChange)
        {
            nrOfChange++;

            if (isIncrease)
            {
                nrOfChange = CheckNewLogCategoryForLockedCategories(isIncrease, nrOfDiagrams, isTwoColumns, nrOfChange, logCategorySelectedMax + nrOfChange);
                CoreViewModel.SetDiagramChangeAllValue(pos, logCategorySelectedMax - logCategorySelectedPos + nrOfChange);
            }
            else
            {
                nrOfChange = CheckNewLogCategoryForLockedCategories(isIncrease, nrOfDiagrams, isTwoColumns, nrOfChange, logCategorySelectedMin - nrOfChange);
                CoreViewModel.SetDiagramChangeAllValue(pos, logCategorySelectedPos - logCategorySelectedMin + nrOfChange);
            }

            return nrOfChange;
        }

        /// <summary>
        /// Slots 1 to 6 form the first column and 7 to 12 the second. For example, three diagrams
        /// show slots 1-3 and 7-9 in two columns, and only slots 1-3 in one column.
        /// </summary>
        private bool DiagramIsVisible(int nrOfDiagrams, bool isTwoColumns, int pos)
        {
            if (!isTwoColumns && pos > nrOfDiagrams)
            {
                return false;
            }

            if (isTwoColumns && pos > nrOfDiagrams && pos < 7)
            {
                return false;
            }

            if (isTwoColumns && pos > nrOfDiagrams + 6)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each visible locked diagram that already shows the target adds one to the counter and
        /// moves the target one step in the direction, wrapping between 0 and LogCategories.Count -
        /// 1; the new target is then checked recursively. The target passed in is not wrapped.
        /// nrOfCategoriesChecked ends the recursion after LogCategories.Count targets.
        /// </summary>
        private int CheckNewLogCategoryForLockedCategories(bool isIncrease, int nrOfDiagrams, bool isTwoColumns, int nrOfChange, int logCategoryToCheck, int nrOfCategoriesChecked = 1)
        {
            for (int posTo = 1; posTo <= 12; posTo++)
            {
                if (!DiagramIsVisible(nrOfDiagrams, isTwoColumns, posTo))
                {
                    continue;
                }

                if (CoreViewModel.ListLockedDiagrams[posTo] && CoreViewModel.ListDiagramLogCategoriesSelected[posTo] == logCategoryToCheck &&
                    nrOfCategoriesChecked < _viewModel.LogCategories.Count)
                {
                    nrOfChange++;
                    if (isIncrease)
                    {
                        if (logCategoryToCheck < _viewModel.LogCategories.Count - 1)
                        {
                            logCategoryToCheck++;
                        }
                        else
                        {
                            logCategoryToCheck = 0;
                        }
                    }
                    else
                    {
                        if (logCategoryToCheck > 0)
                        {
                            logCategoryToCheck--;
                        }
                        else
                        {
                            logCategoryToCheck = _viewModel.LogCategories.Count - 1;
                        }
                    }
                    nrOfChange = CheckNewLogCategoryForLockedCategories(isIncrease, nrOfDiagrams, isTwoColumns, nrOfChange, logCategoryToCheck, nrOfCategoriesChecked + 1);
                    // One match per target is enough, because the recursive call already handles
                    // the next target.
                    break;
                }
            }
            return nrOfChange;
        }

    }
}
