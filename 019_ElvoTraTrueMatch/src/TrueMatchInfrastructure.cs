/*
 * Builds one DatabaseManager and a DatabaseEditor on top of it, and serves that same manager as
 * the source of default options. When disposed, it saves those options before it disposes the
 * manager.
 */
using System;
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.TrueMatch
{
    public class TrueMatchInfrastructure : IDisposable
    {
        public static readonly Guid TrueMatchAppGUID = new Guid("E67B727C-2EFC-4231-9AFB-213C2CCD71E8");

        public static TrueMatchInfrastructure Create(bool aIsTrueMatchLicensed)
        {
            return new TrueMatchInfrastructure(DatabaseManager.CreateNew(aIsTrueMatchLicensed));
        }

        private TrueMatchInfrastructure(DatabaseManager aDatabaseManager)
        {
            DatabaseManager = aDatabaseManager;
            DatabaseEditor = new DatabaseEditor(DatabaseManager);
            // The manager itself provides the default options. That is why Dispose saves the
            // options before it disposes the manager.
            DefaultOptionsProvider = DatabaseManager;
        }

        public void Dispose()
        {
            DefaultOptionsProvider.DefaultOptions.SaveToFile();
            DatabaseManager.Dispose();
        }

        public DatabaseManager DatabaseManager { get; }

        public DatabaseEditor DatabaseEditor { get; }

        public IDefaultOptionsProvider DefaultOptionsProvider { get; private set; }
    }
}
