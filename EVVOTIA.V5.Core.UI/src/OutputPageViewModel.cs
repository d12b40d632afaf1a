/*
 * Backs the output options tab, passing each bound property through to the output settings model
 * and raising change notices from its setters. The constructor captures the subject group, Excel
 * flag, database details and optional session in commands that open the My Make and Model, Styles,
 * Report Tab Colours and default sort order dialogs. It then calls Load, so the model's settings
 * are read before the view binds. The sort order command turns the dialog's choices into one
 * comma-separated string and stores it in both the user and system settings. A small converter
 * maps a bound value to a radio button's checked state and back.
 */
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Core.UI.ControlPanel.Model.Classes;
using EVVOTIA.V5.Core.UI.ControlPanel.Model.Interface;
using EVVOTIA.V5.Core.UI.ControlPanel.View;
using EVVOTIA.V5.Core.UI.ControlPanel.ViewModel;
using EVVOTIA.V5.Shared.Model;
using EVVOTIA.V5.Shared.Settings;
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.Languages;
using EVVOTIA.V5.Shared.UI.Styles;
using System;
using System.Collections.Generic;
using System.Windows;

namespace EVVOTIA.V5.Core.UI
{
    /// <summary>
    /// This class just holds a reference to the OutputSettings report model.
    /// The corresponding view just then binds its controls to the properties of the model.
    /// </summary>
    public class OutputPageViewModel : TabPageViewModel
    {
        /// <summary>
        /// Every bound property below reads from and writes to this model. The constructor's
        /// OutputSettings argument is held here through its interface.
        /// </summary>
        private IOutputSettings _outputSett;
        private string _dbName;
        private DatabaseType _databaseType;
        /// <summary>
        /// Optional. When null, the sort order command returns before its dialog opens.
        /// </summary>
        private ISession _session;
        /// <summary>
        /// Constructor.
        /// </summary>
        public OutputPageViewModel(string headerKey, OutputSettings outputSett, ISubjectGroup subjgrp,
            bool excelRunning, string DBName, DatabaseType databaseType, ISession session = null)
        {
            _header = headerKey;
            // The tab is enabled only when a subject group was supplied.
            _isEnabled = subjgrp != null;
            _outputSett = outputSett;
            _dbName = DBName;
            _databaseType = databaseType;
            _session = session;

            // The command parameter is expected to be the owning window. If it is not a Window,
            // the cast yields null and the dialog is shown without that owner.
            this.ShowEditMyMakeModel = new DelegateCommand((browser) =>
           {
               var oWin = browser as Window;
               // A new model and settings provider are built each time the command runs, so
               // nothing is reused between openings of the dialog.
               var viewModel = new OutputMyMakeAndModelViewModel(new MyMakeModel(new EVVOTIASettingsProvider(), subjgrp, excelRunning, DBName, databaseType));
               StylesManager.Show<OutputMyMakeAndModelViewModel, Output_MyMakeAndModel>(oWin, viewModel, true);
           }, (browser) =>
           {
               // Can-execute always returns true, so the button bound to this command stays
               // enabled. The same holds for the other commands in this constructor.
               return true;
           });

            this.ShowEditStyles = new DelegateCommand((browser) =>
            {
                var oWin = browser as Window;
                var viewModel = new OutputEditStylesViewModel(new StylesSettings(new EVVOTIASettingsProvider()));
                StylesManager.Show<OutputEditStylesViewModel, Output_EditStyles>(oWin, viewModel, true);
            }, (browser) =>
            {
                return true;
            });

            this.ShowEditReportTabColours = new DelegateCommand((browser) =>
            {
                var oWin = browser as Window;
                var viewModel = new OutputEditReportViewModel(new ReportTabColour(new EVVOTIASettingsProvider(), excelRunning));
                StylesManager.Show<OutputEditReportViewModel, Output_EditReport>(oWin, viewModel, true);
            }, (browser) =>
            {
                return true;
            });


            #region Output Sorting options
            #region

            this.ShowSortOrderDialog = new DelegateCommand((browser) =>
            {
                // isSpecs holds the negation of AreYouASpecsDatabase for the database type
                // captured at construction. It is passed to the session when fetching the sort
                // options, sets whether the unique option is enabled, and picks which settings key
                // is written.
                var isSpecs = !ControlPanelViewModel.AreYouASpecsDatabase(_databaseType);

                var oWin = browser as Window;                
                // Without a session there is no current query to build the sort selections from,
                // so the command does nothing.
                if (_session == null) return;
                // This same list object is handed to the dialog and read again after the dialog
                // closes. The saved string therefore reflects whatever state the dialog leaves in
                // it.
                var list = _session.GetDefaultSortOrderSelections(session.GetCurrentQuery(), subjgrp, isSpecs);
                var viewModel = new QuerySortOrderViewModel(list);
                //Setup unique option state
                viewModel.IsUniqueEnabled = !isSpecs;
                viewModel.Title = LanguageManager.GetLanguageString("KeyQueryDefaultSortOrder"); //Set New title for existing Query Order Dialog
                // Show's result tells whether the dialog finished. Settings are written only when
                // it returns true.
                var finished = StylesManager.Show<QuerySortOrderViewModel, QuerySortOrder>(oWin, viewModel, true);

                if (finished) 
                { 
                    var orderString = ""; 
                    int index = 0;
                    // Each item adds four fields: key Id, the SortOrder enum as an integer, the
                    // priority, and its position in the list. For example, items with Ids 12 and
                    // 7, orders 1 and 0 and priorities 2 and 1 give "12,1,2,0,7,0,1,1," before
                    // trimming.
                    foreach (var item in list.ToEnumerable()) 
                    { 
                        orderString +=
                        string.Format("{0},{1},{2},{3}," , 
                        item.Key.Id.ToString(), 
                        ((int)item.Value.SortOrder).ToString(),
                        item.Value.SortOrderPriority.ToString(),
                        (index++ ).ToString()); 
                    } 
                    // Strips the trailing comma left by the loop. An empty list leaves the string
                    // empty, and that empty string is still written to both stores.
                    if (orderString.Length > 0 && orderString[orderString.Length - 1] == ',') 
                    { 
                        orderString = orderString.Substring(0, orderString.Length - 1); 
                    } 
                    
                    var provider = new EVVOTIASettingsProvider();
                    
                    // The same string is written to both user and system settings, so each
                    // store holds the same order.
                    if (!isSpecs) 
                    { 
                        provider.Set(SourceSettings.User, "OUTPUT", "SPECSDEFAULTSORTORDER", orderString); 
                        provider.Set(SourceSettings.System, "OUTPUT", "SPECSDEFAULTSORTORDER", orderString); 
                    } 
                    else 
                    { 
                        provider.Set(SourceSettings.User, "OUTPUT", "VOLUMESDEFAULTSORTORDER", orderString); 
                        provider.Set(SourceSettings.System, "OUTPUT", "VOLUMESDEFAULTSORTORDER", orderString); 
                    } 
                }
            }, (browser) =>
            {
                return true;
            });
            #endregion




            #endregion
            // Load runs after the commands are assigned so the model's settings are in place
            // before any bound property reads them. Its bool result is ignored here.
            this.Load();
        }


