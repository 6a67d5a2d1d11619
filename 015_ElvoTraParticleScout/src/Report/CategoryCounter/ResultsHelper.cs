/*
 * Reshapes category-counter Results for reports. A Results holds groups and categories, and each
 * category carries one GroupCounts entry per group at the same index. Every method that drops,
 * reorders or adds groups therefore rebuilds each category's GroupCounts with the same index
 * selection. The methods build new Results objects instead of editing lists in place, except for
 * the color assignment, which changes the Group objects it is given. RemovePartsByDisplaySettings
 * chains the removal steps according to the display settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.ParticleScout.Report.XmlClasses;

namespace ElvoTra.ParticleScout.Report.CategoryCounter;

internal class ResultsHelper
{
    /// <summary>
    /// Swaps the two axes. Each category becomes a group, and each group becomes a category whose
    /// GroupCounts are the original categories' counts at that group's index. For 2 categories and
    /// 3 groups, the result has 2 groups and 3 categories, each with 2 counts.
    /// </summary>
    internal static Results Invert(Results aResults)
    {
        List<Results.Group> groupsFromCategories = aResults.Categories.Select((Results.Category aCat, int aCatIndex) => new Results.Group(aCat.CategoryName, aCat.CategoryObjects, aCat.ColorOrNull)).ToList();

        List<Results.Category> categoriesFromGroups = aResults.Groups.Select((Results.Group aGroup, int aGroupIndex) =>
        {
            var catCounts = aResults.Categories.Select(x => new Results.GroupCounts(x.GroupCounts[aGroupIndex].GroupObjects.ToList(), x.GroupCounts[aGroupIndex].Count)).ToList();
            return new Results.Category(aGroup.GroupName, aGroup.GroupObjects, catCounts, aGroup.ColorOrNull, null);
        }).ToList();

        // Groups made from uncolored categories take their colors from the palette here.
        SetColorsForColorlessGroups(aResults.Colors, groupsFromCategories);

        return new Results("Categories", aResults.SortCategoryOrNull, aResults.Colors, groupsFromCategories, categoriesFromGroups);
    }

    /// <summary>
    /// The palette index advances only over colorless groups. With groups [red, none, none] and
    /// palette [A, B], the second group gets A and the third gets B. Colorless groups beyond the
    /// palette length stay colorless.
    /// </summary>
    public static void SetColorsForColorlessGroups(ColorsWithDefault aColors, List<Results.Group> aGroups)
    {
        var index = 0;
        foreach (var groupFromCategory in aGroups.Where((Results.Group x) => !x.ColorOrNull.HasValue))
        {
            System.Windows.Media.Color? color;
            color = default;

            if (index < aColors.Colors.Count)
            {
                color = aColors.Colors[index];
            }

            if (color.HasValue)
            {
                groupFromCategory.ColorOrNull = color;
            }

            index++;
        }
    }

    internal static Results RemoveEmptyCategories(Results aResults)
    {
        var cats = aResults.Categories.Where(x => x.CategoryObjects.Any()).ToList();
        return new Results(aResults.GroupsCategoryName, aResults.SortCategoryOrNull, aResults.Colors, aResults.Groups, cats);
    }

    internal static Results RemoveCategoriesByName(Results aResults, List<string> aNamesToRemove)
    {
        // All names are checked before anything is removed, so one missing name makes the whole
        // call throw. The message holds the missing names in quotes, joined by semicolons, for
        // example "A";"B".
        var catNamesNotFound = aNamesToRemove.Where(aName => !aResults.Categories.Any(x => x.CategoryName == aName)).ToList();
        if (catNamesNotFound.Any())
        {
            var notAvalableNames = string.Join(";", catNamesNotFound.Select(x => "\"" + x + "\""));
            throw new NameToRemoveNotFoundException(notAvalableNames);
        }

        var cats = aResults.Categories.Where(x => !aNamesToRemove.Contains(x.CategoryName)).ToList();

        return new Results(aResults.GroupsCategoryName, aResults.SortCategoryOrNull, aResults.Colors, aResults.Groups, cats);
    }

    [Serializable]
    public class NameToRemoveNotFoundException : Exception
    {
        public NameToRemoveNotFoundException()
        {
        }

        public NameToRemoveNotFoundException(string message) : base(message)
        {
        }

        public NameToRemoveNotFoundException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected NameToRemoveNotFoundException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Groups with a color are kept in their order. Colorless groups are merged into one group
    /// named aCombineName with the default color, appended last. A colorless group holding as many
    /// objects as there are distinct objects across all groups is in neither list, so it is left
    /// out of the result. With groups [G0 red, G1 none, G2 none] and category counts [5, 2, 3], the
    /// category ends with counts [5, 5]. If nothing is combined, the input instance is returned
    /// unchanged.
    /// </summary>
    internal static Results CombineLastGroups(Results aResults, string aCombineName)
    {
        var totalNumObjects = aResults.Groups.SelectMany(x => x.GroupObjects).Distinct().Count();

        var indexedGroups = aResults.Groups.Select((x, i) => new { Group = x, Index = i });
        var groupsToKeep = indexedGroups.Where(x => x.Group.ColorOrNull.HasValue); // Only non colorless goups can remain
        var groupsToKeepIndices = groupsToKeep.Select(x => x.Index).ToList();

        // Groups to combine with aCombineName
        var indexedGroups2 = aResults.Groups.Select((x, i) => new { Group = x, Index = i });
        var groupsToCombine = indexedGroups2.Where(x => x.Group.GroupObjects.Count != totalNumObjects && !x.Group.ColorOrNull.HasValue); // Colorless goups will be combined into one
        var groupsToCombineIndices = groupsToCombine.Select(x => x.Index).ToList();

        if (groupsToCombine.Count() == 0)
        {
            return aResults;
        }

        // Combine into aCombineName
        var groupObjects = groupsToCombine.SelectMany(x => x.Group.GroupObjects).ToList();
        var combinedGroup = new Results.Group(aCombineName, groupObjects, aResults.Colors.DefaultColorOrNull);

        var newGroups = groupsToKeep.Select(x => x.Group).ToList();
        newGroups.Add(combinedGroup);

        var newCats = aResults.Categories.Select(aCat =>
        {
            var groupCounts = aCat.GroupCounts.Select((x, i) => new { GroupCount = x, Index = i }).Where(x => groupsToKeepIndices.Contains(x.Index)).Select(x => x.GroupCount).ToList();
            var groupCountsToCombine = aCat.GroupCounts.Select((x, i) => new { GroupCount = x, Index = i }).Where(x => groupsToCombineIndices.Contains(x.Index)).Select(x => x.GroupCount).ToList();
            var combinedGroupObjects = groupCountsToCombine.SelectMany(gctc => gctc.GroupObjects).ToList();
            var combinedCount = groupCountsToCombine.Sum(gctc => gctc.Count);
            var combinedGroupCounts = new Results.GroupCounts(combinedGroupObjects, combinedCount);
            groupCounts.Add(combinedGroupCounts);
            return new Results.Category(aCat.CategoryName, aCat.CategoryObjects, groupCounts, aCat.ColorOrNull, aCat.StringFormatOrNull);
        }).ToList();

        return new Results(aResults.GroupsCategoryName, aResults.SortCategoryOrNull, aResults.Colors, newGroups, newCats);
    }

    /// <summary>
    /// Drops groups with no objects and removes the GroupCounts at the same indices from each
    /// category.
    /// </summary>
    internal static Results RemoveEmptyGroups(Results aResults)
    {
        var indexedGroupsToKeep = aResults.Groups.Select((x, i) => new
        {
            Group = x,
            Index = i
        }).Where(x => x.Group.GroupObjects.Count != 0);

        var groupsToKeepIndices = indexedGroupsToKeep.Select(x => x.Index).ToList();
        var newGroups = indexedGroupsToKeep.Select(x => x.Group).ToList();

        var newCats = aResults.Categories.Select(aCat =>
        {
            var groupCounts = aCat.GroupCounts.Select((x, i) => new { GroupCount = x, Index = i }).Where(x => groupsToKeepIndices.Contains(x.Index)).Select(x => x.GroupCount).ToList();
            return new Results.Category(aCat.CategoryName, aCat.CategoryObjects, groupCounts, aCat.ColorOrNull, aCat.StringFormatOrNull);
        }).ToList();

        return new Results(aResults.GroupsCategoryName, aResults.SortCategoryOrNull, aResults.Colors, newGroups, newCats);
    }

    /// <summary>
    /// The group's objects are all groups' objects concatenated, with duplicates kept. For each
    /// category, the new count is the sum of its existing counts, and its objects are the
    /// category's own objects.
    /// </summary>
    internal static Results AddSumGroup(Results aResults)
    {
        var newGroup = new Results.Group("Total Sum", aResults.Groups.SelectMany(x => x.GroupObjects).ToList(), null, Results.GroupPosition.Bottom);

        var newCats = aResults.Categories.Select(aCategory =>
        {
            var sum = aCategory.GroupCounts.Sum(x => x.Count);

            var newGroupCount = new Results.GroupCounts(aCategory.CategoryObjects.ToList(), sum);

            var groupCounts = aCategory.GroupCounts.ToList();
            groupCounts.Add(newGroupCount);

            return new Results.Category(aCategory.CategoryName, aCategory.CategoryObjects, groupCounts, aCategory.ColorOrNull, aCategory.StringFormatOrNull);
        }).ToList();
        var newGroups = aResults.Groups.ToList();
        newGroups.Add(newGroup);

        return new Results(aResults.GroupsCategoryName, aResults.SortCategoryOrNull, aResults.Colors, newGroups, newCats);
    }

    /// <summary>
    /// The steps run in this order, so a name in CategoriesToHide must still exist after empty
    /// categories are removed, or RemoveCategoriesByName throws. Null names are filtered out first.
    /// </summary>
    internal static Results RemovePartsByDisplaySettings(Results aResults, XmlDisplayBase aXmlDisplayBase)
    {
        if (!aXmlDisplayBase.ShowEmptyCategories)
        {
            aResults = RemoveEmptyCategories(aResults);
        }

        if (!aXmlDisplayBase.ShowEmptyGroups)
        {
            aResults = RemoveEmptyGroups(aResults);
        }

        if (aXmlDisplayBase.CategoriesToHide?.Count > 0)
        {
            aResults = RemoveCategoriesByName(aResults, aXmlDisplayBase.CategoriesToHide.Select(x => x.Name).NotNull().ToList());
        }

        return aResults;
    }
}
