using System.Collections.ObjectModel;

namespace EVVOTIA.V5.Core.UI
{
    /// <summary>
    /// A captioned node of the headings tree, with its child nodes.
    /// </summary>
    public class Model
    {
        public string Caption { get; set; }

        public ObservableCollection<Model> Models { get; } = new ObservableCollection<Model>();
    }
}
