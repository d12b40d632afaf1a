/*
 * Manages one tab's list of translation entries, which is shared by reference with the caller, so
 * every add or remove changes the caller's list. Selection is mirrored onto the entries' BChosen
 * and BDelete flags. Setting SelectedValue clears both flags on every entry, then sets both on the
 * new selection. A new entry is appended with the tab's translation type and becomes the
 * selection. DeleteCommand removes an entry only after the user confirms. The field-title subclass
 * inherits this behaviour unchanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using EVVOTIA.V5.Shared.UI.BaseVM;
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using EVVOTIA.V5.Shared.UI.Styles;

namespace EVVOTIA.V5.Custom.UI
{
    public class BMWFSVAA_Category_AbbrieviationsViewModel : VATabPageViewModel
    {
        private BMWFSVAATranslation _selectedValue;

        /// <summary>
        /// The list is stored by reference, so callers that keep the same BindingList see every
        /// edit made by this tab.
        /// </summary>
        public BMWFSVAA_Category_AbbrieviationsViewModel(string keyHeader, BindingList<BMWFSVAATranslation> translationList, string translationType)
            : base()
        {
            _header               = keyHeader;
            TranslationList       = translationList;
            NewEntryCommand       = new RelayCommand<object>( ExecuteNewEntry, CanExecuteNewEntry );
            RemoveEntryCommand    = new RelayCommand<object>( ExecuteRemoveEntry, CanExecuteRemoveEntry );
            DeleteCommand        = new Shared.UI.BaseVM.Command.DelegateCommand(RemoveEntry);
            TranslationType        = translationType;
        }

        private void RemoveEntry(object obj)
        {
            try
            {

                // The parameter must be an object array: element 0 is the entry and element 1 is
                // the owner window for the prompt. Any other type returns with no change, and an
                // array shorter than two throws and is caught below.
                if (!(obj is object[])) return;
                object[] obj_array = (object[])obj;

                if ((obj_array[0] != null) && (obj_array[0] is BMWFSVAATranslation))
                {
                    // The entry is removed only on a Yes answer. If element 1 is not a Window, the
                    // cast gives null rather than throwing.
                    if (StylesManager.ShowNotification(obj_array[1] as Window, 56) == MessageBoxResult.Yes)
                    {
                        TranslationList.Remove((BMWFSVAATranslation)obj_array[0]);
                    }
                }

            }
            catch (Exception e)
            {

                // Exceptions are logged and swallowed, so a failed delete leaves the list as it
                // was and nothing propagates to the view.
                Log.Error("Failed to delete condition", e);
            }
        }

        private bool CanExecuteRemoveEntry(object obj)
        {
            return true;
        }

        private void ExecuteRemoveEntry(object obj)
        {
            TranslationList.Remove(new BMWFSVAATranslation() { BDelete = true });
        }

        private bool CanExecuteNewEntry(object obj)
        {
            return true;
        }

        private void ExecuteNewEntry(object obj)
        {
            // ToList takes a snapshot of the chosen entries before their flags are changed, so the
            // query is not changed while it is being enumerated.
            TranslationList.Where(c => c.BChosen).ToList().ForEach(x => x.BChosen = false);
            TranslationList.Add(new BMWFSVAATranslation { BChosen = true, STranslationType = TranslationType });
            // Last() is the entry just added. Assigning it through the property also sets its
            // BDelete flag and raises the change notification.
            SelectedValue = TranslationList.Last();
        }

        public override bool IsValid()
        {
            return true;
        }

         public BMWFSVAATranslation SelectedValue
        {
	        get { return _selectedValue; }
	        set 
            {
                // Both flags are cleared on every entry before the new value is flagged, so
                // afterwards only the new selection carries them. For example, selecting B after A
                // leaves A with both flags false and B with both true. A null value leaves no
                // entry flagged.
                TranslationList.Where(c => c.BChosen).ToList().ForEach(x => x.BChosen = false);
                TranslationList.Where(c => c.BDelete).ToList().ForEach(x => x.BDelete = false);
                _selectedValue = value; 
                if (_selectedValue != null) { _selectedValue.BChosen = true; _selectedValue.BDelete = true; }
                OnPropertyChanged("SelectedValue");
            }
        }

        public RelayCommand<object> NewEntryCommand { get; set; }

        public BindingList<BMWFSVAATranslation> TranslationList { get; set; }

        public Shared.UI.BaseVM.Command.DelegateCommand DeleteCommand { get; private set; }
        
        public RelayCommand<object> RemoveEntryCommand { get; set; }

        public string TranslationType { get; set; }
    }

    public class BMWFSVAA_Category_FieldTitleViewModel : BMWFSVAA_Category_AbbrieviationsViewModel
    {
        public BMWFSVAA_Category_FieldTitleViewModel(string keyHeader, BindingList<BMWFSVAATranslation> translationList, string translationType) : 
            base( keyHeader, translationList, translationType)
        {
        }
    }

 }
