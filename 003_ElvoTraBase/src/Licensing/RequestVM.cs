/*
 * View model for the request form: six labelled text parameters that RequestUserInfo.FromVM reads,
 * plus four ActionCommand properties and a caption, all null until assigned from outside.
 */
namespace ElvoTra.Base.Licensing
{
    public class RequestVM
    {
        public StringParameter FullName { get; } = new StringParameter( "Full Name" );

        /// <summary>
        /// The label reads "Company / Institute", while the request mail heads the same value
        /// "Company / University".
        /// </summary>
        public StringParameter Company { get; } = new StringParameter( "Company / Institute" );

        public StringParameter Department { get; } = new StringParameter( "Department" );

        public StringParameter City { get; } = new StringParameter( "City" );

        public StringParameter Country { get; } = new StringParameter( "Country" );

        public StringParameter Reason { get; } = new StringParameter( "Reason" );

        public ActionCommand RequestElvoTraProjectCommand { get; set; }

        public ActionCommand RequestElvoTraProjectPlusCommand { get; set; }

        public ActionCommand SaveToFileCommand { get; set; }

        public ActionCommand SendMailCommand { get; set; }

        public string Caption { get; set; }
    }
}
