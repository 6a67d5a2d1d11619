/*
 * Sorts value objects into named categories by testing every object against every category's
 * condition. It produces one result list per setting, in setting order. CreateCategories walks the
 * objects in the outer loop and the settings in the inner loop, so one object can land in several
 * categories. A setting without a condition takes every object. CategorySetting also carries
 * counting, color, format and norm data that travel with the setting, and CategoryResult pairs the
 * setting's name with the objects it collected.
 */
using System.Linq;
using System.Collections.Generic;
using System.Linq.Dynamic.Core;
using System.Threading;

namespace ElvoTra.ParticleScout.Report.CategoryCounter
{
    using ElvoTra.ParticleScout.Report.XmlClasses;
    using System.Windows.Media;
    using ElvoTra.Base;

    public static class Categorizer
    {
        public class CategorySetting
        {

            public CategorySetting(string aName, DelegateWithExpression aConditionMethodOrNull = null, DelegateWithExpression aCountValueMethodOrNull = null, Color? aColorOrnull = null, string aStringFormatOrNull = null, XmlNormMode aNormMode = XmlNormMode.None)
            {
                Name = aName;
                ConditionMethodOrNull = aConditionMethodOrNull;
                CountMethodOrNull = aCountValueMethodOrNull;
                ColorOrNull = aColorOrnull;
                StringFormatOrNull = aStringFormatOrNull;
                NormMode = aNormMode;
            }

            public string Name { get; }
            /// <summary>
            /// Signature Method: bool Condition(object aParticle, ValueProvider.IValues aValues)
            /// </summary>
            public DelegateWithExpression ConditionMethodOrNull { get; }
            /// <summary>
            /// Signature Method: double Count(object aParticle, ValueProvider.IValues aValues)
            /// </summary>
            public DelegateWithExpression CountMethodOrNull { get; }
            public Color? ColorOrNull { get; }
            public string StringFormatOrNull { get; }
            public XmlNormMode NormMode { get; }
        }

        public class CategoryResult
        {
            public CategoryResult(string aCategoryName, List<object> aCategoryValueObjects)
            {
                CategoryName = aCategoryName;
                CategoryValueObjects = aCategoryValueObjects;
            }

            public string CategoryName { get; }
            public List<object> CategoryValueObjects { get; }
        }


        public static List<CategoryResult> CreateCategories(List<ValueObjectWithValues> aValueObjectsWithValues, List<CategorySetting> aCategorySettings, CancellationToken ct)
        {
            // Each setting gets its own fresh list, matched by position rather than by name, so
            // two settings with the same name still yield two separate results.
            var categories = aCategorySettings.Select(x => new { x.Name, x.ConditionMethodOrNull, Objects = new List<object>() }).ToList();

            foreach (var valueObject in aValueObjectsWithValues)
            {
                // Checked once per object, so cancellation takes effect between objects, never
                // midway through one object's conditions.
                ct.ThrowIfCancellationRequested();

                foreach (var category in categories)
                {
                    // A null condition counts as met, and a condition that throws or returns a
                    // non-bool surfaces as an ElvoTraParseException from InvokeHelper.
                    if (InvokeHelper.InvokeBoolOrTrue(valueObject.Values, category.ConditionMethodOrNull))
                        category.Objects.Add(valueObject.ValueObject);
                }
            }

            return categories.Select(x => new CategoryResult(x.Name, x.Objects)).ToList();
        }
    }
}
