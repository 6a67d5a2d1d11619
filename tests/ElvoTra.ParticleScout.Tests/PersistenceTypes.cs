using System;
using System.Linq;
using System.Reflection;
using ElvoTra.Base.Persistence;

namespace ElvoTra.ParticleScout.Tests
{
    /// <summary>
    /// TypeFactory.Instance scans whole assemblies, which needs WPF (absent under Mono): the tests hand it a
    /// factory with the ElvoTraSave types of the assemblies that projects and configurations use.
    /// </summary>
    internal static class PersistenceTypes
    {
        private static readonly Lazy<TypeFactory> factory = new Lazy<TypeFactory>(() =>
        {
            var typeFactory = new TypeFactory();
            var register = typeof(TypeFactory).GetMethod("registerType", BindingFlags.Instance | BindingFlags.NonPublic);
            foreach (var assembly in new[] { typeof(Persistence.ParticleProjectPersistence).Assembly, typeof(TypeFactory).Assembly, typeof(ElvoTra.TrueMatch.Contracts.DatabaseIdentifier).Assembly })
            {
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(x => x != null).ToArray(); }
                foreach (var type in types)
                {
                    try
                    {
                        if (ElvoTraSaveAttribute.GetFromTypeOrNull(type) != null && (type.IsEnum || type.IsClass))
                            register.Invoke(typeFactory, new object[] { type });
                    }
                    catch (Exception)
                    {
                        // Types that need WPF can't be inspected here.
                    }
                }
            }
            typeof(TypeFactory).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, typeFactory);
            return typeFactory;
        });

        public static void Use() => _ = factory.Value;
    }
}