        public DelegateCommand ShowEditMyMakeModel { get; set; }

        public DelegateCommand ShowEditStyles { get; set; }

        public DelegateCommand ShowEditReportTabColours { get; set; }

        public DelegateCommand ShowSortOrderDialog {get;set;}
        
        #region Public properties bound to Form - language

        //Tab text
        public override string Header
        {
            get
            {
                // The key is looked up on every read, so the tab text follows the current language
                // each time the view asks for it.
                return LanguageManager.GetLanguageString(_header);
            }
        }

        public override bool TabEnabled
        {
            get
            {
                return _isEnabled;
            }
        }

        #endregion

        public List<string> OrientationValues
        {
            get
            {
                return _outputSett.GetOrientations;
            }
        }

        public List<string> DataOutputItemDescValues
        {
            get
            {
                return _outputSett.GetListOfDataOutput;
            }
        }

        public string SelectedOrientation
        {
            get
            {
                return _outputSett.OrientationDesc;
            }
            set
            {
                // Besides its own name, this setter raises notices for the data output and label
                // properties, so bound controls re-read them after the orientation changes.
                _outputSett.OrientationDesc = value;
                OnPropertyChanged("SelectedOrientation");
                OnPropertyChanged("SelectedDataOutputDesc");
                OnPropertyChanged("SelectedItemDescnsDesc");
                OnPropertyChanged("DataOutputLabelDesc");
                OnPropertyChanged("ItemDataOutputLabelDesc");
            }
        }
        
        
        public string SelectedDataOutputDesc
        {
            get
            {
                return _outputSett.DataOutputDesc;
            }
            set
            {
                _outputSett.DataOutputDesc = value;
                OnPropertyChanged("SelectedDataOutputDesc");
            }
        }
        public string SelectedItemDescnsDesc
        {
            get
            {
                return _outputSett.ItemDescnsDesc;
            }
            set
            {
                _outputSett.ItemDescnsDesc = value;
                OnPropertyChanged("ItemDescnsDesc");
            }
        }

        public string DataOutputLabelDesc
        {
            get
            {
                return _outputSett.DataOutputLabelDesc;
            }
        }
        public string ItemDataOutputLabelDesc
        {
            get
            {
                return _outputSett.ItemDataOutputLabelDesc;
            }
        }

