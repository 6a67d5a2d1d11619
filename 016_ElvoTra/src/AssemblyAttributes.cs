// Marks this assembly as one whose [ElvoTraSave] classes the persistence TypeFactory registers.
[assembly: ElvoTra.Base.Persistence.ElvoTraConfigurationAssembly]
