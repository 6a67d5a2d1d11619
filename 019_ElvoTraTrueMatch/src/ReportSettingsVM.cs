/*
 * Exposes the report options to the UI as parameter objects, a caption string, an entry collection
 * and commands. The commands are settable and left null here. ReportSettings assigns them and
 * subscribes to the parameters' change events to keep its config in step.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ElvoTra.Base;

namespace ElvoTra.TrueMatch
{
    public class ReportSettingsVM : VMBase
    {
        public BoolParameter ShowUserSpectrum { get; } = new BoolParameter("Show User Spectrum", true);
        public BoolParameter ShowDatabaseSpectrum { get; } = new BoolParameter("Show Database Spectrum", true);
        public BoolParameter ShowMixPartSpectra { get; } = new BoolParameter("Show Mix Part Spectra", true) { Description = "On a 2/3-Component Search, shows all Spectra used for mixture" };
        public BoolParameter ShowHitList { get; } = new BoolParameter("Show Hit List");
        public BoolParameter ShowSearchInfo { get; } = new BoolParameter("Show Infos about the Search", true);
        public BoolParameter UseHeader { get; } = new BoolParameter("Use Header", true);

        private string caption;
        public event Action OnCaptionChange;
        /// <summary>
        /// Caption is a plain string rather than a parameter object, so it raises its own
        /// OnCaptionChange. Both notifications fire only when the value actually differs.
        /// </summary>
        public string Caption
        {
            get => caption;
            set
            {
                if (caption != value)
                {
                    caption = value;
                    PropChanged();
                    OnCaptionChange?.Invoke();
                }
            }
        }

        public StringParameter LogoFileName { get; } = new StringParameter("Logo File Name", "ElvoTraLogo.png");
        public ActionCommand ChangeLogoFileNameCommand { get; set; }
        public ActionCommand UseElvoTraLogoCommand { get; set; }
        public BoolParameter UseFooter { get; } = new BoolParameter("Use Footer", true);
        /// <summary>
        /// Starts from the current user name. ReportSettings does not link this value to the
        /// config.
        /// </summary>
        public StringParameter UserName { get; } = new StringParameter("User Name", WindowsUserHelper.CurrentUserName); 

        /// <summary>
        /// ReportSettings listens to CollectionChanged on this collection and rewrites its config
        /// whenever entries are added or removed.
        /// </summary>
        public ObservableCollection<SamplePropertyReportEntryVM> SamplePropertyReportEntries { get; } = new ObservableCollection<SamplePropertyReportEntryVM>();

        public ActionCommand AddSamplePropertyReportEntryCommand { get; set;}

        public ActionCommand<SamplePropertyReportEntryVM> DeleteEntryCommand { get; set; }

        public EnumParameter<PropertyDataKind> PropertyDataReportKind { get; } = new EnumParameter<PropertyDataKind>("Sample Properties", PropertyDataKind.All);

        private List<string> possibleMetaDataList;
        /// <summary>
        /// Change detection compares references, so assigning the same list again after editing it
        /// raises no notification.
        /// </summary>
        public List<string> PossibleMetaDataList
        {
            get => possibleMetaDataList;
            set
            {
                if(possibleMetaDataList != value)
                {
                    possibleMetaDataList = value;
                    PropChanged();
                }
            }
        }
    }
}
