/*
 * Builds the plain-text body of a license request mail: a fixed greeting, a readable
 * service-information section, and an encrypted block holding the same data in key=value form.
 * CreateRequest is the public entry; it calls getServiceInformationForEmail, which assembles the
 * readable lines and places the result of createEncryptedBlock between the *RequestBlockStart* and
 * *RequestBlockEnd* marker lines. The encrypted block joins program and MAC lines, license lines
 * and user lines, runs them through SimpleCrypting, and passes the ciphertext to
 * StringHelper.WrapString with width 40. Every list is turned into text by joining its entries
 * with "\n".
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvoTra.Base.Licensing
{
    public static class RequestCreator
    {
        /// <summary>
        /// Key handed to SimpleCrypting.EncryptString when the request block is encrypted.
        /// </summary>
        private const ulong RequestEncryptionKeyPlaceholder = 0UL;

        /// <summary>
        /// aLicenses is enumerated several times, in createLicenseInfo and again in
        /// createLicenseInfoForEncryption, so it should yield the same items on each pass.
        /// </summary>
        public static string CreateRequest( IEnumerable<License> aLicenses, RequestUserInfo aRequestUserInfo, IEnumerable<NetworkInterfaceInfo> aNetworkInterfaces )
        {
            // Each entry becomes one line, so the two trailing empty strings leave blank lines
            // between the closing words and the service section.
            List<string> mainEmail = new List<string> { "Dear Sir or Madam,", "", "please send me a License Key for " + aRequestUserInfo.RequestedSoftwareKind.ToProductName() + ".", "", "Yours sincerely", "", "" };
            List<string> serviceInfo = getServiceInformationForEmail( aLicenses, aRequestUserInfo, aNetworkInterfaces );
            mainEmail.AddRange( serviceInfo );
            mainEmail.Add( "" );
            string retVal = StringHelper.StringListToString( mainEmail, "\n" );
            return retVal;
        }

        private static List<string> getServiceInformationForEmail( IEnumerable<License> aLicenses, RequestUserInfo aRequestUserInfo, IEnumerable<NetworkInterfaceInfo> aNetworkInterfaces )
        {
            // The same separator line opens and closes the section, framing the service
            // information inside the mail.
            string sep = "===== ElvoTra Service Information =====";
            List<string> allInfos = new List<string> { sep, "" };
            List<string> licenseInfo = createLicenseInfo( aLicenses );
            allInfos.AddRange( licenseInfo );
            string nameAndVersion = ElvoTraApplicationNameAndVersion.ApplicationName + " " + ElvoTraApplicationNameAndVersion.ApplicationBuildVersionAndOptionalFlags;
            allInfos.Add( "Program Version: " + nameAndVersion );
            allInfos.Add( "" );
            List<string> requestInfo = createRequestInfo( aRequestUserInfo );
            allInfos.AddRange( requestInfo );
            allInfos.Add( "" );
            allInfos.Add( "" );
            // Marks where the encrypted lines start; the block itself and the end marker follow as
            // their own entries.
            allInfos.Add( "*RequestBlockStart*" );
            string encryptedBlock = createEncryptedBlock( aLicenses, aRequestUserInfo, aNetworkInterfaces );
            allInfos.Add( encryptedBlock );
            allInfos.Add( "*RequestBlockEnd*" );
            allInfos.Add( "" );
            allInfos.Add( sep );
            return allInfos;
        }

        private static List<string> createLicenseInfo( IEnumerable<License> aLicenses )
        {
            // Distinct drops repeated IDs, so two licenses sharing service ID S1 give "S1" rather
            // than "S1,S1"; with no licenses the value is empty but the line is still written.
            string serviceID = string.Join( ",", aLicenses.Select( x => x.ServiceID ).Distinct() );
            string licenseID = string.Join( ",", aLicenses.Select( x => x.LicenseID ).Distinct() );
            string systemIDOrNull = null;
            // System IDs pass through NotNull and Distinct; when none remain, the System ID line
            // is left out, while the Service ID and License ID lines are always added.
            IEnumerable<string> systemIDs = aLicenses.Select( x => x.SystemID ).NotNull().Distinct();
            if ( systemIDs.Any() )
            {
                systemIDOrNull = string.Join( ",", systemIDs );
            }

            List<string> infos = new List<string>();
            if ( systemIDOrNull != null )
            {
                infos.Add( "System ID: " + systemIDOrNull );
            }

            infos.Add( "Service ID: " + serviceID );
            infos.Add( "License ID: " + licenseID );
            return infos;
        }

        /// <summary>
        /// Readable copy of the user fields; the software appears by product name here, whereas the
        /// encrypted copy uses the enum name.
        /// </summary>
        private static List<string> createRequestInfo( RequestUserInfo aRequestUserInfo )
        {
            List<string> infos = new List<string>
            {
                "Full Name: " + aRequestUserInfo.FullName,
                "Company / University: " + aRequestUserInfo.Company,
                "Department: " + aRequestUserInfo.Department,
                "City: " + aRequestUserInfo.City,
                "Country: " + aRequestUserInfo.Country,
                "Reason: " + aRequestUserInfo.Reason,
                "Requested Software: " + aRequestUserInfo.RequestedSoftwareKind.ToProductName()
            };
            return infos;
        }

        private static string createEncryptedBlock( IEnumerable<License> aLicenses, RequestUserInfo aRequestUserInfo, IEnumerable<NetworkInterfaceInfo> aNetworkInterfaces )
        {
            List<string> programNameAndMACAddresses = createProgramNameAndMACAddressesForEncryption( aNetworkInterfaces );
            List<string> licenseInfo = createLicenseInfoForEncryption( aLicenses );
            List<string> requestInfo = createRequestInfoForEncryption( aRequestUserInfo );

            // The text to encrypt lists program and MAC lines first, then license lines, then user
            // lines.
            string infos = StringHelper.StringListToString( programNameAndMACAddresses.Concat( licenseInfo ).Concat( requestInfo ).ToList(), "\n" );

            // Characters are replaced before encryption, so free-text fields such as Reason can
            // differ in the encrypted copy from the readable lines.
            infos = SimpleCrypting.ReplaceNotAllowedChars( infos );
            // The ciphertext is wrapped at width 40 with "\n", so it sits in the mail as a column
            // of short lines.
            string encryptedInfos = StringHelper.WrapString( SimpleCrypting.EncryptString( RequestEncryptionKeyPlaceholder, infos ), 40, "\n" );
            return encryptedInfos;
        }

        /// <summary>
        /// Uses the enum member name from ToString rather than ToProductName, so the value names
        /// the kind itself and not its display text.
        /// </summary>
        private static List<string> createRequestInfoForEncryption( RequestUserInfo aRequestUserInfo )
        {
            List<string> infos = new List<string>
            {
                "RequestFullName=" + aRequestUserInfo.FullName,
                "RequestCompanyUniversity=" + aRequestUserInfo.Company,
                "RequestDepartment=" + aRequestUserInfo.Department,
                "RequestCity=" + aRequestUserInfo.City,
                "RequestCountry=" + aRequestUserInfo.Country,
                "RequestReason=" + aRequestUserInfo.Reason,
                "RequestSoftware=" + aRequestUserInfo.RequestedSoftwareKind.ToString()
            };
            return infos;
        }

        /// <summary>
        /// Index i numbers the keys; two interfaces give Mac0, InfoMac0, Mac1, InfoMac1. MAC
        /// addresses are upper-cased with the invariant culture, so their case does not depend on
        /// the input.
        /// </summary>
        private static List<string> createProgramNameAndMACAddressesForEncryption( IEnumerable<NetworkInterfaceInfo> aNetworkInterfaces )
        {
            List<string> infos = new List<string>();
            infos.Add( "Program=" + ElvoTraApplicationNameAndVersion.ApplicationName );
            infos.Add( "ProgramVersion=" + ElvoTraApplicationNameAndVersion.ApplicationBuildVersionAndOptionalFlags );

            List<NetworkInterfaceInfo> interfaces = aNetworkInterfaces.ToList();
            for ( var i = 0; i < interfaces.Count; i++ )
            {
                NetworkInterfaceInfo networkInterface = interfaces[i];
                infos.Add( "Mac" + i + "=" + networkInterface.MacAddress.ToUpperInvariant() );
                infos.Add( "InfoMac" + i + "=" + networkInterface.Description );
            }

            return infos;
        }

        /// <summary>
        /// Keys carry the license position; the second license yields LicenseID1 and ServiceID1,
        /// plus SystemID1 only when its system ID is not null, so SystemID indices can have gaps.
        /// </summary>
        private static List<string> createLicenseInfoForEncryption( IEnumerable<License> aLicenses )
        {
            List<string> infos = new List<string>();
            List<License> licenses = aLicenses.ToList();
            for ( var i = 0; i < licenses.Count; i++ )
            {
                License license = licenses[i];
                infos.Add( "LicenseID" + i + "=" + license.LicenseID );
                infos.Add( "ServiceID" + i + "=" + license.ServiceID );
                string systemIDOrNull = license.SystemID;
                if ( systemIDOrNull != null )
                {
                    infos.Add( "SystemID" + i + "=" + systemIDOrNull );
                }
            }

            return infos;
        }
    }
}