        public RefreshChoice RefreshChoice
        {
            get
            {
                return _outputSett.RefreshChoice;
            }
            set
            {
                _outputSett.RefreshChoice = value;
                OnPropertyChanged("RefreshChoice");
            }
        }

        public bool RetainBuiltOptionAfterRefreshInReplaceMode
        {
            get
            {
                return _outputSett.RetainBuiltOptionAfterRefreshInReplaceMode;
            }
            set
            {
                _outputSett.RetainBuiltOptionAfterRefreshInReplaceMode = value;
                OnPropertyChanged("RetainBuiltOptionAfterRefreshInReplaceMode");
            }
        }

        public bool CreateARefreshHistory
        {
            get
            {
                return _outputSett.CreateARefreshHistory;
            }
            set
            {
                _outputSett.CreateARefreshHistory = value;
                OnPropertyChanged("CreateARefreshHistory");
            }
        }


        public bool UpdateStylesInOldWorkbook
        {
            get
            {
                return _outputSett.UpdateStylesInOldWorkbook;
            }
            set
            {
                _outputSett.UpdateStylesInOldWorkbook = value;
                OnPropertyChanged("UpdateStylesInOldWorkbook");
            }
        }


        public bool ShowMeWhereVehiclesAreSimilar
        {
            get
            {
                return _outputSett.ShowMeWhereVehiclesAreSimilar;
            }
            set
            {
                _outputSett.ShowMeWhereVehiclesAreSimilar = value;
                OnPropertyChanged("ShowMeWhereVehiclesAreSimilar");
            }
        }

        /// <summary>
        /// The getter turns the stored single character into a one-character string. The setter
        /// keeps only the first character of the value, so ";," stores ';', and it needs a
        /// non-empty string to index.
        /// </summary>
        public string CompareCharacter
        {
            get
            {
                return _outputSett.CompareCharacter.ToString();
            }
            set
            {
                _outputSett.CompareCharacter = value[0];
                OnPropertyChanged("CompareCharacter");
            }
        }

        /// <summary>
        /// Uses the same single-character rule as CompareCharacter.
        /// </summary>
        public string SeparatorCharacter
        {
            get
            {
                return _outputSett.SeparatorCharacter.ToString();
            }
            set
            {
                _outputSett.SeparatorCharacter = value[0];
                OnPropertyChanged("SeparatorCharacter");
            }
        }

        /// <summary>
        /// Uses the same single-character rule as CompareCharacter.
        /// </summary>
        public string KeyAttributeSeparatorCharacter
        {
            get
            {
                return _outputSett.KeyAttributeSeparatorCharacter.ToString();
            }
            set
            {
                _outputSett.KeyAttributeSeparatorCharacter = value[0];
                OnPropertyChanged("KeyAttributeSeparatorCharacter");
            }
        }

        public bool HighlightDiffInVehicles
        {
            get
            {
                return _outputSett.HighlightDiffInVehicles;
            }
            set
            {
                _outputSett.HighlightDiffInVehicles = value;
                OnPropertyChanged("HighlightDiffInVehicles");
            }
        }

        /// <summary>
        /// Read-only pass-through; no change notice is raised for it from this view model.
        /// </summary>
        public bool SetControls
        {
            get
            {
                return _outputSett.SetControls;
            }
        }

        public bool MergeAttributes
        {
            get
            {
                return _outputSett.MergeAttributes;
            }
            set
            {
                _outputSett.MergeAttributes = value;
                OnPropertyChanged("MergeAttributes");
            }
        }

        /// <summary>
        /// No checks are made, so this tab always reports itself valid.
        /// </summary>
        public override bool IsValid()
        {
            return true;
        }

        /// <summary>
        /// Note: The base implementation does nothing.
        /// </summary>
        public override bool Load()
        {
            // Returns the model's load result. The constructor's call discards it.
            return _outputSett.LoadSettings();
        }

        /// <summary>
        /// Note: The base implementation does nothing.
        /// </summary>
        public override bool Save()
        {
            // Persisting is left to the model, and its success flag is returned to the caller.
            return _outputSett.SaveSettings();
        }

        public bool _dbTypeVolume { get; set; }
    }

    /// <summary>
    /// Converts for radio-button style bindings: a button is checked when the bound value equals
    /// the binding's parameter.
    /// </summary>
    public class EnumToBooleanConverter1 : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Equality is tested on the bound value, so the value must be non-null.
            return value.Equals(parameter);
        }
        public object ConvertBack(object value, Type targetType, object parameter,
         System.Globalization.CultureInfo culture)
        {
            // Only a checked button writes back, by returning its parameter. Unchecking returns
            // Binding.DoNothing, so the source is not overwritten when another button takes over.
            return value.Equals(true) ? parameter : System.Windows.Data.Binding.DoNothing;
        }
    }
}
