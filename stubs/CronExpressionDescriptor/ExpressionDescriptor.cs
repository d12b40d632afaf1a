// Stands in for CronExpressionDescriptor (not served): GetDescription puts a Quartz cron expression
// (seconds minutes hours day-of-month month day-of-week [year]) in English, 24-hour times:
//   "0 30 20 1/7 * ?"   At 20:30, every 7 days
//   "0 30 20 ? * 2-6"   At 20:30, Monday through Friday
//   "0 30 20 ? * 2,4"   At 20:30, only on Monday and Wednesday
//   "0 25 14 1 1/5 ?"   At 14:25, on day 1 of the month, every 5 months
//   "0 25 14 ? 1/2 2#3" At 14:25, on the third Monday of the month, every 2 months
// Days of the week are 1 (Sunday) to 7 (Saturday) or SUN-SAT, months 1-12 or JAN-DEC.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace CronExpressionDescriptor
{
    public static class ExpressionDescriptor
    {
        private static readonly string[] DayNames = { "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" };
        private static readonly string[] Ordinals = { "first", "second", "third", "fourth", "fifth" };

        public static string GetDescription(string expression)
        {
            string[] fields = (expression ?? string.Empty).Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            // A five-field expression throws here. The CronExpressionDescriptor library instead
            // reads five fields as a Unix cron expression with no seconds field.
            if (fields.Length < 6 || fields.Length > 7)
            {
                throw new FormatException(string.Format("'{0}' is not a cron expression of 6 or 7 fields", expression));
            }
            var parts = new List<string> { Time(fields[0], fields[1], fields[2]) };
            parts.Add(DayOfMonth(fields[3]));
            parts.Add(DayOfWeek(fields[5]));
            parts.Add(Month(fields[4]));
            if (fields.Length == 7 && fields[6] != "*")
            {
                parts.Add("in " + fields[6]);
            }
            return string.Join(", ", parts.Where(p => !string.IsNullOrEmpty(p)));
        }

        private static string Time(string second, string minute, string hour)
        {
            int s, m, h;
            if (int.TryParse(second, out s) && int.TryParse(minute, out m) && int.TryParse(hour, out h))
            {
                return s == 0 ? string.Format("At {0:00}:{1:00}", h, m) : string.Format("At {0:00}:{1:00}:{2:00}", h, m, s);
            }
            return string.Format("At second {0}, minute {1}, hour {2}", second, minute, hour);
        }

        private static string DayOfMonth(string field)
        {
            if (field == "?" || field == "*")
            {
                return null;
            }
            if (field == "L")
            {
                return "on the last day of the month";
            }
            string start, step;
            if (Step(field, out start, out step))
            {
                string every = step == "1" ? "every day" : "every " + step + " days";
                return start == "*" || start == "1" ? every : every + ", starting on day " + start + " of the month";
            }
            return (field.Contains(",") || field.Contains("-") ? "on days " : "on day ") + List(field.Split(',').Select(d => d.Replace("-", " through ")), "and") + " of the month";
        }

        private static string DayOfWeek(string field)
        {
            if (field == "?" || field == "*")
            {
                return null;
            }
            if (field.Contains("#"))
            {
                string[] nth = field.Split('#');
                return "on the " + Ordinals[int.Parse(nth[1], CultureInfo.InvariantCulture) - 1] + " " + DayName(nth[0]) + " of the month";
            }
            if (field.EndsWith("L", StringComparison.OrdinalIgnoreCase) && field.Length > 1)
            {
                return "on the last " + DayName(field.Substring(0, field.Length - 1)) + " of the month";
            }
            if (!field.Contains(",") && field.Contains("-"))
            {
                string[] range = field.Split('-');
                return DayName(range[0]) + " through " + DayName(range[1]);
            }
            return "only on " + List(field.Split(',').Select(d => d.Contains("-") ? DayName(d.Split('-')[0]) + " through " + DayName(d.Split('-')[1]) : DayName(d)), "and");
        }

        private static string Month(string field)
        {
            if (field == "*")
            {
                return null;
            }
            string start, step;
            if (Step(field, out start, out step))
            {
                string every = step == "1" ? "every month" : "every " + step + " months";
                return start == "*" || start == "1" ? every : every + ", starting in " + MonthName(start);
            }
            return "only in " + List(field.Split(',').Select(m => m.Contains("-") ? MonthName(m.Split('-')[0]) + " through " + MonthName(m.Split('-')[1]) : MonthName(m)), "and");
        }

        private static bool Step(string field, out string start, out string step)
        {
            int slash = field.IndexOf('/');
            start = slash < 0 ? null : field.Substring(0, slash);
            step = slash < 0 ? null : field.Substring(slash + 1);
            return slash >= 0;
        }

        private static string DayName(string day)
        {
            int number;
            if (int.TryParse(day, out number) && number >= 1 && number <= 7)
            {
                return DayNames[number - 1];
            }
            string name = DayNames.FirstOrDefault(n => n.StartsWith(day, StringComparison.OrdinalIgnoreCase) && day.Length >= 3);
            if (name == null)
            {
                throw new FormatException(string.Format("'{0}' is not a day of the week", day));
            }
            return name;
        }

        private static string MonthName(string month)
        {
            string[] names = CultureInfo.InvariantCulture.DateTimeFormat.MonthNames;
            int number;
            if (int.TryParse(month, out number) && number >= 1 && number <= 12)
            {
                return names[number - 1];
            }
            string name = names.FirstOrDefault(n => n.Length > 0 && n.StartsWith(month, StringComparison.OrdinalIgnoreCase) && month.Length >= 3);
            if (name == null)
            {
                throw new FormatException(string.Format("'{0}' is not a month", month));
            }
            return name;
        }

        private static string List(IEnumerable<string> items, string conjunction)
        {
            var all = items.ToList();
            return all.Count < 2 ? all.FirstOrDefault() : string.Join(", ", all.Take(all.Count - 1)) + " " + conjunction + " " + all.Last();
        }
    }
}
