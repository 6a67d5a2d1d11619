/*
 * Builds an object name by scanning a format text left to right. Bracketed commands are replaced
 * with the sample name, the zero-padded counter, the object type's long or short name, extra
 * information or a delimiter, and all other characters are copied as they are. A delimiter is
 * added only after non-empty text that does not already end with it, and one trailing delimiter is
 * cut at the end. As a result, commands that produce nothing leave no doubled or dangling
 * separators.
 */
namespace ElvoTra.COM.Miscellaneous
{
    using System.Collections.Generic;
    using ElvoTra.Base;

    public static class ObjectDataNameCreator
    {
        /// <summary>
        /// Short names for [ms]; a type missing from this table makes getShortName throw
        /// KeyNotFoundException, and the long-name table below behaves the same way.
        /// </summary>
        private static readonly Dictionary<ProjectManagerObjectType, string> shortNameDict = new Dictionary<ProjectManagerObjectType, string>()
            {
                {ProjectManagerObjectType.VideoImage, "VidImg"},
                {ProjectManagerObjectType.VideoStacking, "VidImgF"},
                {ProjectManagerObjectType.VideoStitching, "VidStit"},
                {ProjectManagerObjectType.VideoStitchingHQ, "VidStitHQ"},
                {ProjectManagerObjectType.VideoStitchingAndStacking, "VidStitF"},
                {ProjectManagerObjectType.VideoStitchingAndStackingHQ, "VidStitFHQ"},
            };

        private static readonly Dictionary<ProjectManagerObjectType, string> longNameDict = new Dictionary<ProjectManagerObjectType, string>()
            {
                {ProjectManagerObjectType.VideoImage, "Video Image"},
                {ProjectManagerObjectType.VideoStacking, "Video Image Foc"},
                {ProjectManagerObjectType.VideoStitching, "Video Stitch"},
                {ProjectManagerObjectType.VideoStitchingHQ, "Video Stitch HQ"},
                {ProjectManagerObjectType.VideoStitchingAndStacking, "Video Stitch Foc"},
                {ProjectManagerObjectType.VideoStitchingAndStackingHQ, "Video Stitch Foc HQ"},
            };

        /// <summary>
        /// Example with the dummy parameter (sample "Dummy Name", counter 42, delimiter "--",
        /// format "[s][d][p][d][m][d][c3][d][ch][cha[]][d][i]"), type VideoImage and information
        /// "x". [s] gives "Dummy Name" and [d] adds "--". [p] adds nothing, and the next [d] is
        /// skipped because the text already ends in "--". Then "Video Image--042--" follows, the
        /// empty commands add nothing, the last [d] is skipped, and [i] ends with "Dummy
        /// Name--Video Image--042--x". With empty information the trailing "--" is trimmed.
        /// </summary>
        public static string Create(ProjectManagerObjectNamingParameter namingParameter, ProjectManagerObjectType objectType, string information)
        {
            var result = "";
            var delimiterLength = namingParameter.Delimiter.Length;

            for (var i = 0; i < namingParameter.FormatText.Length; i++)
            {
                int nextpos;
                // Each branch tests one command at position i, and a match sets nextpos just past
                // it. [p], [ch], [cha] and [cha[]] match but add no text.
                if (isCommand(namingParameter.FormatText, i, "[[]", out nextpos))
                {
                    result = result + "[";
                }
                else if (isCommand(namingParameter.FormatText, i, "[]]", out nextpos))
                {
                    result = result + "]";
                }
                else if (isCommand(namingParameter.FormatText, i, "[c2]", out nextpos))
                {
                    // Counter 42 becomes "42" for [c2], "042" for [c3] and "00042" for [c5]; a
                    // counter with more digits than requested is written in full.
                    result = result + intToStrFixedSize(namingParameter.Counter, 2);
                }
                else if (isCommand(namingParameter.FormatText, i, "[c3]", out nextpos))
                {
                    result = result + intToStrFixedSize(namingParameter.Counter, 3);
                }
                else if (isCommand(namingParameter.FormatText, i, "[c4]", out nextpos))
                {
                    result = result + intToStrFixedSize(namingParameter.Counter, 4);
                }
                else if (isCommand(namingParameter.FormatText, i, "[c5]", out nextpos))
                {
                    result = result + intToStrFixedSize(namingParameter.Counter, 5);
                }
                else if (isCommand(namingParameter.FormatText, i, "[s]", out nextpos))
                {
                    result = result + namingParameter.SampleName;
                }
                else if (isCommand(namingParameter.FormatText, i, "[p]", out nextpos))
                {
                }
                else if (isCommand(namingParameter.FormatText, i, "[d]", out nextpos))
                {
                    // Skipped at the start and directly after another delimiter, so "[d][d]"
                    // yields one delimiter; an empty delimiter never appends anything.
                    if ((result != string.Empty) && (result.Length >= delimiterLength) && (result.Substring(result.Length - delimiterLength, delimiterLength) != namingParameter.Delimiter))
                    {
                        result = result + namingParameter.Delimiter;
                    }
                }
                else if (isCommand(namingParameter.FormatText, i, "[m]", out nextpos))
                {
                    result = result + getLongName(objectType);
                }
                else if (isCommand(namingParameter.FormatText, i, "[ms]", out nextpos))
                {
                    result = result + getShortName(objectType);
                }
                else if (isCommand(namingParameter.FormatText, i, "[ch]", out nextpos))
                {
                }
                else if (isCommand(namingParameter.FormatText, i, "[cha]", out nextpos))
                {
                }
                else if (isCommand(namingParameter.FormatText, i, "[cha[]]", out nextpos))
                {
                }
                else if (isCommand(namingParameter.FormatText, i, "[i]", out nextpos))
                {
                    result = result + information;
                }
                else
                {
                    // Copies one unmatched character; nextpos must be set here because every
                    // failed isCommand left it at 0.
                    result = result + namingParameter.FormatText.Substring(i, 1);
                    nextpos = i + 1;
                }

                // Steps back by one because the loop's i++ runs next, so scanning resumes exactly
                // at nextpos.
                i = nextpos - 1;
            }

            if (result.Length >= delimiterLength && result.Substring(result.Length - delimiterLength, delimiterLength) == namingParameter.Delimiter)
            {
                result = result.Substring(0, result.Length - delimiterLength);
            }

            return result;
        }

        private static bool isCommand(string aFormatText, int aCurrentFormatPosition, string aCommand, out int aNextFormatPosition)
        {
            // Returns false when the command would run past the end of the format text, so
            // Substring is never called out of range.
            if (aCurrentFormatPosition + aCommand.Length > aFormatText.Length)
            {
                aNextFormatPosition = 0;
                return false;
            }

            var result = aFormatText.Substring(aCurrentFormatPosition, aCommand.Length).EqualsIgnoreCase(aCommand);
            if (result)
            {
                aNextFormatPosition = aCurrentFormatPosition + aCommand.Length;
                return result;
            }

            aNextFormatPosition = 0;
            return result;
        }

        private static string intToStrFixedSize(int aInt, int numberOfDigits)
        {
            return aInt.ToString("D" + numberOfDigits.ToString());
        }

        private static string getShortName(ProjectManagerObjectType objectType)
        {
            return shortNameDict[objectType];
        }

        private static string getLongName(ProjectManagerObjectType objectType)
        {
            return longNameDict[objectType];
        }
    }
}
