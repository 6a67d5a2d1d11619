// The persistence framework registers the saved classes of assemblies that carry this mark.
[assembly: ElvoTra.Base.Persistence.ElvoTraConfigurationAssembly]
