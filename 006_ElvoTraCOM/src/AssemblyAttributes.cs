// Marks the assembly whose ElvoTraSave classes (positioner, autofocus and spectrum settings) the
// persistence TypeFactory registers.
[assembly: ElvoTra.Base.Persistence.ElvoTraConfigurationAssembly]
