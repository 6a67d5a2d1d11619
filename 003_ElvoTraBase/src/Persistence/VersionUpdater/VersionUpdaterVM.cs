/*
 * Holds the found source and target items together with heading and footer texts for the updater
 * dialog. RunUpgradeProcess overrides these texts when the caller passes its own.
 */
using System.Collections.Generic;

namespace ElvoTra.Base.Persistence.VersionUpdater
{
	public class VersionUpdaterVM : VMBase
    {
        public VersionUpdaterVM(IEnumerable<SourceAndTargetVM> aList)
        {
            VersionUpdateInfoList = aList;
        }

        public IEnumerable<SourceAndTargetVM> VersionUpdateInfoList { get; }


        private string footerString = @"Do you want to copy the selected settings ?";
        public string FooterString
        {
            get { return footerString; }
            set
            {
                // The change notification is raised only when the value actually differs, so
                // assigning the same text again stays silent.
                if (footerString != value)
                {
                    footerString = value;
                    PropChanged(nameof(FooterString));
                }
            }
        }

        private string headingString = @"Found the following settings:";
        public string HeadingString
        {
            get { return headingString; }
            set
            {
                // Setting the heading to its current value raises no notification either.
                if (headingString != value)
                {
                    headingString = value;
                    PropChanged(nameof(HeadingString));
                }
            }
        }

    }
}
