/*
 * Reorders the groups of a Results object by group name or by one category's counts, then pins
 * groups marked Top or Bottom to the ends. SortResults builds a permutation of group indices and
 * adjusts it for positional groups. It applies that same permutation to the group list and to
 * every category's GroupCounts, so counts stay aligned with their groups. A new Results with new
 * lists is returned, while the Group objects and each category's object list are shared with the
 * input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ElvoTra.Base;

namespace ElvoTra.ParticleScout.Report.CategoryCounter
{
    using static Results;

    public static class ResultSorter
    {
        public static Results SortResults(Results aResults, string aSortCategoryNameOrNull)
        {
            // Index 0 stands for the group column and index k for category k-1; with categories A
            // and B, sorting by "B" gives index 2 and category index 1.
            List<string> allNames = new List<string>();
            allNames.Add(aResults.GroupsCategoryName);
            allNames.AddRange(aResults.Categories.Select(x => x.CategoryName).ToList());

            int sortCategoryIndex = -1;
            if (!string.IsNullOrWhiteSpace(aSortCategoryNameOrNull))
            {
                sortCategoryIndex = allNames.FindIndex(x => x == aSortCategoryNameOrNull);
                // An unknown name is an error, while a null or whitespace name means the current
                // order is kept.
                if (sortCategoryIndex == -1)
                    throw new SortCategoryNotFoundException("Unknown SortCategory \"" + aSortCategoryNameOrNull + "\"");
            }

            bool isNoSortDefined = sortCategoryIndex == -1;
            bool isGroupColumn = sortCategoryIndex == 0;

            List<int> sortedGroupIndices;
            if (isNoSortDefined)
                sortedGroupIndices = Enumerable.Range(0, aResults.Groups.Count).ToList();
            else if (isGroupColumn)
                sortedGroupIndices = getSortForGroupColumn(aResults.Groups);
            else
            {
                int categoryIndex = sortCategoryIndex - 1;
                sortedGroupIndices = getSortForCategoryColumn(aResults.Categories[categoryIndex]);
            }

            changeSortPositionForGroupsWithDefinedPosition(aResults.Groups, sortedGroupIndices);

            // Slot i receives the group at sortedGroupIndices[i], and the category counts below
            // use the same mapping, relying on each category having one count per group.
            List<Group> sortedGroups = aResults.Groups.Select((x, i) => aResults.Groups[sortedGroupIndices[i]]).ToList();
            List<Category> sortedCategory = aResults.Categories.Select(x => new Category(x.CategoryName, x.CategoryObjects,
                                                                                     x.GroupCounts.Select((gc, i) => x.GroupCounts[sortedGroupIndices[i]]).ToList(), x.ColorOrNull, x.StringFormatOrNull)).ToList();
            return new Results(aResults.GroupsCategoryName, aResults.SortCategoryOrNull, aResults.Colors, sortedGroups, sortedCategory);
        }

        private static List<int> getSortForGroupColumn(List<Group> aGroups)
        {
            string[] groupNames = aGroups.Select(x => x.GroupName).ToList().ToArray();
            int[] sortedGroupIndices = SortTools.IndexSort(groupNames, false);
            return sortedGroupIndices.ToList();
        }

        private static List<int> getSortForCategoryColumn(Category aCategory)
        {
            double[] values = aCategory.GroupCounts.Select(x => x.Count).ToArray();
            int[] sortedGroupIndices = SortTools.IndexSort(values, true);
            return sortedGroupIndices.ToList();
        }

        static void changeSortPositionForGroupsWithDefinedPosition(List<Group> aGroups, List<int> aSortedGroupIndices)
        {
            // Groups are visited in list order and each Top group is inserted at the front, so
            // several Top groups end up in reverse order: groups [X Top, Y, Z Top] with order
            // [0,1,2] become [2,0,1], while Bottom groups are appended in list order.
            var positionalGroups = aGroups.Where(x => x.Position != GroupPosition.Default).Select((x, i) => new { Group = x, IndexInGroupResults = i }).ToList();
            foreach (var aPositionalGroup in positionalGroups)
            {
                // The lookup is by reference, so it finds the exact Group instance from aGroups.
                int groupIndex = aGroups.FindIndex(x => x == aPositionalGroup.Group);
                int sortedGroupIndex = aSortedGroupIndices.IndexOf(groupIndex);
                if (sortedGroupIndex != -1)
                {
                    int indexToMove = aSortedGroupIndices[sortedGroupIndex];
                    aSortedGroupIndices.RemoveAt(sortedGroupIndex);

                    if (aPositionalGroup.Group.Position == GroupPosition.Bottom)
                        aSortedGroupIndices.Add(indexToMove);
                    else if (aPositionalGroup.Group.Position == GroupPosition.Top)
                        aSortedGroupIndices.Insert(0, indexToMove);
                }
            }
        }

        [Serializable]
        public class SortCategoryNotFoundException : Exception
        {
            public SortCategoryNotFoundException() { }
            public SortCategoryNotFoundException(string message) : base(message) { }
            public SortCategoryNotFoundException(string message, Exception innerException) : base(message, innerException) { }
            protected SortCategoryNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        }
    }
}
