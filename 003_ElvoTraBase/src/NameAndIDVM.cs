namespace ElvoTra.Base
{
    /// <summary>
    /// A named item with an ID, such as a tag.
    /// </summary>
    public class NameAndIDVM : VMBase
    {
        public NameAndIDVM(int aID, string aDisplayName)
        {
            ID = aID;
            DisplayName = aDisplayName;
        }

        public int ID { get; }
        public string DisplayName { get; }

        public override string ToString() => DisplayName;
    }
}
