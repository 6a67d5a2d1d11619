/*
 * Defines the categories and the rights of the user management. Each right carries its stored
 * GUID, its categories and its display text as attributes. Two extensions read the display texts
 * back through ElvoTraDescriptionAttribute: one for a right, one for a category. A right may name
 * several categories, so it can appear in more than one group while remaining a single right.
 */
namespace ElvoTra.Base.UserManagement
{
    /// <summary>
    /// Groups the rights in the user rights editor; shown in the order of their values.
    /// </summary>
    public enum UserRightCategory
    {
        /// <summary>
        /// The description is the group header text. Inserting a member renumbers the ones after it
        /// and so changes the group order; stored rights are unaffected, because they are saved by
        /// GUID.
        /// </summary>
        [ElvoTraDescription("Licenses")]
        Licenses,
        [ElvoTraDescription("TrueMatch")]
        TrueMatch,
        [ElvoTraDescription("TrueMatch Databases")]
        Database,
        [ElvoTraDescription("ParticleScout")]
        ParticleScout
    }

    /// <summary>
    /// Every right that the suite checks. The GUID is what the rights file stores, so it never
    /// changes; each value needs a GUID and at least one category.
    /// </summary>
    public enum UserRight
    {
        /// <summary>
        /// A new right needs a GUID not used by any other right. Reusing one would make a grant
        /// stored under that GUID apply to a different right.
        /// </summary>
        [UserRightGUID("9FF38024-31AB-4A7A-8D67-0A4953451A2A"), UserRightCategory(UserRightCategory.Licenses), ElvoTraDescription("Install and delete licenses")]
        InstallDeleteLicenses,
        [UserRightGUID("79C7AC53-87FB-4A23-8280-F5B2DABDE943"), UserRightCategory(UserRightCategory.TrueMatch), ElvoTraDescription("Switch to TrueMatch")]
        TrueMatch,
        [UserRightGUID("5D47A11D-85AB-44C7-BE6F-BD9E6E316B46"), UserRightCategory(UserRightCategory.TrueMatch), ElvoTraDescription("Start TrueMatch")]
        TrueMatch_Start,
        /// <summary>
        /// This right names two categories, so it is listed under both TrueMatch and TrueMatch
        /// Databases.
        /// </summary>
        [UserRightGUID("E9683DB7-5EC3-406B-AE80-7C9DD6A08526"), UserRightCategory(UserRightCategory.TrueMatch, UserRightCategory.Database), ElvoTraDescription("Edit TrueMatch databases")]
        TrueMatch_EditDatabase,
        [UserRightGUID("64F259E9-8AD0-4B06-BDE6-DFF149545946"), UserRightCategory(UserRightCategory.Database), ElvoTraDescription("View database contents and import spectra")]
        DatabaseView,
        [UserRightGUID("61CFE537-2D40-45C6-882F-A276452818C8"), UserRightCategory(UserRightCategory.Database), ElvoTraDescription("Delete spectra and samples of unlocked databases")]
        EditUnlockedDatabase,
        [UserRightGUID("EAF91CD5-DF24-4304-8663-8ED0E999443A"), UserRightCategory(UserRightCategory.Database), ElvoTraDescription("Configure search and edit in the database editor")]
        Search_ConfigureEdit_DatabaseEditor,
        [UserRightGUID("6835D571-3FB0-431B-8E13-2A454D8D2E7C"), UserRightCategory(UserRightCategory.Database), ElvoTraDescription("Open the database manager and create backups")]
        DatabaseManagerView,
        [UserRightGUID("3DCA991E-DC71-4E9D-90E5-BB030A1E12EF"), UserRightCategory(UserRightCategory.Database), ElvoTraDescription("Install, create, rename, remove and restore databases")]
        DatabaseManagerAmendEntries,
        [UserRightGUID("A272C2EC-F42D-4431-8E8E-561B13CBC0A7"), UserRightCategory(UserRightCategory.ParticleScout), ElvoTraDescription("Switch to ParticleScout")]
        ParticleScout,
        [UserRightGUID("22E9DC3A-CA8D-4F78-A2AB-F6485DD57BDC"), UserRightCategory(UserRightCategory.ParticleScout), ElvoTraDescription("Open ParticleScout projects")]
        ParticleScoutProjectOpen
    }

    public static class UserRightDescriptionExtensions
    {
        public static string GetDescriptionOrNull(this UserRight aRight) => ElvoTraDescriptionAttribute.GetDescriptionOrNull(aRight);

        public static string GetDescriptionOrToString(this UserRightCategory aCategory) => ElvoTraDescriptionAttribute.GetDescriptionOrToString(aCategory);
    }
}
