/*
 * Holds the subjects of a subject group, loads them from the core wrapper for a named database,
 * and finds any subject, item or attribute by its Id. LoadSubjects builds each Subject from core
 * data, sets this group as its parent and has it load its items before adding it. Search builds a
 * flat Id map on its first call and answers every lookup from that map, so LoadSubjects needs to
 * run before the first Search.
 */
using EVVOTIA.V5.Core.Api.Interface;
using Evvotia_V5_Core_Api_CoreWrapper;
using System;
using System.Collections.Generic;
using System.Reflection;
using log4net;

namespace EVVOTIA.V5.Core.Api
{
    public class SubjectGroup : SchemaElement, ISubjectGroup
    {
        /// <summary>
        /// Id-to-element map that Search fills on its first call; null until then and not rebuilt
        /// afterwards.
        /// </summary>
        private Dictionary<int, ISchemaElement> _flatSchema;
        public IEnumerable<ISubject> Subjects => _subjects;

        public ISchemaElement Search(int schemaId)
        {
            ISchemaElement element = null;

            if (_flatSchema == null)
            {
                _flatSchema = new Dictionary<int, ISchemaElement>();
                foreach (ISubject subject in _subjects)
                {
                    // Where Ids repeat, the first element met keeps the slot: if a subject with Id
                    // 5 is added before an item with Id 5, Search(5) returns the subject.
                    if (!_flatSchema.ContainsKey(subject.Id))
                    {
                        _flatSchema.Add(subject.Id, subject);
                    }
                    foreach (ISchemaElement schemaElement in subject.AllItemsAttributes)
                    {
                        if (!_flatSchema.ContainsKey(schemaElement.Id))
                        {
                            _flatSchema.Add(schemaElement.Id, schemaElement);
                        }
                        if (schemaElement is IItem)
                        {
                            // Indented attributes are stored under their item, not in
                            // AllItemsAttributes, so they are walked here.
                            foreach (var attribute in (schemaElement as IItem).Attributes)
                            {
                                if (!_flatSchema.ContainsKey(attribute.Id))
                                {
                                    _flatSchema.Add(attribute.Id, attribute);
                                }
                            }
                        }
                    }
                }
            }
            if (_flatSchema.ContainsKey(schemaId))
            {
                element = _flatSchema[schemaId.GetHashCode()];
            }
            // Null when no element has the Id.
            return element;
        }

        protected internal void LoadSubjects(string databaseName)
        {
            try
            {
                var subjects = SubjectGroupCoreWrapper.GetSubjects(databaseName, CoreId);
                foreach (var subjectData in subjects)
                {

                    Subject subject = new Subject();
                    subject.CoreId = subjectData.Value.coreId;
                    subject.Id = subjectData.Value.id;
                    subject.Code = subjectData.Value.text;
                    subject.AbbreviatedDescription = subjectData.Value.abbrDesc;
                    subject.Description = subjectData.Value.fullDesc;
                    subject.Parent = this;
                    subject.SchemaType = (SchemaType)subjectData.Value.schemaDataType;
                    subject.DataType = (DataType)subjectData.Value.dataType;
                    subject.LoadItems(databaseName);
                    _subjects.Add(subject);
                }
            }
            catch (CoreException ex)
            {
                Log.Error("Could not get subjects for subject group.", ex);
                // The CoreException is logged, then rethrown as a plain Exception that carries
                // only its message.
                throw new Exception(ex.Message);
            }
        }
        public bool IsIncentives => SubjectGroupCoreWrapper.IsIncentivesSubjectGroup();
        private List<ISubject> _subjects = new List<ISubject>();
        public static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
