/*
 * Reuses the abbreviation page unchanged for field-title translations, forwarding all arguments to
 * the base, so the translationType passed in is what new entries receive.
 */
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.Languages;
using EVVOTIA.V5.Shared.UI.Styles;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace EVVOTIA.V5.Custom.UI
{
    public class TalvedexVA_Category_FieldTitleViewModel : TalvedexVA_Category_AbbrieviationsViewModel
    {
        public TalvedexVA_Category_FieldTitleViewModel(string keyHeader, BindingList<TalvedexValueAnalysisTranslation> translationList, string translationType) : base(keyHeader, translationList, translationType) { }
    }
}
