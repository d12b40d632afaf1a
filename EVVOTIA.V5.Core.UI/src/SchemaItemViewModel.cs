/*
 * Base for a row that shows a schema element together with either a condition or a history entry;
 * derived classes supply the row's values. The display text is built from the element's code,
 * prefixed by its parent's code. The tooltip is further prefixed by the nearest subject ancestor
 * found on the parent chain. NotifyConditionChanged raises change events for the displayed
 * properties so a view re-reads them after the wrapped item changes.
 */
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;

namespace EVVOTIA.V5.Core.UI
{
    public abstract class SchemaItemViewModel : Notifier
    {
        #region Private Fields

        protected ISchemaElement _schemaElement;
        /// <summary>
        /// Left false unless a derived constructor sets it, so a row counts as a history row by
        /// default.
        /// </summary>
        protected bool _isCondition;

        #endregion Private Fields

        public SchemaItemViewModel(ISchemaElement schemaElement) 
        {
            _schemaElement = schemaElement;
        }

        #region Public properties

        //Flagging whether selection is conditions or histories
        public bool IsCondition
        {
            get
            {
                return _isCondition;
            }
        }

        public bool IsHistory
        {
            get
            {
                return !_isCondition;
            }
        }

        public ISchemaElement SchemaElement
        {
            get
            {
                return _schemaElement;
            }
        }

        //Getting schema element's parent in case it is a subject
        public string Description
        {
            get
            {
                // A parent whose DataType is NONE is treated as if there were no parent. For
                // example, parent "P" and element "X" give "P X".
                if (_schemaElement.Parent != null && _schemaElement.Parent.DataType != DataType.NONE)
                {
                    return _schemaElement.Parent.Code + " " + _schemaElement.Code; // Items non subject
                }
                else
                {
                    return _schemaElement.Code; //Subject description
                }
            }
        }
        
        
        /// <summary>
        /// Get subject only for non-subject schema item
        /// </summary>
        public string DescriptionForTooltip
        {
            get
            {
                // For example, subject "S" and description "P X" give "S : P X". Without a subject
                // ancestor, only the description is shown.
                string result = "";
                ISubject subject = GetSubject(_schemaElement); //Get Subject
                if (subject != null)
                {
                    result = subject.Code + " : ";
                }
                result += Description;

                return result;
            }
        }

        /// <summary>
        /// Walks up the Parent chain recursively to the first ancestor that is an ISubject and
        /// returns null at the root. The element itself is never tested.
        /// </summary>
        private ISubject GetSubject(ISchemaElement item)
        {
            if (item.Parent == null)
            {
                return null;
            }
            else
            {
                if (item.Parent is ISubject)
                {
                    return item.Parent as ISubject;
                }
                else
                {
                    return GetSubject(item.Parent);
                }
            }
        }
        //Get cell value based on whether the selection is condition or history

        public abstract object ConditionOrHistory { get; }

        public abstract bool IsExclude { get; }
        public abstract string Criteria { get; }
        public abstract OperatorType OperatorType { get; }

        #endregion Public properties

        /// <summary>
        /// Call after the wrapped condition or history changes. Bound views refresh only the
        /// properties named here.
        /// </summary>
        public void NotifyConditionChanged()
        {
            OnPropertyChanged("Description");
            OnPropertyChanged("IsExclude");
            OnPropertyChanged("Criteria");
            OnPropertyChanged("SchemaElement");
            OnPropertyChanged("Condition");
            OnPropertyChanged("OperatorType");
        }
    }
}
