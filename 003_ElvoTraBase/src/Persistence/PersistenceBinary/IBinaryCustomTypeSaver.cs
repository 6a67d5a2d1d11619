using System;

namespace ElvoTra.Base.Persistence.PersistenceBinary
{
	/// <summary>
	/// saves and loads an object, which is part of other object
	/// </summary>
	public interface IBinaryCustomTypeSaver
	{
		/// <summary>
		/// Save and Load must read and write the same sequence of values.
		/// </summary>
		void Save(IFileAccessViaDataPointer fileAccess, object aObject);

        object Load(IFileAccessViaDataPointer fileAccess);
		Type GetObjectType();
		/// <summary>
		/// The identifier picks this saver when a file is loaded, so it must stay stable.
		/// </summary>
		Guid GetUniqueTypeSaverIdentifier();
	}
}
