/*
 * Extends the model item with a make name and reports selection changes made through IsSelected on
 * one static event, carrying the model, make and country codes.
 */
namespace EVVOTIA.V5.Core.UI
{
    public class ModelItemEx : ModelItem
    {
        public delegate void ModelSelectionEventHandler(object sender, ModelItemEventArgs e);

        public static event ModelSelectionEventHandler ModelSelectionChanges;

        public string Make { get; set; }

        public override bool IsSelected
        {
            get
            {
                return base.IsSelected;
            }

            set
            {
                if (base.IsSelected != value)
                {
                    // Base SetIsSelected writes the field directly, so changes made through it
                    // raise no event.
                    base.IsSelected = value;

                    // Raised only after the base state has changed.
                    if (ModelSelectionChanges != null)
                        ModelSelectionChanges(this, new ModelItemEventArgs(Id, MakeId, CountryEvvotiaCode, base.IsSelected));
                }
            }
        }
    }
}
