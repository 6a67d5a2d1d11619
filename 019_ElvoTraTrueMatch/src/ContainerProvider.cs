using Castle.Windsor;
using ElvoTra.HDF5Database;
using ElvoTra.STJapanDatabase;
using ObveVel.libDecryptLibraryNet;

namespace ElvoTra.TrueMatch
{
    /// <summary>
    /// Holds the Windsor containers that build the database files. The HDF5 and the ST Japan
    /// installers each add the typed factory facility and register the same sample and spectrum
    /// types, so each gets a container of its own. Both are made on first use.
    /// </summary>
    public static class ContainerProvider
    {
        private static readonly object lockObject = new object();
        private static WindsorContainer hdf5Container;
        private static WindsorContainer stJapanContainer;

        /// <summary>
        /// Handed to every decrypt library that the ST Japan container creates; empty leaves the
        /// library uninitialised.
        /// </summary>
        public static string STJapanInitString { get; set; } = string.Empty;

        public static IWindsorContainer HDF5Container
        {
            get
            {
                lock (lockObject)
                {
                    if (hdf5Container == null)
                    {
                        hdf5Container = new WindsorContainer();
                        hdf5Container.Install(new HDF5WindsorInstaller());
                    }
                    return hdf5Container;
                }
            }
        }

        public static IWindsorContainer STJapanContainer
        {
            get
            {
                lock (lockObject)
                {
                    if (stJapanContainer == null)
                    {
                        stJapanContainer = new WindsorContainer();
                        stJapanContainer.Kernel.ComponentCreated += (model, instance) =>
                        {
                            if (instance is ReadLibrary library && !string.IsNullOrEmpty(STJapanInitString))
                                library.Init(STJapanInitString);
                        };
                        stJapanContainer.Install(new STJapanWindsorInstaller());
                    }
                    return stJapanContainer;
                }
            }
        }

        /// <summary>
        /// A new, unopened database file of the given type.
        /// </summary>
        public static IDatabaseFile CreateDatabaseFile(DatabaseType aType)
        {
            return aType == DatabaseType.STJapan
                ? STJapanContainer.Resolve<IDatabaseFile>("STJapanDatabaseFile")
                : HDF5Container.Resolve<IDatabaseFile>(HDF5WindsorInstaller.HDF5DatabaseFileString);
        }

        /// <summary>
        /// Releases both containers; the next use makes new ones.
        /// </summary>
        public static void Dispose()
        {
            lock (lockObject)
            {
                hdf5Container?.Dispose();
                stJapanContainer?.Dispose();
                hdf5Container = null;
                stJapanContainer = null;
            }
        }
    }
}
