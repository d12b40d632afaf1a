/*
 * Keeps the chart colours tab's state: the settings object passed to the constructor, plus two
 * text visibility values that are set once at construction and have no other logic attached.
 */
using System.Windows;
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.Languages;
using EVVOTIA.V5.Shared.UI.Styles;
using System.Windows.Controls;
using Syncfusion.UI.Xaml.Grid;

namespace EVVOTIA.V5.Custom.UI
{
    /// <summary>
    /// Chart colours tab; the agriculture section starts collapsed and the rest visible, using
    /// visibility names as strings.
    /// </summary>
    public class TalvedexVA_Category_ChartColoursViewModel : VATabPageViewModel
    {
        public TalvedexVA_Category_ChartColoursViewModel(string keyHeader, TalvedexValueAnalysisSettings settings)
        {
            
            _header = keyHeader;
            // The reference is kept rather than copied, so edits made through this tab change the
            // caller's settings object directly.
            Settings = settings; 
            IsAgricultureVisible = "Collapsed";
            IsVisible = "Visible";
          
        }

       

        public TalvedexValueAnalysisSettings Settings
        {
            get;
            set;
        }

        public string IsAgricultureVisible
        {
            get;
            set;
        }
        public string IsVisible
        {
            get;
            set;
        }

        /// <summary>
        /// Always returns true, so this tab never disables the dialog's OK command.
        /// </summary>
        public override bool IsValid()
        {
            return true;
            
        }
    }
}
