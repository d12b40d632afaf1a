using System.Collections.Generic;
using System.Linq;

namespace EVVOTIA.V5.Core.UI.Utility.Extensions
{
    /// <summary>
    /// References: http://extensionmethod.net/csharp/ilist-t
    /// </summary>
    public static class IListExtensions
    {
        /// <summary>
        /// Up, Down, Top and Bottom return the sentinel values understood by MoveBy and CanMove: -1
        /// and 1 step one place, 0 means top, and Count means bottom.
        /// </summary>
        public static int Up<T>(this IList<T> list) where T : class
        {
            return -1;
        }

        public static int Down<T>(this IList<T> list) where T : class
        {
            return 1;
        }

        public static int Top<T>(this IList<T> list) where T : class
        {
            return 0;
        }

        /// <summary>
        /// Bottom depends on the current Count, so it has to be read before any item is removed
        /// from the list.
        /// </summary>
        public static int Bottom<T>(this IList<T> list) where T : class
        {
            return list.Count;
        }

        /// <summary>
        /// <para>Rotate the provided item within a list by a given variation.</para>
        /// <para>If the item does not exist in the provided list, it will be inserted on position 0.</para>
        /// <para>If the item gets a position of 0 or 'list.Count + 1' after moving, it will ignore the variation, as those two positions are dedicated to bringing the item to the top and bottom respectively</para>
        /// <para>Any position that exceeds 'list.Count + 1' will be acted on as position 0 and be placed at the top of the list.</para>
        /// <para>Any position that is a negative integer will be acted on as 'list.Count + 1' and be placed at the bottom of the list</para>
        /// <para>Position '0' is always the top position, and position 'list.Count + 1' is always the bottom position. When calling this method, because we work with 0-based indexes, those items may be positioned on 'list.Count - 1'.</para>
        /// <para>By default, the item will be placed at the top ('list.Up()' is the same as calling 'list.MoveTo(item, position: 0') of the list.</para>
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="itemToMove"></param>
        /// <param name="variation">The variation by which to move the item by. Can be a positive or negative variation. '0' is always the top of the list and 'list.Count + 1' is always the bottom of the list</param>
        public static void Rotate<T>(this IList<T> list, T itemToMove, int variation = 0) where T : class
        {
            if (list == null || itemToMove == null)
            {
                return;
            }

            // An item not yet in the list is inserted at index 0 whatever the variation is.
            if (!list.Contains(itemToMove))
            {
                list.Insert(0, itemToMove);
                return;
            }

            int currentPosition = list.IndexOf(itemToMove);
            int newPosition = currentPosition + variation;

            // A variation of exactly 0 or exactly Count is an absolute target (top or bottom), not
            // an offset. For example, in a list of 5, variation 5 targets the bottom.
            if (variation == 0 || variation == list.Count)
            {
                newPosition = variation;
            }
            else if (newPosition >= list.Count())
            {
                newPosition = 0;
            }
            else if (newPosition < 0)
            {
                // Moving before the start wraps to Count, which after the removal below equals the
                // new Count plus one and so is appended.
                newPosition = list.Count;
            }

            //Remove the item first
            list.Remove(itemToMove);

            //The result is we have a shifted positioning, but there is no '-1' position. Elements will either shift up -1 or down +1.
            //An item cannot go up to position = '0' - '1' == '-1', that is why we go through the effort of checking whether the target position will equal 'list.Count + 1' - '1' == 'list.Count'
            if ((newPosition - 1) == list.Count)
            {
                list.Add(itemToMove);
                return;
            }

            list.Insert(newPosition, itemToMove);
        }

        /// <summary>
        /// <para>Rotate the provided item within a list by a given variation.</para>
        /// <para>If the item does not exist in the provided list, it will be inserted on position 0.</para>
        /// <para>If the item gets a position of 0 or 'list.Count' after moving, it will ignore the variation, as those two positions are dedicated to bringing the item to the top and bottom respectively</para>
        /// <para>Any position that exceeds 'list.Count' will be acted on as 'list.Count' and be placed at the bottom of the list.</para>
        /// <para>Any position that is a negative integer will be acted on as 'list.Count + 1' and be placed at the bottom of the list</para>
        /// <para>Position '0' is always the top position, and position 'list.Count + 1' is always the bottom position. When calling this method, because we work with 0-based indexes, those items may be positioned on 'list.Count - 1'.</para>
        /// <para>By default, the item will be placed at the top ('list.Up()' is the same as calling 'list.MoveTo(item, position: 0') of the list.</para>
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="itemToMove"></param>
        /// <param name="variation">The variation by which to move the item by. Can be a positive or negative variation. '0' is always the top of the list and 'list.Count + 1' is always the bottom of the list</param>
        public static void MoveBy<T>(this IList<T> list, T itemToMove, int variation = 0) where T : class
        {
            if (list == null || itemToMove == null)
            {
                return;
            }

            if (!list.Contains(itemToMove))
            {
                list.Insert(0, itemToMove);
                return;
            }

            int currentPosition = list.IndexOf(itemToMove);
            int newPosition = currentPosition + variation;

            if (variation == 0 || variation == list.Count)
            {
                newPosition = variation;
            }
            else if (newPosition >= list.Count())
            {
                newPosition = list.Count;
            }
            else if (newPosition < 0)
            {
                newPosition = 0;
            }

            //Remove the item first
            list.Remove(itemToMove);

            //The result is we have a shifted positioning, but there is no '-1' position. Elements will either shift up -1 or down +1.
            //An item cannot go up to position = '0' - '1' == '-1', that is why we go through the effort of checking whether the target position will equal 'list.Count + 1' - '1' == 'list.Count'
            if ((newPosition - 1) == list.Count)
            {
                list.Add(itemToMove);
                return;
            }

            list.Insert(newPosition, itemToMove);
        }

