/*
 * Holds the outcome of grouping and counting: the group column name, an optional sort category, a
 * color palette, the groups, and one Category per counted column. ResultSorter reorders each
 * category's GroupCounts with the same index permutation it applies to Groups, so the two are read
 * in parallel by index. Every property except Group.ColorOrNull is get-only and is set in a
 * constructor.
 */
using System.Collections.Generic;
using System.Windows.Media;
using ElvoTra.Base;

namespace ElvoTra.ParticleScout.Report.CategoryCounter
{
    public class Results
    {
        public Results(string aGroupsCategoryName, string aSortCategoryOrNull, ColorsWithDefault aColors,
                       List<Group> aGroups, List<Category> aCategories)
        {
            GroupsCategoryName = aGroupsCategoryName;
            SortCategoryOrNull = aSortCategoryOrNull;
            Colors = aColors;
            Groups = aGroups;
            Categories = aCategories;
        }

        public string GroupsCategoryName { get; }
        public string SortCategoryOrNull { get; }
        public ColorsWithDefault Colors { get; }
        public List<Group> Groups { get; }
        public List<Category> Categories { get; }

        public Category GetCategoryByNameOrThrow(string aCategoryName)
        {
            // Matching uses exact, case-sensitive string equality, and a null from SingleOrNull
            // becomes an ElvoTraParseException that names the category.
            Category category = Categories.SingleOrNull(x => x.CategoryName == aCategoryName);

            if (category == null)
                throw new ElvoTraParseException("Category \"" + aCategoryName + "\" not found!");

            return category;
        }

        /// <summary>
        /// The count for one group within a category, together with the objects that produced it.
        /// </summary>
        public class GroupCounts
        {
            public GroupCounts(List<object> aGroupObjects, double aCount)
            {
                GroupObjects = aGroupObjects;
                Count = aCount;
            }

            public List<object> GroupObjects { get; }
            public double Count { get; }
        }

        public class Group
        {
            public Group(string aGroupName, List<object> aValueObjects, Color? aColorOrNull = null, GroupPosition aGroupPosition = GroupPosition.Default)
            {
                GroupName = aGroupName;
                GroupObjects = aValueObjects;

                ColorOrNull = aColorOrNull;
                Position = aGroupPosition;
            }

            public string GroupName { get; }
            public List<object> GroupObjects { get; }

            /// <summary>
            /// The only settable property, so a group's color can be assigned after the group is
            /// constructed.
            /// </summary>
            public Color? ColorOrNull { get; set; }
            public GroupPosition Position { get; }
        }

        public class Category
        {
            public Category(string aCategoryName, List<object> aCategoryObjects, List<GroupCounts> aGroupCounts, Color? aColorOrNull = null, string aStringFormatOrNull = null)
            {
                CategoryName = aCategoryName;
                CategoryObjects = aCategoryObjects;
                GroupCounts = aGroupCounts;

                ColorOrNull = aColorOrNull;
                StringFormatOrNull = aStringFormatOrNull;
            }

            public string CategoryName { get; }
            public List<object> CategoryObjects { get; }
            public List<GroupCounts> GroupCounts { get; }

            public Color? ColorOrNull { get; }
            public string StringFormatOrNull { get; }
        }

        /// <summary>
        /// Default groups follow the chosen sort, and ResultSorter moves Top and Bottom groups to
        /// the start or end after sorting.
        /// </summary>
        public enum GroupPosition
        {
            Default,
            Top,
            Bottom,
        }
    }

    /// <summary>
    /// An optional default color plus a list of colors, which ResultSorter passes through
    /// unchanged.
    /// </summary>
    public class ColorsWithDefault
    {
        public ColorsWithDefault(Color? aDefaultColorOrNull, List<Color> aColors)
        {
            DefaultColorOrNull = aDefaultColorOrNull;
            Colors = aColors;
        }

        public Color? DefaultColorOrNull { get; }
        public List<Color> Colors { get; }
    }
}
