using System;

namespace ElvoTra.TrueMatch.Contracts
{
    // this is (and probably should be) a reference type. This is because we want to be able to fill in the fields
    // from the UI layer and store references to the objects.
    // Also, it is a lot nicer to use in Databinding
	public class DatabaseIdentifier
	{
		public Guid DatabaseID;
		public Guid SampleID;
		public Guid SpectrumID;

		public DatabaseIdentifier()
		{
			DatabaseID = Guid.Empty;
			SampleID = Guid.Empty;
			// Even the default constructor gets a fresh spectrum ID, so two new identifiers never
			// compare equal.
			SpectrumID = Guid.NewGuid();
		}

		public static DatabaseIdentifier CreateNew(Guid aDatabaseID, Guid aSampleID)
		{
			return new DatabaseIdentifier { DatabaseID = aDatabaseID, SampleID = aSampleID, SpectrumID  = Guid.NewGuid()};
		}

		public static DatabaseIdentifier CreateNew()
		{
			return new DatabaseIdentifier { DatabaseID = Guid.Empty, SampleID = Guid.Empty, SpectrumID = Guid.NewGuid() };
		}

		public override string ToString()
		{
			return "DB: " + DatabaseID.ToString() + ", Sample: " + SampleID.ToString() + ", Spectrum: " + SpectrumID.ToString();
		}

		public override bool Equals(object obj)
		{
			DatabaseIdentifier other = obj as DatabaseIdentifier;
			if (other == null)
				return false;
			// Equality needs all three IDs to match; the fields are public and mutable, so
			// equality can change after insertion into a hash set.
			return other.DatabaseID == DatabaseID && other.SampleID == SampleID && other.SpectrumID == SpectrumID;
		}

		public override int GetHashCode()
		{
			// Adding the hashes is order-independent, so identifiers with swapped IDs collide;
			// changing any field changes the hash.
			return DatabaseID.GetHashCode() + SampleID.GetHashCode() + SpectrumID.GetHashCode();
		}
	}
}