        public static void MoveBy<T>(this IList<T> list, IList<T> selections, int variation, int topIndex = 0) where T : class
        {
            // Does nothing on null or empty input, or when topIndex is not a valid index in the
            // list.
            if (list == null || selections == null || list.Count < 1 || selections.Count < 1 || topIndex < 0 || topIndex >= list.Count)
            {
                return;
            }

            //For when we are moving down, we want the highest index to be processed first
            var selectionsOrderedByIndex = new SortedList<int, int>(selections.Count, Comparer<int>.Create((x, y) => variation > 0 ? y.CompareTo(x) : x.CompareTo(y)));
            foreach (var i in selections)
            {
                selectionsOrderedByIndex.Add(list.IndexOf(i), selections.IndexOf(i));
            }

            //Exit if we are attempting to move items behind the top element
            if (selectionsOrderedByIndex.Any(o => o.Key < topIndex))
            {
                return;
            }

            //In some cases, we are unable to retrieve the items if we retrieve them after they are removed from the list
            var itemsToInsert = selections.Select(o => o).ToArray();

            //The target index to insert the selections on
            int target = variation < 1 ? topIndex : list.Count - 1;

            // Processing order is descending when moving down and ascending when moving up, so
            // each RemoveAt/Insert pair leaves the indexes of the items still to be processed
            // unchanged.
            foreach (var s in selectionsOrderedByIndex)
            {
                list.RemoveAt(s.Key);

                //Special 'Up' and 'Down' variations
                if (variation == -1 || variation == 1)
                {
                    // For a single step, the item is reinserted one place from its original index.
                    list.Insert(s.Key + variation, itemsToInsert[s.Value]);
                }
                else
                {
                    list.Insert(target, itemsToInsert[s.Value]);
                    // Top inserts consecutively from topIndex downward. Any other variation
                    // (Bottom) fills backward from the end.
                    if (variation == 0)
                    {
                        target++;
                    }
                    else
                    {
                        target--;
                    }
                }
            }
        }

        /// <summary>
        /// Checks if the given list can move the provided selection
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="selections"></param>
        /// <param name="howToMove"></param>
        /// <returns></returns>
        public static bool CanMove<T>(this IList<T> list, IList<T> selections, int howToMove, int topIndex = 0) where T : class
        {
            if (list == null || list.Count < 1 || selections == null || selections.Count < 1)
            {
                return false;
            }

            // IndexOf returns -1 for an item that is not in the list, which makes min below
            // topIndex and returns false.
            int min = selections.Min(o => list.IndexOf(o));
            int max = selections.Max(o => list.IndexOf(o));

            if (min < topIndex)
            {
                return false;
            }

            // Up or Top is impossible when a selection already sits at topIndex.
            if (howToMove <= 0 && min == topIndex)
            {
                return false;
            }

            // I know, hack with -1 here and a min == topIndex down there. It will fix itself
            // once the extension method is changed to take in consideration the current list selected item
            if (howToMove > 0 && max >= list.Count - 1)
            {
                return false;
            }

            return true;
        }

        public static bool CanMove<T>(this IList<T> list, T item, int howToMove) where T : class
        {
            // A list of fewer than two items has nowhere to move anything.
            if (list == null || list.Count < 2)
            {
                return false;
            }

            var index = list.IndexOf(item);

            // This is a Bottom request for an item that is already last.
            if (index + 1 == howToMove && howToMove == list.Bottom())
            {
                return false;
            }

            // This is a Top request (0) for the item at index 0.
            if (index == howToMove && howToMove == list.Top())
            {
                return false;
            }

            //Recalculate to save some if statements
            index += howToMove;

            if (howToMove != list.Bottom() && (index < 0 || index >= list.Count))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Moves an item after an instance has been found, where <paramref name="conditionToFindAfterWhat"/> has returned true.
        /// </summary>
        /// <typeparam name="T">The type of the source objects.</typeparam>
        /// <param name="list">The data source.</param>
        /// <param name="item">The item to move.</param>
        /// <param name="conditionToFindAfterWhat">A binary predicate that tests if the item should be after this element</param>
        public static void MoveAfterLast<T>(this IList<T> list, T item, System.Predicate<T> conditionToFindAfterWhat) where T : class
        {
            if (item == null || conditionToFindAfterWhat == null)
            {
                return;
            }

            // The anchor is searched for before the item is removed, so the item itself can match
            // the predicate. In that case it is reinserted at its own position.
            var itemToRemoveAfter = list.LastOrDefault(i => conditionToFindAfterWhat(i));
            var originalIndex = list.IndexOf(item);

            // Remove
            if (list.Contains(item))
            {
                list.Remove(item);
            }

            if (itemToRemoveAfter != null && Equals(itemToRemoveAfter, item))
            {
                list.Insert(originalIndex, item);
                return;
            }

            // Found nothing to move after, put it on top
            if (itemToRemoveAfter == null)
            {
                list.Insert(0, item);
                return;
            }

            var newIndex = list.IndexOf(itemToRemoveAfter) + 1;

            // If the last element is the item we're moving, we append it at the end
            if (newIndex == list.Count)
            {
                list.Add(item);
                return;
            }

            // Insert it after the selected item
            list.Insert(newIndex, item);
        }
    }
}
