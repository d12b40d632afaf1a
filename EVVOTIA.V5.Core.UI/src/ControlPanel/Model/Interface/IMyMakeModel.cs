using EVVOTIA.V5.Core.UI.ControlPanel.Model.Classes;
using System.Collections.Generic;
using System.ComponentModel;

namespace EVVOTIA.V5.Core.UI.ControlPanel.Model.Interface
{
    /// <summary>
    /// My make and model: the makes and models highlighted in the output and their styles.
    /// </summary>
    public interface IMyMakeModel
    {
        bool ApplyMyMakeModel { get; set; }
        BorderStyle[] BorderStyleList { get; }
        List<string> FilterList { get; }
        bool HideModelCol { get; }
        BindingList<MyMakeModelData> MyMakeModelDataList { get; }
        void SaveMMMData();
        string SelectFilterDesc { get; set; }
        FilterData SelectedFilter { get; set; }
        MyMakeModelData SelectedMyMakeModelData { get; set; }
    }
}
