/*
 * Builds, by reflection over the UserRight type, a lookup from each UserRightCategory to the
 * rights tagged with it through UserRightCategoryAttribute. The lookup is computed once, when
 * AllCategories is first initialized. The result is sorted by category value, and each entry keeps
 * its rights in a set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;


namespace ElvoTra.Base.UserManagement
{
    #region UserRightCategoryAttribute

    class UserRightCategoryAttribute : Attribute
    {
        /// <summary>
        /// A single argument binds to this overload rather than the params one, so the empty check
        /// below does not run for it.
        /// </summary>
        public UserRightCategoryAttribute(UserRightCategory aCategory)
        {
            this.Categories = new List<UserRightCategory>() { aCategory };
        }

        public UserRightCategoryAttribute( params UserRightCategory[] aCategories)
        {
            if (aCategories == null || !aCategories.Any())
            {
                throw new ArgumentNullException("aCategories");
            }

            this.Categories = aCategories;
        }
        public IEnumerable<UserRightCategory> Categories{get;}
    }
    #endregion

    #region UserRightCategoryNameAndRights
    /// <summary> Contains information about a <see cref="UserRightCategory"/>. </summary>
    class UserRightCategoryNameAndRights
    {

        public UserRightCategoryNameAndRights (UserRightCategory aCategory, params UserRight[] aRights)
        {
            this.Category = aCategory;
            this.Rights = new HashSet<UserRight>(aRights);
        }

        /// <summary> User right category. </summary>
        public UserRightCategory Category
        {
            get;
        }

        /// <summary> User rights that belong to the <see cref="Category"/>. </summary>
        public IEnumerable<UserRight> Rights
        {
            get;
        }

        /// <summary> All categories with all belonging user rights. </summary>
        public static IEnumerable<UserRightCategoryNameAndRights> AllCategories { get; } = createAllCategories();

        private static IEnumerable<UserRightCategoryNameAndRights> createAllCategories()
        {
            var dictionary = new Dictionary<UserRightCategory, List<UserRight>>();

            var fields = typeof(UserRight).GetFields();
            foreach (var fieldInfo in fields)
            {
                // Only fields typed as UserRight are considered; any other public field on the
                // type is skipped.
                if (fieldInfo.FieldType == typeof(UserRight))
                {
                    var categoryAttributes = fieldInfo.GetCustomAttributes(typeof(UserRightCategoryAttribute), false).Cast<UserRightCategoryAttribute>().ToList();
                    if (!categoryAttributes.Any())
                    {
                        // Every UserRight field must carry a category. Because this runs from a
                        // static initializer, callers see the error wrapped in a
                        // TypeInitializationException.
                        throw new Exception("UserRight \"" + fieldInfo.Name + "\" has no UserRightCategoryAttribute !");
                    }

                    var allCategories = categoryAttributes.SelectMany(x => x.Categories).ToList();
                    
                    // A right tagged with several categories is added to each of them. A category
                    // listed twice adds the right twice, and the HashSet in the constructor
                    // collapses the duplicate.
                    foreach (var category in allCategories)
                    {
                        if (!dictionary.ContainsKey(category))
                        {
                            dictionary[category] = new List<UserRight>();
                        }
                        var userRight = (UserRight)fieldInfo.GetValue(null);
                        dictionary[category].Add(userRight);
                    }
                }

            }

            // Categories are sorted by their numeric value cast to uint; a category that no right
            // is tagged with does not appear.
            return dictionary.OrderBy(x => (uint)x.Key).Select(x => new UserRightCategoryNameAndRights(x.Key, x.Value.ToArray())).ToList();
        }

    }

    #endregion
}
