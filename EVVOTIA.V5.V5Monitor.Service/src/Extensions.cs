/*
 * Extension helpers for rule loading and matching: one parses a DuplicateCriteria name, the other
 * compares two object arrays element by element.
 */
using System;
using System.Linq;

namespace EVVOTIA.V5.V5Monitor.Service
{
    public static class Extensions
    {
        /// <summary>
        /// The receiver is ignored and only lets the call hang off a DuplicateCriteria value; when
        /// parsing throws, type keeps its prior value and false is returned.
        /// </summary>
        public static bool TryParse(this DuplicateCriteria _type, string value, bool ignoreCase, ref DuplicateCriteria type)
        {
            try
            {
                type = (DuplicateCriteria)Enum.Parse(typeof(DuplicateCriteria), value, ignoreCase);
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Arrays match only when both are non-null, equal in length and each pair is equal by the
        /// left element's Equals.
        /// </summary>
        public static bool ArrayEquals(this object[] thisArray, object[] otherArray)
        {
            if (thisArray == null || otherArray == null || thisArray.Count() != otherArray.Count())
            {
                return false;
            }

            for (int i = 0; i < thisArray.Count(); i++)
            {
                if (thisArray[i].Equals(otherArray[i]))
                {
                    continue;
                }
                return false;
            }
            return true;
        }
    }
}
