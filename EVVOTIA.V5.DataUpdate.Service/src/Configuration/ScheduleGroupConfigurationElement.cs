/*
 * Maps a schedule group to and from ScheduleConfiguration: a type attribute plus a list of
 * schedule entries, each with a start, an end and an optional time zone id. The group element owns
 * a collection element, which owns one element per schedule, and conversion in both directions
 * walks this chain. The constructors copy model objects in for writing, and the To methods build
 * new model objects from the stored values. Start and end are kept as plain strings, with no
 * parsing here.
 */
using System.Collections.Generic;
using System.Configuration;
using EVVOTIA.V5.DataUpdate.Shared;

namespace EVVOTIA.V5.DataUpdate.Service.Configuration
{
    public class ScheduleGroupConfigurationElement : ConfigurationElement
    {
        private const string TypeProperty = "type";
        /// <summary>
        /// The empty name makes Schedules the unnamed default collection, so schedule entries sit
        /// directly inside the group element instead of under an extra wrapper element.
        /// </summary>
        private const string SchedulesProperty = "";

        [ConfigurationProperty(TypeProperty, IsRequired = false, DefaultValue = ScheduleConfiguration.ScheduleType.Recurrent)]
        public ScheduleConfiguration.ScheduleType Type
        {
            get { return (ScheduleConfiguration.ScheduleType) this[TypeProperty]; }
            set { this[TypeProperty] = value; }
        }

        [ConfigurationProperty(SchedulesProperty, IsRequired = false, IsKey = false, IsDefaultCollection = true)]
        internal ScheduleConfigurationElementCollection Schedules
        {
            get { return (ScheduleConfigurationElementCollection) this[SchedulesProperty]; }
            set { this[SchedulesProperty] = value; }
        }

        public ScheduleGroupConfigurationElement()
        {
        }

        public ScheduleGroupConfigurationElement(ScheduleConfiguration scheduleConfiguration)
        {
            // With a null source, Type keeps its default Recurrent and Schedules is not assigned
            // here.
            if (scheduleConfiguration != null)
            {
                Type = scheduleConfiguration.Type;
                Schedules = new ScheduleConfigurationElementCollection(scheduleConfiguration.Schedules);
            }
        }

        public ScheduleConfiguration ToScheduleConfiguration()
        {
            return new ScheduleConfiguration
            {
                Type = Type,
                Schedules = Schedules.ToScheduleConfigurationList()
            };
        }
    }

    /// <summary>
    /// AddRemoveClearMap lets the file add entries under the schedule element name and remove or
    /// clear inherited ones; entries are matched by the key from GetElementKey.
    /// </summary>
    [ConfigurationCollection(typeof (ScheduleConfigurationElement), CollectionType = ConfigurationElementCollectionType.AddRemoveClearMap, AddItemName = "schedule")]
    public class ScheduleConfigurationElementCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new ScheduleConfigurationElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            if (element is ScheduleConfigurationElement)
            {
                // The key is Start and End joined without a separator; for example, start 08:00
                // and end 17:00 give 08:0017:00. TimeZoneId is not part of the key, so two
                // schedules that differ only in time zone get the same key.
                return ((ScheduleConfigurationElement) element).Start + ((ScheduleConfigurationElement) element).End;
            }
            return null;
        }

        public ScheduleConfigurationElementCollection() {}

        public ScheduleConfigurationElementCollection(List<Schedule> schedules)
        {
            // Mono takes AddItemName from the class's attribute only in a collection it makes itself
            // (one it reads); this one is made here to be written.
            AddElementName = "schedule";
            if (schedules != null)
            {
                // Each Schedule is wrapped in its own element in list order; a null list leaves
                // the collection empty.
                schedules.ForEach(s=>BaseAdd(new ScheduleConfigurationElement(s)));
            } 
        }

        public List<Schedule> ToScheduleConfigurationList()
        {
            var schedules = new List<Schedule>();
            // Enumeration yields the elements in collection order, and each one becomes a new
            // Schedule.
            foreach (ScheduleConfigurationElement scheduleConfiguration in this)
            {
                schedules.Add(scheduleConfiguration.ToSchedule());
            }
            return schedules;
        }
    }

    public class ScheduleConfigurationElement : ConfigurationElement
    {
        private const string StartProperty = "start";
        private const string EndProperty = "end";
        private const string TimeZoneProperty = "timeZoneId";

        /// <summary>
        /// Required, so loading an entry without start or end fails; the value is stored as
        /// written, without any format check.
        /// </summary>
        [ConfigurationProperty(StartProperty, IsRequired = true)]
        public string Start
        {
            get { return (string) this[StartProperty]; }
            set { this[StartProperty] = value; }
        }

        [ConfigurationProperty(EndProperty, IsRequired = true)]
        public string End
        {
            get { return (string) this[EndProperty]; }
            set { this[EndProperty] = value; }
        }

        [ConfigurationProperty(TimeZoneProperty, IsRequired = false)]
        public string TimeZoneId
        {
            get { return (string) this[TimeZoneProperty]; }
            set { this[TimeZoneProperty] = value; }
        }

        public ScheduleConfigurationElement()
        {
        }

        /// <summary>
        /// A null schedule throws here because its members are read directly; its three values are
        /// copied unchanged.
        /// </summary>
        public ScheduleConfigurationElement(Schedule schedule)
        {
            Start = schedule.Start;
            End = schedule.End;
            TimeZoneId = schedule.TimeZoneId;
        }

        public Schedule ToSchedule()
        {
            return new Schedule
            {
                Start = Start,
                End = End,
                TimeZoneId = TimeZoneId
            };
        }

        /// <summary>
        /// Unknown attributes on a schedule entry are accepted and dropped.
        /// </summary>
        protected override bool OnDeserializeUnrecognizedAttribute(string name, string value)
        {
            return true;
        }
    }
}
