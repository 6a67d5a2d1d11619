/*
 * Builds the report's counter results from particles: it derives filter variables from the first
 * particle, evaluates every particle's values once, and splits the particles into groups and
 * categories using the settings converted from the XML data. Each category then gets one cell per
 * group, so the results form a category-by-group table. A cell holds the particles that are in
 * both the group and the category. Its value is either their count or whatever the category's
 * count expression accumulates, optionally normalized against the same value taken over all
 * particles. The results are then sorted by the sort category, and groups without a color get one
 * from the XML colors or the default colors.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using ctl = System.Collections.Generic;
using ElvoTra.Base;
using ElvoTra.Base.Basics.ExpressionParser;
using ElvoTra.ParticleScout.Data;
using ElvoTra.ParticleScout.Formula;
using ElvoTra.ParticleScout.Report.CategoryCounter;
using static ElvoTra.ParticleScout.Report.CategoryCounter.Categorizer;
using static ElvoTra.ParticleScout.Report.CategoryCounter.Grouper;
using static ElvoTra.ParticleScout.Report.CategoryCounter.Results;
using ElvoTra.ParticleScout.Report.XmlClasses;
using ElvoTra.Base.ImageAlgorithm;

namespace ElvoTra.ParticleScout.Report
{
	internal class CategoryCounterParticles
	{
		/// <summary>
		/// The variables must exist before the group and category settings are converted, because
		/// the converters bind their expressions to them; the token is passed to value evaluation,
		/// categorizing and cell computation.
		/// </summary>
		public static CategoryCounter.Results CreateResults(List<Particle> aParticles, XmlData aXmlData, CancellationToken ct)
		{
			var aVariables = FilterVariableCreator.Create(aParticles.FirstOrNull());
			var aObjects = aParticles.Cast<object>().ToList();
			var aValueObjectsWithValues = CategoryCounter.ValueObjectWithValues.FromValueObjects(aVariables, aObjects,  ct);

			var aGroupSettings = aXmlData.AllGroups.Select(x => XmlToGroupConverter.Convert(x, aVariables)).ToList();
			var aGroups = Grouper.CreateGroups(aValueObjectsWithValues, aGroupSettings);

			var aGroupResults = aGroups.Select(x => createGroupResult(x, aGroupSettings)).ToList();

			var aCategorySettings = aXmlData.Categories.Select(x => XmlToCategoryConverter.Convert(x, aVariables)).ToList();
			var aCats = Categorizer.CreateCategories(aValueObjectsWithValues, aCategorySettings, ct);

			var aCategoryResults = aCats.Select(aCat => createCategoryResult(aCat, aCategorySettings, aValueObjectsWithValues, aGroups, ct)).ToList();
			var aColors = XmlToColorsConverter.GetColorsFromXmlOrCreateDefaultColors(aXmlData.ColorsOrnull);
			var aResults = new CategoryCounter.Results(aXmlData.GroupCategoryName, aXmlData.SortCategoryOrNull, aColors, aGroupResults, aCategoryResults);
			// The return value of SortResults replaces aResults, so the coloring below works on
			// the groups of the sorted result.
			aResults = ResultSorter.SortResults(aResults, aXmlData.SortCategoryOrNull);

			ResultsHelper.SetColorsForColorlessGroups(aColors, aResults.Groups);

			return aResults;
		}

		/// <summary>
		/// The first named group setting whose name matches supplies the color and position; a
		/// group that matches no named setting gets no color and the default position.
		/// </summary>
		private static Results.Group createGroupResult(GroupResult aGroupResult, List<GroupSetting> aGroupSettings)
		{
			var aNamedGroupSetting = aGroupSettings.OfType<NamedGroupSetting>().Where(y => y.Name == aGroupResult.GroupName).FirstOrNull();
			if(aNamedGroupSetting != null)
				return new Results.Group(aGroupResult.GroupName, aGroupResult.GroupValueObjects, aNamedGroupSetting.ColorOrNull, aNamedGroupSetting.Position);
			else
				return new Results.Group(aGroupResult.GroupName, aGroupResult.GroupValueObjects, null, GroupPosition.Default);
		}

		private static Results.Category createCategoryResult(CategoryResult aCategoryResult, List<CategorySetting> aCategorySettings, List<ValueObjectWithValues> aValueObjectsWithValues, List<GroupResult> aGroups, CancellationToken ct)
		{
			// First throws if no setting has this category name, and when names are duplicated the
			// first setting wins.
			var aCategorySetting = aCategorySettings.First(y => y.Name == aCategoryResult.CategoryName);
			var aGroupCounts = createGroupCountsForCategory(aCategoryResult, aValueObjectsWithValues, aGroups, aCategorySetting, ct);

			return new Results.Category(aCategoryResult.CategoryName, aCategoryResult.CategoryValueObjects, aGroupCounts, aCategorySetting.ColorOrNull, aCategorySetting.StringFormatOrNull);
		}

		/// <summary>
		/// The normalization total is computed once per category, not once per cell. The hash set
		/// lets the filter below keep the order of aValueObjectsWithValues, so the objects in a
		/// cell follow that order rather than the group's order.
		/// </summary>
		private static List<GroupCounts> createGroupCountsForCategory(CategoryResult aCat , List<ValueObjectWithValues> aValueObjectsWithValues, List<GroupResult> aGroups, CategorySetting aSetting, CancellationToken ct)
		{
			var aTotalCount = getTotalCountForNormalizationIfNeeded(aValueObjectsWithValues, aSetting);

			return aGroups.Select(aGroup =>
			{
				// Cancellation is checked once per group, before that cell's work.
				ct.ThrowIfCancellationRequested();
				var aObjectsForCatGroup = aGroup.GroupValueObjects.Intersect(aCat.CategoryValueObjects).ToList();
				var aObjectsForCatGroupFast = new HashSet<object>(aObjectsForCatGroup);
				var aValueObjectsInCell = aValueObjectsWithValues.Where(x => aObjectsForCatGroupFast.Contains(x.ValueObject)).ToList();
				var aCount = getCellValue(aValueObjectsInCell, aSetting.CountMethodOrNull);

				aCount = normalizeValueIfNeeded(aSetting, aTotalCount, aCount);

				return new GroupCounts(aValueObjectsInCell.Select(x => x.ValueObject).ToList(), aCount);
			}).ToList();
		}

		/// <summary>
		/// Normalization is skipped when the total is within 1e-10 of zero, which avoids dividing
		/// by zero. Example: a count of 3 against a total of 12 gives 0.25 with Relative1 and 25
		/// with Relative100.
		/// </summary>
		private static double normalizeValueIfNeeded(CategorySetting aSetting, double aTotalCount, double aCount)
		{
			if(Math.Abs(aTotalCount) > 1e-10)
			{
				if(aSetting.NormMode == XmlNormMode.Relative1)
				{
					aCount /= aTotalCount;
				}
				if(aSetting.NormMode == XmlNormMode.Relative100)
				{
					aCount = (aCount / aTotalCount) * 100;
				}
			}

			return aCount;
		}

		/// <summary>
		/// The total is the same cell value taken over every object, so Sum(Area) normalizes
		/// against the total area of all particles. It stays 0 when NormMode is None, which the
		/// normalization step then ignores.
		/// </summary>
		private static double getTotalCountForNormalizationIfNeeded(List<ValueObjectWithValues> aValueObjectsWithValues, CategorySetting aSetting)
		{
			double aTotalCount = 0;
			if(aSetting.NormMode != XmlNormMode.None)
			{
				aTotalCount = getCellValue(aValueObjectsWithValues, aSetting.CountMethodOrNull);
			}

			return aTotalCount;
		}

		/// <summary>
		/// Without an expression the value is the number of objects. With an expression, an empty
		/// cell gives 0 without evaluating anything. Otherwise the delegate runs once per object,
		/// and one shared MathExpressions instance accumulates what the expression feeds it;
		/// GetValue then returns the aggregate. Any failure, including one from GetValue, is
		/// rethrown as ElvoTraParseException together with the expression text.
		/// </summary>
		private static double getCellValue(List<ValueObjectWithValues> aValueObjectsInCell,DelegateWithExpression aCountMethodOrNull)
		{
			if(aCountMethodOrNull == null)
				return aValueObjectsInCell.Count;

			if(aValueObjectsInCell.Count <= 0)
				return 0;

			try
			{
				MathExpressions aMath = new MathExpressions();
				foreach(var aValueObject in aValueObjectsInCell)
				{
					// The delegate receives the object's values in order, followed by the shared
					// accumulator as its last argument, so its parameter list must match that
					// layout.
					var objects = aValueObject.Values.ToList();
					objects.Add(aMath);
					aCountMethodOrNull.Delegate.DynamicInvoke(objects.ToArray());
				}

				return aMath.GetValue();
			}
			catch(Exception ex)
			{
				throw new ElvoTraParseException("Expression must call a math method\n" +
					"(e.g. \"Sum(Area)\". Available Methods: Min, Max, Sum, Average, Median, StandardDeviation)\n" +
					aCountMethodOrNull.ExpressionForErrorHandling + "\nDetails: " + ex.Message);
			}
		}

	}
}
