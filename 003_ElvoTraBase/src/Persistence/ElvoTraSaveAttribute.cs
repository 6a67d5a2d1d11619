/*
 * Tags classes, structs, enums and fields with a GUID and with version numbers that default to 1.
 * The constructor parses the GUID and rethrows any parse failure as a FormatException that quotes
 * the offending string. Two lookups read the attribute back from a type or a member and return
 * null when it is absent.
 */
using System;
using System.Reflection;

namespace ElvoTra.Base.Persistence
{
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Field, Inherited = false)]
  public class ElvoTraSaveAttribute : Attribute
  {
    public Guid GUID;
    public UInt32 Version = 1;
    public UInt32 FirstVersion = 1;

    public ElvoTraSaveAttribute(string idString)
    {
      try
      {
        GUID = new Guid(idString);
      }
      catch (Exception e)
      {
        throw new FormatException("Error parsing ElvoTraSaveAttribute GUID \"" + idString + "\": " + e.Message, e);
      }
    }

    public static ElvoTraSaveAttribute GetFromTypeOrNull(Type t)
    {
      return (ElvoTraSaveAttribute)Attribute.GetCustomAttribute(t, typeof(ElvoTraSaveAttribute));
    }

    /// <summary>
    /// Looks only at the attribute declared directly on the member, ignoring inherited ones.
    /// </summary>
    public static ElvoTraSaveAttribute GetFromMember(MemberInfo m)
    {
      ElvoTraSaveAttribute retVal = null;

      object[] attributes = m.GetCustomAttributes(typeof(ElvoTraSaveAttribute), false);
      if (attributes.Length != 0)
        retVal = (ElvoTraSaveAttribute)attributes[0];

      return retVal;
    }
  }
}
