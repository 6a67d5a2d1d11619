/*
 * Maps a report template's XML onto plain serializable classes and turns parts of it into runtime
 * objects. FromElvoTraXml first passes the raw text through ReplaceXMLEscapesInQuotes and then
 * deserializes the result into XmlRoot, which holds one or more Data sections and a Style. Each
 * Data section carries its display elements, categories, groups and colors. Field initializers are
 * the values used when an attribute or element is absent. XmlToCategoryConverter compiles a
 * category's Condition and Count text into delegates for a CategorySetting. XmlToColorsConverter
 * builds a palette and hands out its colors one by one, then falls back to a default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base;
using System.Xml.Serialization;
using System.Windows.Media;
using ElvoTra.ParticleScout.Report.CategoryCounter;
using ElvoTra.ParticleScout.Data;
using static ElvoTra.ParticleScout.Report.CategoryCounter.Categorizer;
using ElvoTra.Base.Basics.ExpressionParser;

namespace ElvoTra.ParticleScout.Report.XmlClasses
{
    /// <summary>
    /// Root of a template: the document element must be named "ElvoTra".
    /// </summary>
    [XmlRoot(ElementName = "ElvoTra")]
    public class XmlRoot
    {
        /// <summary>
        /// Every Data element under the root becomes one entry, in document order.
        /// </summary>
        [XmlElement(ElementName = "Data")]
        public List<XmlData> AllDataElements;
        /// <summary>
        /// Initialized up front, so a template with no Style element still gets the default style
        /// values below.
        /// </summary>
        [XmlElement(ElementName = "Style")]
        public XmlStyle XmlStyle = new XmlStyle();

        /// <summary>
        /// The escape replacement has to run before deserialization, because only its output is
        /// handed to DeserializeXml.
        /// </summary>
        public static XmlRoot FromElvoTraXml(string aXml)
        {
            var correctXmlString = XmlDeserializer.ReplaceXMLEscapesInQuotes(aXml);
            return XmlDeserializer.DeserializeXml<XmlRoot>(correctXmlString);
        }
    }

    /// <summary>
    /// Global look of the rendered report. Colors and thicknesses stay as strings here and are
    /// interpreted elsewhere. CaptionPlacement has no initializer, so a missing attribute leaves it
    /// at the enum's default value.
    /// </summary>
    public class XmlStyle
    {
        [XmlAttribute]
        public double ScaleFactor = 1;
        [XmlAttribute]
        public bool ShowCaptions = true;
        [XmlAttribute("CaptionBackground")]
        public string CaptionBackgroundOrNull = "#11000000";
        [XmlAttribute]
        public double CaptionFontSize = 14;
        [XmlAttribute]
        public string CaptionBorderThickness = "0, 0, 0, 0";
        [XmlAttribute("CaptionBorderColor")]
        public string CaptionBorderColorOrNull = "Transparent";
        [XmlAttribute("ElementBackground")]
        public string ElementBackgroundOrNull = "Transparent";
        [XmlAttribute("CanvasBackground")]
        public string CanvasBackgroundOrNull = "White";
        [XmlAttribute]
        public XmlTopOrBottom CaptionPlacement;
    }

    /// <summary>
    /// One Data section. The five XmlElement attributes on DisplayElements let Map, Table, Bars,
    /// Pie and Thumbnail children share one list in document order, and the element name picks the
    /// concrete subclass.
    /// </summary>
    public class XmlData
    {
        /// <summary>
        /// Gets all the display elements that are in this particular group.
        /// </summary>
        [XmlElement(Type = typeof(XmlMap), ElementName = "Map")]
        [XmlElement(Type = typeof(XmlTable), ElementName = "Table")]
        [XmlElement(Type = typeof(XmlBars), ElementName = "Bars")]
        [XmlElement(Type = typeof(XmlPie), ElementName = "Pie")]
        [XmlElement(Type = typeof(XmlThumbnail), ElementName = "Thumbnail")]
        public List<XmlDisplayBase> DisplayElements;

        [XmlElement(ElementName = "Colors")]
        public XmlColors ColorsOrnull;
        [XmlAttribute("SortCategory")]
        public string SortCategoryOrNull;

        [XmlElement(ElementName = "Category")]
        public List<XmlCategory> Categories;

        [XmlElement(ElementName = "DynamicGroup")]
        public List<XmlDynamicGroup> DynamicGroups;

        [XmlElement(ElementName = "NamedGroup")]
        public List<XmlNamedGroup> NamedGroups;

        /// <summary>
        /// Rebuilt on every read and never serialized. Dynamic groups always come before named
        /// groups, whatever their order in the XML. A null list is skipped, so the result is never
        /// null; it is empty when neither kind is present.
        /// </summary>
        [XmlIgnore]
        public List<XmlGroup> AllGroups 
        { 
            get
            { 
                var result = new List<XmlGroup>();
                if(DynamicGroups != null)
                {
                    result.AddRange(DynamicGroups);
                }
                
                if (NamedGroups != null)
                {
                    result.AddRange(NamedGroups);
                }

                return result;
            }
        }

        /// <summary>
        /// Defaults to an empty string, not null, when the attribute is missing.
        /// </summary>
        [XmlAttribute]
        public string GroupCategoryName = "";
    }

    /// <summary>
    /// Palette for one Data section. XmlToColorsConverter.Convert turns it into a
    /// ColorsWithDefault.
    /// </summary>
    public class XmlColors
    {
        [XmlAttribute]
        public string DefaultColor;

        [XmlElement(ElementName = "Color")]
        public List<XmlColor> Colors;
    }

    public class XmlColor
    {
        [XmlAttribute]
        public string Value;
    }

    /// <summary>
    /// Raw text of one category. Condition and Count stay as expression strings until
    /// XmlToCategoryConverter.Convert parses them.
    /// </summary>
    public class XmlCategory
    {
        [XmlAttribute]
        public string Name;

        [XmlAttribute("Condition")]
        public string ConditionOrNull;

        [XmlAttribute("Count")]
        public string CountOrNull;

        [XmlAttribute("Color")]
        public string ColorOrNull;

        [XmlAttribute("StringFormat")]
        public string StringFormatOrNull;

        /// <summary>
        /// With no initializer, a missing NormMode attribute gives the enum's default value.
        /// </summary>
        [XmlAttribute]
        public XmlNormMode NormMode;
    }



    /// <summary>
    /// Empty base type, so that AllGroups can hold dynamic and named groups in one list.
    /// </summary>
    public abstract class XmlGroup
    {
    }

    public class XmlDynamicGroup : XmlGroup
    {
        [XmlAttribute]
        public string NameExpression;

        [XmlAttribute("Condition")]
        public string ConditionOrNull;
    }

    public class XmlNamedGroup : XmlGroup
    {
        [XmlAttribute]
        public string Name;

        [XmlAttribute("Condition")]
        public string ConditionOrNull;

        [XmlAttribute("Color")]
        public string ColorOrNull;

        /// <summary>
        /// Explicitly set to Default when the attribute is absent.
        /// </summary>
        [XmlAttribute]
        public XmlNamedGroupPosition Position = XmlNamedGroupPosition.Default;
    }

    public class XmlHideCategory
    {
        [XmlAttribute]
        public string Name;
    }

    /// <summary>
    /// Attributes shared by every display element. The bool flags are false unless the template
    /// sets them.
    /// </summary>
    public class XmlDisplayBase
    {
        [XmlAttribute("Caption")]
        public string CaptionOrNull;
        [XmlAttribute]
        public bool SideBySide;
        [XmlAttribute]
        public bool ShowEmptyGroups;
        [XmlAttribute]
        public bool ShowEmptyCategories;
        [XmlAttribute]
        public bool InvertData;
        [XmlElement(ElementName = "HideCategory")]
        public List<XmlHideCategory> CategoriesToHide;
    }

    /// <summary>
    /// ColumnWidth and MasterColumnWidth have no initializer, so they are 0 when omitted. The other
    /// cell settings default to the strings shown.
    /// </summary>
    public class XmlTable : XmlDisplayBase
    {
        [XmlAttribute]
        public double ColumnWidth;
        [XmlAttribute]
        public double MasterColumnWidth;
        [XmlAttribute]
        public double HeadingColorOpacity = 0.5;
        [XmlAttribute("CellBackground")]
        public string CellBackgroundOrNull = "#19000000";
        [XmlAttribute("CellBorderColor")]
        public string CellBorderColorOrNull = "Transparent";
        [XmlAttribute("CellBorderThickness")]
        public string CellBorderThicknessOrNull = "1";
        [XmlAttribute("CellPadding")]
        public string CellPaddingOrNull = "2";
    }

    /// <summary>
    /// ImageOpacity defaults to 0 while MaskOpacity defaults to 1, so each must be set explicitly
    /// if the other value is wanted.
    /// </summary>
    public class XmlMap : XmlDisplayBase
    {
        [XmlAttribute]
        public double ImageOpacity;
       
        [XmlAttribute("ValueCategory")]
        public string ValueCategoryOrNull;
        [XmlAttribute("ValueStringFormat")]
        public string ValueStringFormatOrNull;
        [XmlAttribute("Background")]
        public string BackgroundOrNull = "Transparent";
        [XmlAttribute]
        public double MaskOpacity = 1;
        [XmlAttribute]
        public int Width = 400;
        [XmlAttribute]
        public XmlLegendType LegendType = XmlLegendType.NameAndValue;

        [XmlAttribute]
        public bool ShowScaleBar = true;
        [XmlAttribute]
        public string ScaleBarBackground = "White";
        [XmlAttribute]
        public string ScaleBarForeground = "Blue";
        [XmlAttribute]
        public string ScaleBarVerticalAlignment = "Bottom";
        [XmlAttribute]
        public string ScaleBarHorizontalAlignment = "Left";
    }

    /// <summary>
    /// Bar chart settings. It defaults to a 500 by 300 size and 45-degree x-axis labels.
    /// </summary>
    public class XmlBars : XmlDisplayBase
    {
        [XmlAttribute]
        public bool BarsSideBySide;
        [XmlAttribute]
        public bool Normalize;
        
        [XmlAttribute]
        public double Width = 500;
        [XmlAttribute]
        public double Height = 300;
        [XmlAttribute("ValueCategory")]
        public string ValueCategoryOrNull;
        [XmlAttribute("ValueStringFormat")]
        public string ValueStringFormatOrNull;
        [XmlAttribute]
        public double BarWidth = 0.7;
        [XmlAttribute]
        public double XAxisLabelRotation = 45;
        [XmlAttribute]
        public XmlLegendType LegendType = XmlLegendType.NameAndValue;
    }

    public class XmlPie : XmlDisplayBase
    {
        [XmlAttribute]
        public double Width = 300;
        [XmlAttribute]
        public double Height = 300;
        [XmlAttribute("ValueCategory")]
        public string ValueCategoryOrNull;
        [XmlAttribute("ValueStringFormat")]
        public string ValueStringFormatOrNull;
        [XmlAttribute("BorderColor")]
        public string BorderColorOrNull = "White";
        [XmlAttribute]
        public double BorderThickness = 1;
        [XmlAttribute]
        public XmlLegendType LegendType = XmlLegendType.NameAndValue;

        [XmlAttribute]
        public XmlPieLabelStyle OutsideLabelStyle;
        [XmlAttribute]
        public XmlPieLabelStyle InsideLabelStyle;
    }

    /// <summary>
    /// Thumbnail view settings. By default it shows 2 thumbnails and 3 entries, and both axes are
    /// hidden.
    /// </summary>
    public class XmlThumbnail : XmlDisplayBase
    {
        [XmlAttribute]
        public string XAxisTitle;
        [XmlAttribute]
        public int NumberOfEntries = 3;
        [XmlAttribute]
        public int NumberOfThumbnails = 2;
        [XmlAttribute]
        public int ThumbnailWidth = 60;
        [XmlAttribute]
        public int SpectrumWidth = 400;
        [XmlAttribute]
        public int SpectrumHeight = 60;
        [XmlAttribute]
        public bool ShowXAxis;
        [XmlAttribute]
        public bool ShowYAxis;
        [XmlAttribute("SortThumbnailsBy")]
        public string SortThumbnailsByOrNull;
        [XmlAttribute("SortSpectraBy")]
        public string SortSpectraByOrNull;
    }
    
    static class XmlToCategoryConverter
    {
        /// <summary>
        /// Builds a CategorySetting in this order: color text, Name check, Condition, then Count. A
        /// Name that is null or whitespace throws ElvoTraParseException. A Condition or Count that
        /// is null or whitespace leaves its delegate null.
        /// </summary>
        public static CategorySetting Convert(XmlCategory aCategory, IEnumerable<ExpressionParserVariable> aVariables)
        {
            var color = ColorHelper.FromStringOrNull(aCategory.ColorOrNull);

            Delegate aboveThresholdDelegate = null;
            Delegate countDelegate = null;
            if(string.IsNullOrWhiteSpace(aCategory.Name))
            {
                throw new ElvoTraParseException("Category missing Name Attribute");
            }

            if(!string.IsNullOrWhiteSpace(aCategory.ConditionOrNull))
            {
                // The Condition is parsed as a bool-valued expression against the caller's
                // variables.
                aboveThresholdDelegate = ExpressionParser.ParseExpression<bool>(aCategory.ConditionOrNull, aVariables);
            }

            if(!string.IsNullOrWhiteSpace(aCategory.CountOrNull))
            {
                // Count is parsed against a copy of the variables plus a "ElvoTraMath" variable,
                // so the caller's variable list is unchanged.
                var newVariables = aVariables.ToList();
                // Its getter returns null for every particle. Only its name and the
                // MathExpressions type are given to the parser.
                var newVariable = ExpressionParserVariable.Create("ElvoTraMath", "DummyDisplayName", (Particle p) => (MathExpressions)null);
                newVariables.Add(newVariable);

                // A Count of "Sum(Area)" becomes "ElvoTraMath.Sum(Area)", a method call on that
                // variable.
                var checkExpression = "ElvoTraMath." + aCategory.CountOrNull;
                try
                {
                    // A parse failure is rethrown with an example and the list of method names
                    // appended. Other exception types propagate unchanged.
                    countDelegate = ExpressionParser.ParseExpression(checkExpression, newVariables, typeof(bool));
                }
                catch (ElvoTraParseException e)
                {
                    throw new ElvoTraParseException($"{e.Message}\nExample: \"Sum(Area)\", Available methods: Min, Max, Sum, Average, Median, StandardDeviation");
                }
                
            }

            // Each wrapper keeps the user's own text. For Count that is, for example, "Sum(Area)",
            // not the prefixed "ElvoTraMath.Sum(Area)".
            DelegateWithExpression above = null;
            DelegateWithExpression count = null;
            if (aboveThresholdDelegate != null && aCategory.ConditionOrNull != null)
            {
                above = new DelegateWithExpression(aboveThresholdDelegate, aCategory.ConditionOrNull);
            }

            if(countDelegate != null && aCategory.CountOrNull != null)
            {
                count = new DelegateWithExpression(countDelegate, aCategory.CountOrNull);
            }

            return new CategorySetting(aCategory.Name, above, count, color, aCategory.StringFormatOrNull, aCategory.NormMode);
        }
    }

    public class XmlToColorsConverter
    {
        /// <summary>
        /// The default color can be null when its text does not parse. Color entries that
        /// FromStringOrNull turns into null are dropped, so the list can be shorter than the number
        /// of Color elements.
        /// </summary>
        public static ColorsWithDefault Convert(XmlColors aXmlColors)
        {
            var defaultColor = ColorHelper.FromStringOrNull(aXmlColors.DefaultColor);

            var availableColors = new List<Color>();

            if (aXmlColors.Colors != null)
            {
                availableColors = aXmlColors.Colors
                    .Select(x => ColorHelper.FromStringOrNull(x.Value))
                    .NotNull()
                    .ToList();
            }

            return new ColorsWithDefault(defaultColor, availableColors);
        }

        /// <summary>
        /// Without a Colors element, the palette is Red, Blue, Lime, Orange, with LightGray as the
        /// default.
        /// </summary>
        public static ColorsWithDefault GetColorsFromXmlOrCreateDefaultColors(XmlColors aColorsOrNull)
        {
            if (aColorsOrNull != null)
            {
                return Convert(aColorsOrNull);
            }

            var availableColors = new List<Color>()
                    {
                        Colors.Red,
                        Colors.Blue,
                        Colors.Lime,
                        Colors.Orange
                    };

            return new ColorsWithDefault(Colors.LightGray, availableColors);
        }

        /// <summary>
        /// The caller owns the index across calls. With 4 colors, indexes 0 to 3 return each color
        /// and move the index up to 4. From then on every call returns the default with aIsRest
        /// true and the index unchanged. If there is no default, it returns null with aIsRest
        /// false.
        /// </summary>
        public static Color? GetNextColorOrNull(ref int aNextColorIndex, out bool aIsRest, ColorsWithDefault aColors)
        {
            Color? colorOrNull = null;
            aIsRest = false;

            if (aNextColorIndex < aColors.Colors.Count)
            {
                colorOrNull = aColors.Colors[aNextColorIndex];
                aNextColorIndex++;
            }
            else if (aColors.DefaultColorOrNull.HasValue)
            {
                colorOrNull = aColors.DefaultColorOrNull;
                aIsRest = true;
            }

            return colorOrNull;
        }
    }
}
