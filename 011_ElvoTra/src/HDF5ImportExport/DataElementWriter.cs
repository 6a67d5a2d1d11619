using ElvoTra.ImportExportExchange;



namespace ElvoTra.HDF5ImportExport
{
  /// <summary>
  /// Base class of all data element writers. It provides a constructor and the GroupID and a Dispose function. 
  /// <para>A data element should have the following structure: </para>
  /// <para> - an element group containing all elements (e.g. spectra (can be multiple)) </para>
  /// <para> - an attribute containing the data element type</para>
  /// <para> - an optional transformation attribute for each element</para>
  /// <para> <seealso cref="ElvoTra.ImportExportExchange.SpectrumTransformation"/> </para>
  /// <para> <seealso cref="TransformationWriter"/> </para>
  /// <para> - an optional tensor field attribute and a portable CS attribute for each element </para>
  /// <para> <seealso cref="SpaceTransformation"/></para>
  /// <para> <seealso cref="TensorField"/></para>
  /// <para> <seealso cref="UnitAndCaption"/></para>
  /// <para> <seealso cref="PortableCSInfoWriter"/> </para>
  /// </summary>
  public abstract class DataElementWriter : System.IDisposable
  {
    /// <summary>
    /// Attribute on every element group that names the element type, e.g. "ComponentAnalysis".
    /// </summary>
    internal const string DataElementType_AttributeName = "DataElementType";
    internal const string TensorFieldCaptionAttributeName = "Caption";
    internal const string TensorFieldUnitAttributeName = "Unit";

    protected readonly HDF5GroupId DataElementGroupID;

    /// <summary>
    /// Creates the element group at construction, so a derived writer can add subgroups to
    /// DataElementGroupID in its own constructor.
    /// </summary>
    internal DataElementWriter(
      string elementTypeName, string elementGroupName, HDF5GroupId elementRootNode)
    {
      DataElementGroupID = MakeDataElementGroup(elementRootNode, elementGroupName, elementTypeName);
    } // DataElementWriter constructor

    public virtual void Dispose()
    {
      // Derived writers must release their own ids before calling this.
      DataElementGroupID.Dispose();
    } 

    private static HDF5GroupId MakeDataElementGroup(
      HDF5GroupId rootId, string groupName, string elementTypeName)
    {
      var elemGroup = H5WW.CreateNewGroup(rootId, groupName, 0, 0, 0);
      // If writing the type attribute fails, the new group id is released before the exception is
      // rethrown, because the caller never receives it.
      try
      {
        h5oiwtFile.AddUTF8StringAttribute(elemGroup, DataElementType_AttributeName, elementTypeName);
      }
      catch
      {
        elemGroup.Dispose();
        throw;
      }
      return elemGroup;
    } // MakeDataElementGroup
  } // class DataElementWriter
} // NameSpace ElvoTra.HDF5ImportExport
