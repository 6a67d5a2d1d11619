// The persistence TypeFactory registers the saveable classes only of assemblies marked so.
[assembly: ElvoTra.Base.Persistence.ElvoTraConfigurationAssembly]
