using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Collections
{
    /// <summary>
    /// Provides extensions for collections.
    /// </summary>
    public static class Extensions
    {
        #region QuickSelect

        /// <summary>
        /// Returns a new collection containing the <paramref name="count"/>
        /// smallest items of the <paramref name="enumerable"/>.
        /// </summary>
        /// <typeparam name="T">The type of the items.</typeparam>
        /// <param name="enumerable">The collection for which to select the smallest items.</param>
        /// <param name="count">The number of smallest items to extract.</param>
        /// <returns>A new collection containing the extracted items.</returns>
        public static IEnumerable<T> QuickSelect<T>(this IEnumerable<T> enumerable, int count) where T : IComparable<T>
        {
            return enumerable.QuickSelect(count, (a, b) => a.CompareTo(b));
        }

        /// <summary>
        /// Returns a new collection containing the <paramref name="count"/>
        /// smallest items of the <paramref name="enumerable"/> using a custom
        /// comparer.
        /// </summary>
        /// <typeparam name="T">The type of the items.</typeparam>
        /// <param name="enumerable">The collection for which to select the smallest items.</param>
        /// <param name="count">The number of smallest items to extract.</param>
        /// <param name="comparer">Comparer used to sort the collection.</param>
        /// <returns>A new collection containing the extracted items.</returns>
        public static IEnumerable<T> QuickSelect<T>(this IEnumerable<T> enumerable, int count, IComparer<T> comparer)
        {
            return enumerable.QuickSelect(count, comparer.Compare);
        }

        /// <summary>
        /// Returns a new collection containing the <paramref name="count"/>
        /// smallest items of the <paramref name="enumerable"/> using a custom
        /// comparator.
        /// </summary>
        /// <typeparam name="T">The type of the items.</typeparam>
        /// <param name="enumerable">The collection for which to select the smallest items.</param>
        /// <param name="count">The number of smallest items to extract.</param>
        /// <param name="comparator">Function used to compare items.</param>
        /// <returns>A new collection containing the extracted items.</returns>
        public static IEnumerable<T> QuickSelect<T>(this IEnumerable<T> enumerable, int count, Func<T, T, int> comparator)
        {
            // The source is copied once so partitioning can reorder it in place without touching
            // the caller's collection.
            var list = enumerable.ToList();
            // When count covers the whole sequence there is nothing to select. The source itself
            // is returned unsorted and is enumerated again by the caller.
            if (list.Count <= count)
            {
                return enumerable;
            }

            // Afterwards the first count positions hold the count smallest items in no particular
            // order, and Take returns just those. [5, 1, 4, 2, 3] with count 2 yields 1 and 2 in
            // some order.
            QuickSelectRecurse(list, count, 0, list.Count - 1, comparator);
            return list.Take(count);
        }

        /// <summary>
        /// Partitions a range in a list using a pivot.
        /// </summary>
        /// <typeparam name="T">The type of items in the list.</typeparam>
        /// <param name="list">The list containing the range to partition.</param>
        /// <param name="left">The first index of the range.</param>
        /// <param name="right">The last index of the range.</param>
        /// <param name="pivotIndex">The index representing the pivot.</param>
        /// <param name="comparision">The comparison to use when comparing items in the list.</param>
        /// <returns></returns>
        private static int Partition<T>(List<T> list, int left, int right, int pivotIndex, Func<T, T, int> comparision)
        {
            // The pivot is parked at right so the scan over left..right-1 never moves it.
            var pivot = list[pivotIndex];
            list[pivotIndex] = list[right];
            list[right] = pivot;

            var storeIndex = left;
            for (int i = left; i < right; i++)
            {
                // Strictly smaller items are swapped to the front; items equal to the pivot stay
                // on the right side.
                if (comparision(list[i], pivot) < 0)
                {
                    var temp = list[i];
                    list[i] = list[storeIndex];
                    list[storeIndex] = temp;
                    storeIndex++;
                };
            }

            // Swapping the pivot into storeIndex puts it at its final sorted place: everything in
            // left..storeIndex-1 is smaller, and nothing after it is smaller. [3, 1, 2] with pivot
            // index 1 (value 1) is parked as [3, 2, 1]; nothing is smaller, so the pivot moves to
            // 0, giving [1, 2, 3], and 0 is returned.
            var temp2 = list[storeIndex];
            list[storeIndex] = list[right];
            list[right] = temp2;

            return storeIndex;
        }

        /// <summary>
        /// Computes a pivot index for a list range.
        /// </summary>
        /// <typeparam name="T">The type of items in the list.</typeparam>
        /// <param name="list">The list containing the range for which to find the pivot.</param>
        /// <param name="left">The first index of the range.</param>
        /// <param name="right">The last index of the range.</param>
        /// <returns>A pivot index.</returns>
        private static int Pivot<T>(List<T> list, int left, int right)
        {
            // Middle of the range, rounded down: left 3 and right 8 give 5. For input that is
            // already sorted or reversed, this picks the median value.
            return (left + right) / 2;
        }

        /// <summary>
        /// Recursively runs the partitioning function until all ranges are partitioned.
        /// </summary>
        /// <typeparam name="T">The type of items in the list.</typeparam>
        /// <param name="list">The list containing the ranges to be partitioned.</param>
        /// <param name="count">The number of elements that should be retrieved.</param>
        /// <param name="left">The first index of the range.</param>
        /// <param name="right">The last index of the range.</param>
        /// <param name="comparison">The comparison used to sort the items in the list.</param>
        private static void QuickSelectRecurse<T>(List<T> list, int count, int left, int right, Func<T, T, int> comparison)
        {
            // A one-item range is already in place.
            if (left == right)
            {
                return;
            }

            var pivot = Pivot(list, left, right);
            pivot = Partition(list, left, right, pivot, comparison);

            // The pivot sits at index count, so positions 0..count-1 already hold the count
            // smallest items and the search stops.
            if (count == pivot)
            {
                return;
            }

            // Only the side holding the boundary at count is partitioned further; the other side
            // stays unordered.
            if (count < pivot)
            {
                QuickSelectRecurse(list, count, left, pivot - 1, comparison);
            }
            else
            {
                QuickSelectRecurse(list, count, pivot + 1, right, comparison);
            }
        }

        #endregion

        #region PartialSort

        /// <summary>
        /// Sorts the elements of a list using a partial sorting algorithm that recursively
        /// partitions the list until the first <paramref name="count"/> items are each in
        /// their correct location.
        /// </summary>
        /// <typeparam name="T">The type of items in the list.</typeparam>
        /// <param name="enumerable">The collection to be partially sorted.</param>
        /// <param name="count">The number of elements to sort.</param>
        /// <returns>The elements of the list in ascending order via partial sorting.</returns>
        /// <remarks>
        /// This method is considerably faster than sorting the entire array when <paramref name="count"/>
        /// is considerably less than the number of elements in the list.
        /// </remarks>
        public static IEnumerable<T> PartialSort<T>(this IEnumerable<T> enumerable, int count) where T : IComparable<T>
        {
            return enumerable.PartialSort(count, (a, b) => a.CompareTo(b));
        }

        /// <summary>
        /// Sorts the elements of a list using a partial sorting algorithm that recursively
        /// partitions the list until the first <paramref name="count"/> items are each in
        /// their correct location. Uses a custom comparer.
        /// </summary>
        /// <typeparam name="T">The type of items in the list.</typeparam>
        /// <param name="enumerable">The collection to be partially sorted.</param>
        /// <param name="count">The number of elements to sort.</param>
        /// <param name="comparer">The comparer used to determine element order.</param>
        /// <returns>The elements of the list in ascending order via partial sorting.</returns>
        /// <remarks>
        /// This method is considerably faster than sorting the entire array when <paramref name="count"/>
        /// is considerably less than the number of elements in the list.
        /// </remarks>
        public static IEnumerable<T> PartialSort<T>(this IEnumerable<T> enumerable, int count, IComparer<T> comparer)
        {
            return enumerable.PartialSort(count, comparer.Compare);
        }

        /// <summary>
        /// Sorts the elements of a list using a partial sorting algorithm that recursively
        /// partitions the list until the first <paramref name="count"/> items are each in
        /// their correct location. Uses a custom comparison.
        /// </summary>
        /// <typeparam name="T">The type of items in the list.</typeparam>
        /// <param name="enumerable">The collection to be partially sorted.</param>
        /// <param name="count">The number of elements to sort.</param>
        /// <param name="comparison">The comparison used to determine element order.</param>
        /// <returns>The elements of the list in ascending order via partial sorting.</returns>
        /// <remarks>
        /// This method is considerably faster than sorting the entire array when <paramref name="count"/>
        /// is considerably less than the number of elements in the list.
        /// </remarks>
        public static IEnumerable<T> PartialSort<T>(this IEnumerable<T> enumerable, int count, Func<T, T, int> comparison)
        {
            // Copies the source. An empty source gives right = -1, so no partitioning runs.
            var list = enumerable.ToList();
            PartialSortRecurse(list, count, 0, list.Count - 1, comparison);
            // Only the first count items are returned, in ascending order. A count above the
            // length returns the whole sequence fully sorted.
            return list.Take(count);
        }

        /// <summary>
        /// Recursively runs the partitioning function until all ranges are partitioned
        /// </summary>
        /// <typeparam name="T">The type of items in the list.</typeparam>
        /// <param name="list">The list containing the ranges to be partitioned.</param>
        /// <param name="count">Only sort the first count items.</param>
        /// <param name="left">The first index of the range.</param>
        /// <param name="right">The last index of the range.</param>
        /// <param name="comparison">The comparison used to sort the items in the list.</param>
        private static void PartialSortRecurse<T>(List<T> list, int count, int left, int right, Func<T, T, int> comparison)
        {
            // Ranges of zero or one item need no work. This also ends the pivot - 1 and pivot + 1
            // calls at the range edges.
            if (left < right)
            {
                var pivot = Pivot(list, left, right);
                pivot = Partition(list, left, right, pivot, comparison);

                // The left side always recurses, since any position left of the pivot may be among
                // the first count.
                PartialSortRecurse(list, count, left, pivot - 1, comparison);
                // The right side is sorted only if it reaches into the first count positions. With
                // count 3 and the pivot landing at 5, indices 6 onward are skipped.
                if (pivot < count - 1)
                {
                    PartialSortRecurse(list, count, pivot + 1, right, comparison);
                }
            }
        }

        #endregion
    }
}
