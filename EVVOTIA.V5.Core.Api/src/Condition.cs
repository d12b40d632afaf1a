/*
 * Holds one filter condition: an operator, an exclude flag and a list of criterion strings, with
 * equality defined over those three values.
 */
using EVVOTIA.V5.Core.Api.Interface;
using System.Collections.Generic;
using System.Linq;

namespace EVVOTIA.V5.Core.Api
{
    public class Condition : ICondition
    {
        private OperatorType _operatorType;
        private bool _isExclude;

        public string ItemDataType { get; set; }

        /// <summary>
        /// Two conditions are equal when operator, exclude flag and criteria all match, with
        /// criteria compared element by element in order; ItemDataType is not compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            Condition other = obj as Condition;
            if (other == null)
            {
                return false;
            }
            return _operatorType == other.OperatorType &&
                   _isExclude == other._isExclude &&
                   _criteria.SequenceEqual(other._criteria);
        }

        private List<string> _criteria = new List<string>();
        public List<string> Criteria 
        {
            get
            {
                return _criteria;
            }
            set
            {
                // Assigning copies the incoming list, so later changes to the caller's list do not
                // reach this condition, while the getter hands out the stored list itself.
                _criteria = value == null ? null : value.ToList();
            }
        }

        public OperatorType OperatorType
        {
            get
            {
                return _operatorType;
            }

            set
            {
                _operatorType = value;
            }
        }

        public bool IsExclude
        {
            get
            {
                return _isExclude;
            }

            set
            {
                _isExclude = value;
            }
        }
    }
}
