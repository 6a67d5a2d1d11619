// Stand-in for the NORVOLOR.HDF5 namespace: the same binding as HDF.PInvoke under another name.
namespace NORVOLOR.HDF5
{
    public sealed class H5 : HDF.PInvoke.H5 { }
    public sealed class H5A : HDF.PInvoke.H5A { }
    public sealed class H5D : HDF.PInvoke.H5D { }
    public sealed class H5E : HDF.PInvoke.H5E { }
    public sealed class H5F : HDF.PInvoke.H5F { }
    public sealed class H5G : HDF.PInvoke.H5G { }
    public sealed class H5L : HDF.PInvoke.H5L { }
    public sealed class H5O : HDF.PInvoke.H5O { }
    public sealed class H5P : HDF.PInvoke.H5P { }
    public sealed class H5S : HDF.PInvoke.H5S { }
    public sealed class H5T : HDF.PInvoke.H5T { }
    public sealed class H5Z : HDF.PInvoke.H5Z { }
}
