/*
 * Lets the user edit one caller-owned BindingList of translation entries from a tab page. The
 * constructor wires commands for adding and deleting entries. SelectedValue keeps the flags on
 * list items in step with the current row. In TalvedexValueAnalysisViewModel this list is
 * AbbreviationsList or FieldTitlesList, so every add or removal here reaches the Translation array
 * built on OK.
 */
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.Languages;
using EVVOTIA.V5.Shared.UI.Styles;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace EVVOTIA.V5.Custom.UI
{
    public class TalvedexVA_Category_AbbrieviationsViewModel : VATabPageViewModel
    {
        
        /// <summary>
        /// Backing field for SelectedValue; assign it only through the property so the BChosen and
        /// BDelete flags on list items stay consistent.
        /// </summary>
        private TalvedexValueAnalysisTranslation _selectedValue;
        
        /// <summary>
        /// Keeps the caller's list itself rather than a copy, so changes here are seen by its
        /// owner; translationType is stamped on every entry that ExecuteNewEntry creates.
        /// </summary>
        public TalvedexVA_Category_AbbrieviationsViewModel(string keyHeader, BindingList<TalvedexValueAnalysisTranslation> translationList, string translationType)
        {
            _header = keyHeader;
            TranslationList = translationList;
            NewEntryCommand = new RelayCommand<object>(ExecuteNewEntry, CanExecuteNewEntry);
            RemoveEntryCommand = new RelayCommand<object>(ExecuteRemoveEntry, CanExecuteRemoveEntry);
            DeleteCommand = new DelegateCommand(RemoveEntry);
            TranslationType = translationType;
        }

        /// <summary>
        /// Expects an object array with the entry to delete first and the owning window second;
        /// anything else returns without effect. The entry is removed only when the notification
        /// returns Yes, and any exception, such as from an array too short to hold the window slot,
        /// is logged rather than thrown.
        /// </summary>
        private void RemoveEntry(object obj)
        {
            try
            {
                if (!(obj is object[]))
                    return;
                object[] objects = (object[])obj;
                if (objects[0] != null && objects[0] is TalvedexValueAnalysisTranslation)
                {

                    if (StylesManager.ShowNotification((objects[1] as Window), 56, null, "", false) == MessageBoxResult.Yes)
                    {
                        TranslationList.Remove(objects[0] as TalvedexValueAnalysisTranslation);
                    }
                }
            }
            catch (Exception exception)
            {
                
                Log.Error("Failed to delete condition", exception);
            }
        }

        private bool CanExecuteRemoveEntry(Object obj)
        {
            return true;
        }

        private void ExecuteRemoveEntry(Object obj)
        {

            TranslationList.Remove(new TalvedexValueAnalysisTranslation() { BDelete = true });
        }
        private bool CanExecuteNewEntry(object obj)
        {
            return true;
        }

        /// <summary>
        /// Clears the chosen flag on existing rows, appends a new entry tagged with this page's
        /// TranslationType, then selects it; Last() is the new entry because Add appends to the end
        /// of the BindingList.
        /// </summary>
        private void ExecuteNewEntry(object obj)
        {
            TranslationList.Where(c => c.BChosen).ToList().ForEach(x =>
            {
                x.BChosen = false;    
            });
            TranslationList.Add(new TalvedexValueAnalysisTranslation{BChosen = true, STranslationType=TranslationType});
            SelectedValue = TranslationList.Last();
        }


        /// <summary>
        /// The setter clears BChosen and BDelete on every entry before flagging the new value, so
        /// after each set only the selected entry carries both flags; setting null leaves no entry
        /// flagged.
        /// </summary>
        public TalvedexValueAnalysisTranslation SelectedValue
        {
            get
            {
                return _selectedValue;
            }
            set
            {
                TranslationList.Where(c => c.BChosen).ToList().ForEach(x => x.BChosen = false);
                TranslationList.Where(c => c.BDelete).ToList().ForEach(x => x.BDelete = false);
                _selectedValue = value;
                if (_selectedValue != null)
                {
                    _selectedValue.BChosen = true;
                    _selectedValue.BDelete = true;
                }
                OnPropertyChanged("SelectedValue");
            }
        }
        public RelayCommand<object> NewEntryCommand { get; set; }


        public BindingList<TalvedexValueAnalysisTranslation> TranslationList { get; set; }


       

        public DelegateCommand DeleteCommand
        {
            get;
            private set;
        }


       
        public RelayCommand<Object> RemoveEntryCommand { get; set; }

        /// <summary>
        /// Type string given to new entries; the parent view model filters its translations into
        /// this page's list by the same literal.
        /// </summary>
        public string TranslationType
        {
            get;
            set;
        }

        /// <summary>
        /// Always valid, so this page never disables the parent's OK command.
        /// </summary>
        public override bool IsValid()
        {
            return true;
        }
    }
}
