/*
 * Gives each query-dialog icon its own class deriving from QueryIcon, so it can be placed by type
 * in markup; each passes a short caption to the shared constructor, which draws it as small
 * centred text inside a thin steel-blue frame.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EVVOTIA.V5.Shared.UI.Styles
{
    /// <summary>
    /// The icons of the query dialogs, each a small framed caption.
    /// </summary>
    public abstract class QueryIcon : Border
    {
        /// <summary>
        /// Fixes the look for all icons: at least 32 by 32, a one-pixel frame, and a 9-point
        /// caption with a 2-pixel margin, centred both ways; subclasses supply only the text.
        /// </summary>
        protected QueryIcon(string caption)
        {
            // Minimums rather than fixed sizes let a longer caption widen the frame beyond 32
            // pixels.
            MinWidth = 32;
            MinHeight = 32;
            BorderThickness = new Thickness(1);
            BorderBrush = Brushes.SteelBlue;
            Child = new TextBlock { Text = caption, FontSize = 9, Margin = new Thickness(2), HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
        }
    }

    /// <summary>
    /// Each subclass has only a parameterless constructor calling the base with its caption, so
    /// XAML can create it without arguments.
    /// </summary>
    public class Icon_QC_Agriculture : QueryIcon
    {
        public Icon_QC_Agriculture() : base("Agriculture") { }
    }

    /// <summary>
    /// Captions may include symbols such as "/" and "+"; they are shown as plain text.
    /// </summary>
    public class Icon_QC_Choose_MakeModel : QueryIcon
    {
        public Icon_QC_Choose_MakeModel() : base("Make/Model") { }
    }

    public class Icon_QC_CombinedCarsComm : QueryIcon
    {
        public Icon_QC_CombinedCarsComm() : base("Cars+LCV") { }
    }

    public class Icon_QC_CurrencyMgr : QueryIcon
    {
        public Icon_QC_CurrencyMgr() : base("Currency") { }
    }

    public class Icon_QC_CurrentCars : QueryIcon
    {
        public Icon_QC_CurrentCars() : base("Cars") { }
    }

    public class Icon_QC_CurrentCommercial : QueryIcon
    {
        public Icon_QC_CurrentCommercial() : base("LCV") { }
    }

    public class Icon_QC_HistComm : QueryIcon
    {
        public Icon_QC_HistComm() : base("Hist. LCV") { }
    }

    public class Icon_QC_HistoricCars : QueryIcon
    {
        public Icon_QC_HistoricCars() : base("Hist. cars") { }
    }

    public class Icon_QC_ModelMix : QueryIcon
    {
        public Icon_QC_ModelMix() : base("Model mix") { }
    }

    public class Icon_QC_QueryByCondition : QueryIcon
    {
        public Icon_QC_QueryByCondition() : base("Conditions") { }
    }

    public class Icon_QC_SegmentMgr : QueryIcon
    {
        public Icon_QC_SegmentMgr() : base("Segments") { }
    }

    public class Icon_QC_Specifications : QueryIcon
    {
        public Icon_QC_Specifications() : base("Specs") { }
    }

    public class Icon_QC_SpecsToModelMix : QueryIcon
    {
        public Icon_QC_SpecsToModelMix() : base("Specs+mix") { }
    }

    /// <summary>
    /// The six timeline steps each show just their number, "1" to "6", as the caption.
    /// </summary>
    public class Icon_QC_Timeline_Step1 : QueryIcon
    {
        public Icon_QC_Timeline_Step1() : base("1") { }
    }

    public class Icon_QC_Timeline_Step2 : QueryIcon
    {
        public Icon_QC_Timeline_Step2() : base("2") { }
    }

    public class Icon_QC_Timeline_Step3 : QueryIcon
    {
        public Icon_QC_Timeline_Step3() : base("3") { }
    }

    public class Icon_QC_Timeline_Step4 : QueryIcon
    {
        public Icon_QC_Timeline_Step4() : base("4") { }
    }

    public class Icon_QC_Timeline_Step5 : QueryIcon
    {
        public Icon_QC_Timeline_Step5() : base("5") { }
    }

    public class Icon_QC_Timeline_Step6 : QueryIcon
    {
        public Icon_QC_Timeline_Step6() : base("6") { }
    }

    public class Icon_QC_ValueManager : QueryIcon
    {
        public Icon_QC_ValueManager() : base("Values") { }
    }

    /// <summary>
    /// Icon_QC_Volumes and Icon_QC_Volumes2 both show the caption "Volumes", so they look the same.
    /// </summary>
    public class Icon_QC_Volumes : QueryIcon
    {
        public Icon_QC_Volumes() : base("Volumes") { }
    }

    public class Icon_QC_Volumes2 : QueryIcon
    {
        public Icon_QC_Volumes2() : base("Volumes") { }
    }
}
