/*
 * Builds tab-indented display text for one schema element and condition pair by formatting it
 * through ConditionFormatter, then reads that formatter's ValuesNotPresent flag after the
 * conversion. HideOperator starts false, and TabbedAND supplies the localized "and" joiner with
 * the same tab indent.
 */
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Core.UI.Utility;
using EVVOTIA.V5.Shared.UI.Languages;
using System;
using System.Collections.Generic;
using System.Text;

namespace EVVOTIA.V5.Core.UI.Segmentation
{
  public  class SegmentConditionDisplayViewModel
    {
        #region Fields
        private string _conditionText;
        private bool _hideOperator;
        private bool _valuesNotPresent;
        #endregion

        #region Properties
        public bool HideOperator
        {
            get
            {
                return _hideOperator;
            }
            set
            {
                _hideOperator = value;
            }
        }

        public string TabbedAND
        {
            get
            {
                return ("\t" + LanguageManager.GetLanguageString("KeyAnd"));
            }
        }

        public string ConditionText
        {
            get
            {
                return _conditionText;
            }
            set
            {
                _conditionText = value;
            }
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="SegmentConditionDisplayViewModel"/> class.
        /// </summary>
        /// <param name="item">The item.</param>
        public SegmentConditionDisplayViewModel(KeyValuePair<ISchemaElement, ICondition> item)
        {
            _hideOperator = false;
            // _conditionText is still null here, and string concatenation treats null as empty, so
            // the result is just a tab followed by the formatted condition.
            _conditionText += "\t" + ConditionFormatter.Convert(item).ToString();
            // The field starts false, so this OR just copies the formatter's flag as it stands
            // after Convert.
            _valuesNotPresent |= ConditionFormatter.ValuesNotPresent;

        }

        public bool ValuesNotPresent
        {
            get 
            {
                return _valuesNotPresent;
            }
        }
    }
}
