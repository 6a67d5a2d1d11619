/*
 * Immutable descriptors for database metadata: a storage descriptor, a database ID and name, a
 * sample ID and name, and categories with or without a member count. All fields are readonly or
 * get-only and are set once in the constructors.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace ElvoTra.TrueMatch
{
	public struct StructuredDataStoreInformation
	{
		public StructuredDataStoreInformation(string aStructure, string aMedium, string aVersion)
		{
			StorageStructure = aStructure;
			StorageMedium = aMedium;
            StructureVersion = aVersion;
		}

		public readonly string StorageStructure;
		public readonly string StorageMedium;
        public readonly string StructureVersion;
	}

	public class DatabaseInfo
	{
		#region public
		public DatabaseInfo(Guid DBId, string DBName)
		{
			DatabaseName = DBName;
			DatabaseID = DBId;
		}
		public readonly string DatabaseName;
		public readonly Guid DatabaseID;
		#endregion
	}

	/// <summary>
	/// Because the fields are readonly, renaming a sample means building a new instance, as
	/// RamanDatabaseSample.SetSampleName does.
	/// </summary>
	public struct DatabaseSampleInfo
	{
		#region public
		public DatabaseSampleInfo(Guid aSampleId, string aSampleName)
		{
			SampleName = aSampleName;
			SampleID = aSampleId;
		}

		public readonly string SampleName;
		public readonly Guid SampleID;
		#endregion //public
	}

	/// <summary>
	/// Copies the ID and description out of the category instead of keeping a reference to it. A
	/// null category throws NullReferenceException.
	/// </summary>
	public class SampleCategoryWithCount
		{
		#region public

		public SampleCategoryWithCount(SampleCategory aCategory, uint aCount)
			{
			ID = aCategory.CategoryID;
			Name = aCategory.CategoryDescription;
			Count = aCount;
			}

		public Guid ID { get; }
		public string Name { get; }
		public uint Count { get; }

		#endregion //public
		}

	public class SampleCategory
	{
		#region public

		public SampleCategory(Guid aCategoryId, string aDescription)
		{
			CategoryID = aCategoryId;
			CategoryDescription = aDescription;
		}

		public readonly Guid CategoryID;
		public readonly string CategoryDescription;

		#endregion //public
	}
}
