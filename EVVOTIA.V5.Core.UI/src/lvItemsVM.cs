/*
 * Builds a fixed tree of captioned Model nodes for a list view. The only root added to models is
 * Version, whose children are UniqueIdentity, Data completeness and Data Date. Data completeness
 * in turn holds four nodes: msrp, color and trim status, key leasing items, and option content
 * status. The tree is built once in the constructor and exposed through both the public models
 * field and the Models property.
 */
using System;
using System.Collections.ObjectModel;

namespace EVVOTIA.V5.Core.UI
{
    public class lvItemsVM
    {
        /// <summary>
        /// The public field and the Models property refer to the same collection; replacing either
        /// one changes what the other returns.
        /// </summary>
        public ObservableCollection<Model> models;

        public lvItemsVM()
        {
            models = new ObservableCollection<Model>();
            Model _WPFmodel = new Model
            {
                Caption = "WPF"
            };
            Model _SilverLightmodel = new Model
            {
                Caption = "Silverlight"
            };
            Model _ASPdotNet = new Model
            {
                Caption = "ASP.Net"
            };
            Model _ASPDotNetMVC = new Model
            {
                Caption = "ASP.Net MVC"
            };
            Model _HeadinglayerVersion1 = new Model
            {
                Caption = "UniqueIdentity"
            };
            Model _HeadinglayerVersion2 = new Model
            {
                Caption = "msrp"
            };
            Model _HeadinglayerVersion3 = new Model
            {
                Caption = "color & trim status"
            };
            Model _HeadinglayerVersion4 = new Model
            {
                Caption = "key leasing items"
            };
            Model _HeadinglayerVersion5 = new Model
            {
                Caption = "option content status"
            };
            Model _HeadinglayerDataAvailable = new Model
            {
                Caption = "Data completeness"
            };
            // These four nodes become children of Data completeness, which is itself attached
            // under Version further down, giving a three-level tree.
            _HeadinglayerDataAvailable.Models.Add(_HeadinglayerVersion2);
            _HeadinglayerDataAvailable.Models.Add(_HeadinglayerVersion3);
            _HeadinglayerDataAvailable.Models.Add(_HeadinglayerVersion4);
            _HeadinglayerDataAvailable.Models.Add(_HeadinglayerVersion5);

            {
                Model temp = new Model
                {
                    Caption = "WPF"
                };
                {
                    Model temp1 = new Model
                    {
                        Caption = "Silverlight"
                    };
                    {
                        Model temp2 = new Model
                        {
                            Caption = "ASP.Net"
                        };
                        Model _HeadinglayerDataDate = new Model
                        {
                            Caption = "Data Date"
                        };
                        Model _HeadinglayerVersion = new Model
                        {
                            Caption = "Version"
                        };

                        _HeadinglayerVersion.Models.Add(_HeadinglayerVersion1);
                        _HeadinglayerVersion.Models.Add(_HeadinglayerDataAvailable);
                        _HeadinglayerVersion.Models.Add(_HeadinglayerDataDate);
                        // Only this node becomes a root of the collection; every other node
                        // reaches the view through its children.
                        models.Add(_HeadinglayerVersion);
                    }
                }
            }
        }

        public ObservableCollection<Model> Models
        {
            get { return models; }
            // Replaces the collection without any change notification, since the class raises no
            // property change events.
            set { models = value; }
        }
    }
}
