/*
 * Backs a warning dialog about the conflicts in an option's relationship. The static Get factory
 * flattens the relationship's child tree into the Conflicts list, builds the localized conflict
 * text, and decides between two modes: select mode, where the user must choose among the
 * conflicts, and confirm mode, where every conflict is accepted. In select mode, setting
 * SelectedConflict clears every mark, marks the chosen row and then marks the AND rows, and OK is
 * allowed only when enough rows are marked. On OK, DoOnOK receives either the marked rows' options
 * or every option node in the tree. The two display toggles push alternate names and attribute
 * visibility down to each conflict's view models.
 */
namespace EVVOTIA.V5.Core.UI.OptionViewer.Warning
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Collections.ObjectModel;
    using ErrorHandling;
    using EVVOTIA.V5.Core.Api.Interface;
    using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
    using EVVOTIA.V5.Shared.UI.Languages;
    using EVVOTIA.V5.Shared.UI.BaseVM.Command;

    /// <summary>
    /// The constructor is private, so instances come only from Get, which returns null when the
    /// vehicle description is empty or the option or relationship is missing.
    /// </summary>
    public class BuildViewModel : ViewBaseModel<ViewModel>
    {
        /// <summary>
        /// True when the user must pick conflicts instead of confirming them all. The context
        /// action sets it for XOR relationships that contain an OR row, without raising a change
        /// notice.
        /// </summary>
        private bool _isSelectAction;
        private bool _showAttributes;
        private bool _showAlternateOptionName;
        private string _vehDescription = string.Empty;
        private string _optionLabel = string.Empty;
        private string _conflictText = string.Empty;
        /// <summary>
        /// Starts as the option's own description in Get, and is replaced by the converter output
        /// when AdditionalOptionName is set. OptionLabel joins it to the code.
        /// </summary>
        private string _optionDescription = string.Empty;
        
        private IOption _option;
        private IOptionRelationship _optionRelationship;
        private BuildMode _buildMode;
        private RelationshipNodeViewModel _selectedConflict;
        private List<RelationshipNodeViewModel> _setAsideConflicts;
        private List<RelationshipNodeViewModel> _setAsideConflicts1;

        public bool AdditionalOptionName
        {
            get
            {
                return _showAlternateOptionName;
            }
            set
            {
                _showAlternateOptionName = value;
                // One converter is built per call with the new flag and reused below, so the main
                // option and every option detail use the same naming.
                var converter = new OptionDescriptionConverter();
                converter.UseAlternate = _showAlternateOptionName;
                _optionDescription = converter.GetDescription(_option);
                // Only OptionLabel is notified, since it reads the recomputed description.
                NotifyPropertyChanged("OptionLabel");

                // Rows without an option view model are skipped.
                Conflicts.Where(x => x.optionViewModel != null).ToList().ForEach(x => x.optionViewModel.ApplyAdditionalOptionName(_showAlternateOptionName));

                // Only rows whose detail is an option detail get their description rewritten.
                var optionDetails = from conflict in Conflicts where conflict.Detail is Option_DetailNodeViewModel select conflict.Detail as Option_DetailNodeViewModel;
                optionDetails.ToList().ForEach(x => x.Description = converter.GetDescription(x.Option));
            }
        }

        public bool ShowAttributes
        {
            get
            {
                return _showAttributes;
            }
            set
            {
                _showAttributes = value;
                // Attribute visibility goes to option view models and to comprise details alike,
                // matching the two kinds counted by AttributesAvailable.
                Conflicts.Where(x => x.optionViewModel != null).ToList().ForEach(x => x.optionViewModel.ShowAttributes(_showAttributes));
                List<RelationshipNodeViewModel> compriseOptionDetails = (from conflict in Conflicts where conflict.Detail is CompriseViewModel select conflict).ToList();
                foreach (RelationshipNodeViewModel compriseOptionDetail in compriseOptionDetails)
                {
                    CompriseViewModel viewModel = (CompriseViewModel)compriseOptionDetail.Detail;
                    viewModel.ShowAttributes = _showAttributes;
                }
            }
        }

        public bool AttributesAvailable
        {
            // The two counts are added, so one comprise detail alone, or one option with at least
            // one item value alone, is enough to return true.
            get { return ((from conflict in Conflicts where conflict.Detail is CompriseViewModel select conflict).Count() + (from conflict in Conflicts where (conflict.optionViewModel != null && conflict.optionViewModel.Option != null && conflict.optionViewModel.Option.ItemValues != null && conflict.optionViewModel.Option.ItemValues.Count() > 0) select conflict).Count()) > 0; }
        }
        public string Description
        {
            get
            {
                return this._vehDescription;
            }
        }

        public bool AdditionalOptionNamesAvailable
        {
            get
            {
                // Both the main option and at least one conflict's option must carry an item of
                // schema type 38601. If the main option has none, the conflicts are not checked.
                var isOptionWithAdditionalNames = (_option!=null && _option.ItemValues.Any(x=>(int)x.Item.SchemaType==38601));

                isOptionWithAdditionalNames = isOptionWithAdditionalNames && Conflicts.Any(x=> x.GetOption()!=null && x.GetOption().ItemValues.Any(itm=>(int)itm.Item.SchemaType==38601));

                return isOptionWithAdditionalNames;
            }
        }

        public string OptionLabel
        {
            get
            {
                // Code and description are joined by one space: code A1 with description Sunroof
                // gives "A1 Sunroof".
                return string.Format("{0} {1}", _option.Code, _optionDescription);
            }
        }

        public string ConflictText
        {
            get
            {
                return this._conflictText;
            }
        }

        /// <summary>
        /// Row order matters: the neighbour logic and GetMinSelectedeCount work by index, and the
        /// last row's detail type was cleared in PrepareConflicts.
        /// </summary>
        public List<RelationshipNodeViewModel> Conflicts { get; set; }
        public RelationshipNodeViewModel SelectedConflict
        {
            get
            {
                return _selectedConflict;
            }
            set
            {
                _selectedConflict = value;
                // A null value skips the reset, so the marks stay as they are. ClearSelection
                // resets them separately.
                if (_selectedConflict != null)
                {
                    ResetAllSelections();
                    _selectedConflict.IsSelectedForBuildUnbuild = true;
                    // Select followed by ToList only forces the side effect on every row; here it
                    // shows all icons again after the reset hid them.
                    Conflicts.Select(c =>
                    {
                        c.HideSelectUnselectIcon = false;
                        return c;
                    }).ToList();

                    SelectAnyDependentOptions(_selectedConflict);
                }
                NotifyPropertyChanged("SelectedConflict");
            }
        }

        private void ResetAllSelections()
        {
            Conflicts.Select(c =>
            {
                c.IsSelectedForBuildUnbuild = false;
                return c;
            }).ToList();

            Conflicts.Select(c =>
            {
                c.HideSelectUnselectIcon = true;
                return c;
            }).ToList();
        }

        /// <summary>
        /// The net effect, checked case by case: when the chosen row is not OR, every AND row ends
        /// up marked along with the chosen row, while OR rows and rows of any other type keep their
        /// current mark.
        /// </summary>
        private void SelectAnyDependentOptions(RelationshipNodeViewModel selectedConflict)
        {
            if (selectedConflict == null)
                return;

            // The first row is marked whenever it is AND, even when the chosen row is OR.
            Conflicts[0].IsSelectedForBuildUnbuild = Conflicts[0].NodeType == NodeType.AND || Conflicts[0].IsSelectedForBuildUnbuild;

            // Choosing an OR row marks only that row, plus the first-row rule above.
            if (selectedConflict.NodeType == NodeType.OR)
                return;


            // This is a single left-to-right pass. Each non-OR row marks an AND neighbour when the
            // row itself is marked, and marks itself when it is AND. Example: with types OR, AND,
            // AND and row 1 chosen, the result is false, true, true.
            for (int i = 0; i < Conflicts.Count; i++)
            {
                if (Conflicts[i].NodeType == NodeType.OR)
                    continue;

                // Index 0 only looks forward, when it has a next node, and the last index only
                // looks back, so no neighbour index goes outside the list.
                if (i == 0 && Conflicts.Count > 0)
                {
                    if (i + 1 < Conflicts.Count)
                        Conflicts[i + 1].IsSelectedForBuildUnbuild = Conflicts[i + 1].NodeType == NodeType.AND && Conflicts[i].IsSelectedForBuildUnbuild || Conflicts[i + 1].IsSelectedForBuildUnbuild;
                    Conflicts[i].IsSelectedForBuildUnbuild = Conflicts[i].NodeType == NodeType.AND || Conflicts[i].IsSelectedForBuildUnbuild;
                }
                else if (i == Conflicts.Count - 1)
                {
                    Conflicts[i - 1].IsSelectedForBuildUnbuild = Conflicts[i - 1].NodeType == NodeType.AND && Conflicts[i].IsSelectedForBuildUnbuild || Conflicts[i - 1].IsSelectedForBuildUnbuild;
                    Conflicts[i].IsSelectedForBuildUnbuild = Conflicts[i].NodeType == NodeType.AND || Conflicts[i].IsSelectedForBuildUnbuild;
                }
                else
                {
                    Conflicts[i + 1].IsSelectedForBuildUnbuild = Conflicts[i + 1].NodeType == NodeType.AND && Conflicts[i].IsSelectedForBuildUnbuild || Conflicts[i + 1].IsSelectedForBuildUnbuild;
                    Conflicts[i - 1].IsSelectedForBuildUnbuild = Conflicts[i - 1].NodeType == NodeType.AND && Conflicts[i].IsSelectedForBuildUnbuild || Conflicts[i - 1].IsSelectedForBuildUnbuild;
                    Conflicts[i].IsSelectedForBuildUnbuild = Conflicts[i].NodeType == NodeType.AND || Conflicts[i].IsSelectedForBuildUnbuild;
                }
            }
        }

        public ObservableCollection<List<RelationshipNodeViewModel>> ConflictsList { get; set; }

        public delegate void DoOnOKDelegate(List<IOption> option);
        /// <summary>
        /// Called by ExecuteOKCommand with the approved options before the base OK handling. If it
        /// is left null, OK only runs the base handling.
        /// </summary>
        public DoOnOKDelegate DoOnOK;

        public List<RelationshipNodeViewModel> SelectedConflicts
        {
            get
            {
                return _setAsideConflicts1;
            }
            set
            {
                _setAsideConflicts1 = value;
                NotifyPropertyChanged("SelectedConflicts");
            }

        }

        public bool IsSelectAction
        {
            get
            {
                return this._isSelectAction;
            }
            set
            {
                this._isSelectAction = value;
                this.NotifyPropertyChanged("IsSelectAction");
            }
        }
        private BuildViewModel()
        {
            // The command clears the chosen conflict and all marks.
            ClearCommand = new RelayCommand(() => ClearSelection());
        }

        public RelayCommand ClearCommand { get; set; }

        public static BuildViewModel Get(string vehicleDescription, IOption option, IOptionRelationship optionRelationship, BuildMode buildMode, bool alternateOptionNames, bool showAttributes)
        {
            if (string.IsNullOrEmpty(vehicleDescription) || option == null || optionRelationship == null)
                return null;

            // The object initializer reaches the private fields because Get is a member of the
            // class.
            BuildViewModel viewModel = new BuildViewModel { _vehDescription = vehicleDescription, _option = option, _optionRelationship = optionRelationship, _buildMode = buildMode, _optionDescription= option.Description };
            // Order matters: the context action looks for OR rows in Conflicts, so the list must
            // exist before it runs.
            viewModel.PrepareConflicts();
            viewModel.SetConflictContext();

            // No conflict is chosen yet, so in select mode this is false and every row starts
            // unmarked with its icon hidden. Otherwise every row starts marked with its icon
            // shown, so all conflicts are accepted.
            bool bSetReset = viewModel.CanExecuteOkCommand(null);
            viewModel.Conflicts.Select(c => { c.IsSelectedForBuildUnbuild = bSetReset; return c; }).ToList();
            viewModel.Conflicts.Select(c => { c.HideSelectUnselectIcon = !bSetReset; return c; }).ToList();

            // The setters run only for true, since both fields already default to false.
            if (alternateOptionNames)
            {
                viewModel.AdditionalOptionName = alternateOptionNames;
            }
            if (showAttributes)
            {
                viewModel.ShowAttributes = showAttributes;
            }

            return viewModel;
        }

        public override void ExecuteOKCommand(object parameter)
        {
            if (DoOnOK != null)
            {
                DoOnOK(GetApprovedOptions());
            }

            base.ExecuteOKCommand(parameter);
        }

        public override bool CanExecuteOkCommand(object parameter)
        {
            // Outside select mode OK is always allowed.
            return !IsSelectAction || RequiredOptionsSelected();
        }

        /// <summary>
        /// Example: with a minimum of 2 and rows 1 and 3 marked, this passes. With no chosen
        /// conflict it fails whatever the marks are.
        /// </summary>
        private bool RequiredOptionsSelected()
        {
            if (Conflicts == null || SelectedConflict == null)
                return false;

            if (GetMinSelectedeCount() <= Conflicts.ToList().Where(c => c.IsSelectedForBuildUnbuild).Count())
                return true;

            return false;
        }

        /// <summary>
        /// Counts how many rows must be marked. Each AND row counts as 1, each run of consecutive
        /// OR rows counts as 1, and the first AND after an OR run is not counted. Example: AND, OR,
        /// OR, AND, AND, X gives 1 + 1 + 0 + 1 = 3.
        /// </summary>
        private int GetMinSelectedeCount()
        {
            int count = 0;
            bool skipNextAND = false;
            // The last row is excluded from the count. Rows whose type is neither AND nor OR add
            // nothing.
            for (int i = 0; i < Conflicts.Count-1; i++)
            {
                switch (Conflicts[i].NodeType)
                {
                    case NodeType.AND:
                        {
                            if (skipNextAND)
                                skipNextAND = false;
                            else
                                count++;
                            
                            break;
                        }
                    case NodeType.OR:
                        {
                            if (!skipNextAND)
                            {
                                skipNextAND = true;
                                count++;
                            }
                            break;
                        }     
                }

            }

            return count;
        }

        private void ClearSelection()
        {
            // Clearing SelectedConflict first does not touch the marks, so the reset after it is
            // needed to unmark the rows and hide the icons.
            SelectedConflict = null;
            ResetAllSelections();
        }

        private Action CreateContextAction()
        {
            Action action = new Action(() =>
            {
                // The key is "KeyOptionConflict" followed by the build mode name and the
                // relationship type name, plus "Select" when select mode applies.
                var contextString = "KeyOptionConflict" + _buildMode.ToString() + _optionRelationship.RelationshipType.ToString();
                if (_optionRelationship.RelationshipType == RelationshipType.XOR && IsMultipleORsTheConflict())
                {
                    _isSelectAction = true;
                    contextString += "Select";
                }
                var localizedString = LanguageManager.GetLanguageString(contextString);
                // A null or empty lookup falls back to the unknown-conflict text.
                if (localizedString != null && localizedString != string.Empty)
                {
                    _conflictText = localizedString;
                }
                else
                {
                    _conflictText = LanguageManager.GetLanguageString("KeyOptionConflictUnknown");
                }
            });

            return action;
        }
        private bool IsNewPriceTheConflict()
        {
            // Only direct children are checked, not the whole tree.
            return _optionRelationship.Children.Any(r => r is IRelationshipNewPriceNode);
        }

        private bool IsMultipleORsTheConflict()
        {
            return Conflicts.Any(c => c.NodeType == NodeType.OR);
        }

        private bool AreMultipleRelationsInConflict()
        {
            return Conflicts.Count > 1;
        }

        private bool IsOneRelationInConflict()
        {
            return Conflicts.Count == 1;
        }
  
        /// <summary>
        /// Leaves the same state that Get gives in select mode: the given text, select mode on, and
        /// all rows unmarked with hidden icons.
        /// </summary>
        private void MarkAsSelectionRequired(string conflictText)
        {
            _conflictText = conflictText;
            _isSelectAction = true;
            Conflicts.Select(c => { c.IsSelectedForBuildUnbuild = false; return c; }).ToList();
            Conflicts.Select(c => { c.HideSelectUnselectIcon = true; return c; }).ToList();
        }

        private void PrepareConflicts()
        {
            // Each node of the child tree becomes one row in flattened order, and the last row's
            // detail type is then cleared.
            Conflicts = RelationViewModel.FlatteningBinaryTree(_optionRelationship.Children, node => new RelationshipNodeViewModel(node));

            ClearLastNodeType();
        }

        /// <summary>
        /// Acts only when every row is on branch 0 and at least one row is OR. It then moves the
        /// AND rows into _setAsideConflicts and removes them from Conflicts.
        /// </summary>
        private void SetAside_AndConflicts_MixedWith_OrConflicts()
        {
            if (!Conflicts.All(c => c.Branch == 0)) return;

            if (!Conflicts.Any(c => c.NodeType.HasValue && c.NodeType.Value == NodeType.OR)) return;

            _setAsideConflicts = Conflicts.Where(c => c.NodeType.HasValue && c.NodeType.Value == NodeType.AND).ToList();
            Conflicts.RemoveAll(c => c.NodeType.HasValue && c.NodeType.Value == NodeType.AND);

        }

        private void ClearFirstNodeType()
        {
            if (Conflicts.Count > 0 && Conflicts[0].Detail != null)
            {
                Conflicts[0].Detail.ClearType();
            }
        }

        private void ClearLastNodeType()
        {
            if (Conflicts.Count > 0 && Conflicts[Conflicts.Count - 1].Detail != null)
            {
                Conflicts[Conflicts.Count - 1].Detail.ClearType();
            }
        }

        private void SetConflictContext()
        {
            // If building the text throws, the second delegate logs the mode, option type and
            // relationship type, and shows a generic build warning text instead.
            ExecuteSafely.Catch(() =>
            {
                Action action= CreateContextAction();
                action();
            }, () =>
                {
                    Log.ErrorFormat("Build Warning - Exception conflict: build mode {0} - type {1} - Relation {2}", _buildMode, _option.Type, _optionRelationship.RelationshipType);
                    _conflictText = LanguageManager.GetLanguageString("KeyOptionBuildWarning040");
                });
        }

        private List<IOption> GetApprovedOptions()
        {
            // Select mode returns only the marked rows' options. Otherwise the whole tree is
            // flattened again.
            if (_isSelectAction)
            {
                return GetSelectedConflict_WithSetAsideOnes();
            }

            // Option nodes map to their option, and every other node maps to null.
            return RelationViewModel.FlatteningBinaryTree(_optionRelationship.Children, node =>
                {
                    if (node is IRelationshipOptionNode)
                    {
                        return (node as IRelationshipOptionNode).Option;
                    }
                    return null;
                });
        }

        private List<IOption> GetSelectedConflict_WithSetAsideOnes()
        {
            var approvedOptions = new List<IOption>();
            // Options are collected in row order from each marked row's GetOption.
            approvedOptions.AddRange(Conflicts.Where(c => c.IsSelectedForBuildUnbuild).Select(selectedconf => selectedconf.GetOption()));

            return approvedOptions;
        }
    }
}
