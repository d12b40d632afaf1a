/*
 * Request body posted as JSON to the DefOfSpecs API. TypeSchemaId and TypeDataValue are worked out
 * from Type each time they are read, including during serialization.
 */
using Newtonsoft.Json;

namespace EVVOTIA.V5.UI.DefOfSpecs.Model
{
    public class SpecificationDetails
    {
        private int _typeSchemaId;
        private string _typeDataValue;

        [JsonProperty]
        public string UserName { get; set; } // Licence Number

        [JsonProperty]
        public ApplicationMode ApplicationMode { get; set; }


        [JsonProperty]
        public Type Type { get; set; } //Cars,Commercial Incentives Volumes

        /// <summary>
        /// The getter recomputes the value from Type and overwrites the backing field. So a value
        /// passed to the setter is returned only when Type matches none of the cases. Cars,
        /// Commercials and Agricultural share one id.
        /// </summary>
        public int TypeSchemaId
        {
            get
            {
                #region Tpye Schema Id mapping

                switch (this.Type)
                {
                    case Type.Cars:
                    case Type.Commercials:
                    case Type.Agricultural:
                        _typeSchemaId = 116;
                        break;
                    case Type.Volumes:
                        _typeSchemaId = 100336;
                        break;
                    case Type.Incentives:
                        _typeSchemaId = 2000135;
                        break;
                }
                #endregion

                // If the field was never set and Type matches no case, this returns 0.
                return _typeSchemaId;
            }
            set
            {
                _typeSchemaId = value;
            }
        }

      

        public string TypeDataValue
        {
            get
            {
                #region Tpye Data Value mapping
                // Volumes and Incentives map to an empty string. A Type outside these five cases
                // keeps the last value set or computed, which is null if there was none.
                switch (this.Type)
                {
                    case Type.Cars:
                        _typeDataValue = "C";
                        break;
                    case Type.Commercials:
                        _typeDataValue = "V";
                        break;
                    case Type.Volumes:
                        _typeDataValue = string.Empty;
                        break;
                    case Type.Agricultural:
                        _typeDataValue = "W";
                        break;
                    case Type.Incentives:
                        _typeDataValue = string.Empty;
                        break;
                }
                #endregion

                return _typeDataValue;
            }
            set
            {
                _typeDataValue = value;
            }
        }

        [JsonProperty]
        public int CategorySchemaId { get; set; }

        [JsonProperty]
        public int ItemSchemaId { get; set; }

        [JsonProperty]
        public int AttributeSchemaId { get; set; }

        /// <summary>
        /// DefOfSpecsManager does not set this property.
        /// </summary>
        [JsonProperty]
        public string AllowedValueDataValue { get; set; }

        [JsonProperty]
        public short LanguageId { get; set; }
    }
}
