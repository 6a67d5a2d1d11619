/*
 * Fixed set of the requester's details plus the requested software kind, which RequestCreator
 * writes into both the readable and the encrypted part of a request. FromVM copies the current
 * Value of each RequestVM text parameter, and the kind is passed in separately because the view
 * model has no property for it.
 */
namespace ElvoTra.Base.Licensing
{
    public class RequestUserInfo
    {
        public RequestUserInfo( string aFullName, string aCompany, string aDepartment, string aCity, string aCountry, string aReason, RequestedSoftwareKind aRequestedSoftwareKind )
        {
            FullName = aFullName;
            Company = aCompany;
            Department = aDepartment;
            City = aCity;
            Country = aCountry;
            Reason = aReason;
            RequestedSoftwareKind = aRequestedSoftwareKind;
        }

        public string FullName { get; }

        public string Company { get; }

        public string Department { get; }

        public string City { get; }

        public string Country { get; }

        public string Reason { get; }

        public RequestedSoftwareKind RequestedSoftwareKind { get; }

        public static RequestUserInfo FromVM( RequestVM aVM, RequestedSoftwareKind aSoftwareRequestKind )
        {
            return new RequestUserInfo( aVM.FullName.Value, aVM.Company.Value, aVM.Department.Value, aVM.City.Value, aVM.Country.Value, aVM.Reason.Value, aSoftwareRequestKind );
        }
    }
}
