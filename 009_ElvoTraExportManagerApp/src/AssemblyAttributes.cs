// Marks the assembly whose ElvoTraSave classes (the user settings) the persistence TypeFactory registers.
[assembly: ElvoTra.Base.Persistence.ElvoTraConfigurationAssembly]
