/*
 * Registers the HDF5 database components with a Windsor container. Sample and spectrum factories
 * are created by the typed factory facility. Samples, spectra and the database file are proxied
 * through the serializing interceptor, so calls on any of them share its process-wide lock. The
 * database file is one component under a fixed name that serves several interfaces. Its flush
 * strategy is bound to the nearest database file, so objects resolved within one file's graph
 * share one strategy instance.
 */
using Castle.Facilities.TypedFactory;
using Castle.Core.Internal;
using Castle.DynamicProxy;
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using ElvoTra.TrueMatch;
using System.Diagnostics.CodeAnalysis;

namespace ElvoTra.HDF5Database
{
    [ExcludeFromCodeCoverage]
    public class HDF5WindsorInstaller : IWindsorInstaller
    {
        /// <summary>
        /// Component name of the database file registration, for resolving it by name.
        /// </summary>
        public static readonly string HDF5DatabaseFileString = "HDF5DatabaseFile";

        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            // The facility must be added before the AsFactory registrations, which rely on it.
            container.AddFacility<TypedFactoryFacility>();

            //HDF5Database
            container.Register(Component.For<IDatabaseSampleFactory>().AsFactory());
            container.Register(Component.For<IDatabaseSpectrumFactory>().AsFactory());
            container.Register(Component.For<HDF5ConcurrentAccessSerializerInterceptor>().LifestyleSingleton());
            container.Register(Component.For<IModifiableRamanDatabaseSample>()
                .ImplementedBy<RamanDatabaseSample>()
                .Interceptors<HDF5ConcurrentAccessSerializerInterceptor>().LifestyleTransient());
            container.Register(Component.For<IRamanDatabaseSpectrum>()
                .ImplementedBy<RamanDatabaseSpectrum>()
                .Interceptors<HDF5ConcurrentAccessSerializerInterceptor>()
                .LifestyleTransient());
            container.Register(Component.For<IDatabaseChange>()
                .ImplementedBy<HDF5DatabaseChangeFlushImmediatelyToFile>()
                .LifestyleBoundToNearest<HDF5DataBaseFile_HDFPInvoke>());
            container.Register(Component.For<IStructuredDataStore,
                                IRamanDatabase,
                                IDatabaseFile,
                                IModifiableRamanDatabase,
                                IRamanDatabaseAccessorsFactory>()
                    .ImplementedBy<HDF5DataBaseFile_HDFPInvoke>()
                    .Interceptors<HDF5ConcurrentAccessSerializerInterceptor>()
                    .Named(HDF5DatabaseFileString)
                    .LifestyleTransient());
        }
    }
}
