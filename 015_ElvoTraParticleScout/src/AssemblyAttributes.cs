// Marks the assembly whose ElvoTraSave classes the persistence registers (projects, configuration).
[assembly: ElvoTra.Base.Persistence.ElvoTraConfigurationAssembly]
