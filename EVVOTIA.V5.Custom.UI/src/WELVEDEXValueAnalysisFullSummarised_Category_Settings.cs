/*
 * View models for a tab page that edits a list of translation entries of one type. The list is
 * passed in by reference and changed in place, so adds and removes show up for its owner and in
 * any bound view. Selection is tracked by flagging the chosen entry with BChosen and BDelete.
 * SelectedValue and ExecuteNewEntry clear these flags on every other entry, so at most one entry
 * carries them at a time. DeleteCommand removes an entry only after the user confirms.
 */
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using EVVOTIA.V5.Shared.UI.Styles;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace EVVOTIA.V5.Custom.UI
{
    public class AGCOVAFullSummarised_Category_AbbrieviationsViewModel : VATabPageViewModel
    {
        private WELVEDEXValueAnalysisFullSummarisedTranslation _selectedValue;

        /// <summary>
        /// TranslationType is stamped onto every entry created by NewEntryCommand.
        /// </summary>
        public AGCOVAFullSummarised_Category_AbbrieviationsViewModel(string keyHeader, BindingList<WELVEDEXValueAnalysisFullSummarisedTranslation> translationList, string translationType)
        {
            this._header = keyHeader;
            TranslationList = translationList;
            NewEntryCommand = new RelayCommand<object>(ExecuteNewEntry, CanExecuteNewEntry);
            RemoveEntryCommand = new RelayCommand<object>(ExecuteRemoveEntry, CanExecuteRemoveEntry);
            DeleteCommand = new Shared.UI.BaseVM.Command.DelegateCommand(RemoveEntry);
            TranslationType = translationType;
        }

        /// <summary>
        /// Expects an object array holding the entry at index 0 and the owning Window at index 1.
        /// Anything that is not an object array is ignored. An array shorter than two throws, which
        /// is caught and logged. The entry is removed only when the notification returns Yes.
        /// </summary>
        void RemoveEntry(object obj)
        {
            try
            {
                var objs = obj as object[];
                if (objs == null)
                    return;
                if (objs[0] != null && objs[0] is WELVEDEXValueAnalysisFullSummarisedTranslation && StylesManager.ShowNotification<Window>(objs[1] as Window, 56, null, "", false) == System.Windows.MessageBoxResult.Yes)
                    TranslationList.Remove((WELVEDEXValueAnalysisFullSummarisedTranslation)objs[0]);
            }
            catch (Exception e)
            {
                Log.Error("Failed to delete condition", e);
            }
        }

        bool CanExecuteRemoveEntry(object obj)
        {
            return true;
        }

        void ExecuteRemoveEntry(object obj)
        {
            TranslationList.Remove(new WELVEDEXValueAnalysisFullSummarisedTranslation() { BDelete = true });
        }

        bool CanExecuteNewEntry(object obj)
        {
            return true;
        }

        /// <summary>
        /// Clears BChosen on the current entries and then adds a new chosen entry. Assigning
        /// SelectedValue afterwards clears all flags again and sets BChosen and BDelete on the new
        /// last entry only.
        /// </summary>
        void ExecuteNewEntry(object obj)
        {
            TranslationList.Where(c => c.BChosen).ToList().ForEach(x => { x.BChosen = false; });
            TranslationList.Add(new WELVEDEXValueAnalysisFullSummarisedTranslation() { BChosen = true, STranslationType = TranslationType });
            SelectedValue = TranslationList.Last();
        }


        #region Properties

        public override bool IsValid()
        {
            return true;
        }

        public WELVEDEXValueAnalysisFullSummarisedTranslation SelectedValue
        {
            get
            {
                return this._selectedValue;
            }
            set
            {
                // Both flags are cleared on every entry first. Setting null therefore leaves no
                // entry flagged, while a non-null value ends up as the single flagged entry.
                this.TranslationList.Where(c => c.BChosen).ToList().ForEach(x => { x.BChosen = false; });
                this.TranslationList.Where(c => c.BDelete).ToList().ForEach(x => { x.BDelete = false; });
                this._selectedValue = value;
                if (this._selectedValue != null)
                {
                    this._selectedValue.BChosen = true;
                    this._selectedValue.BDelete = true;
                }
                OnPropertyChanged("SelectedValue");
            }
        }

        public RelayCommand<object> NewEntryCommand { get; set; }
        public BindingList<WELVEDEXValueAnalysisFullSummarisedTranslation> TranslationList { get; set; }
        public Shared.UI.BaseVM.Command.DelegateCommand DeleteCommand { get; private set; }
        public RelayCommand<object> RemoveEntryCommand { get; set; }
        public string TranslationType { get; set; }

        #endregion
    }

    /// <summary>
    /// Inherits all list-editing behaviour unchanged. It only gives the tab page a separate type.
    /// </summary>
    public class AGCOVAFullSummarised_Category_FieldTitleViewModel : AGCOVAFullSummarised_Category_AbbrieviationsViewModel
    {
        public AGCOVAFullSummarised_Category_FieldTitleViewModel(string keyHeader, BindingList<WELVEDEXValueAnalysisFullSummarisedTranslation> translationList, string translationType) : base(keyHeader, translationList, translationType)
        {

        }
    }
    
}
