/*
 * Pairs a float array with a separate integer size, both fixed when the object is constructed.
 */
namespace ElvoTra.Base.GaussStack.DataObjects
{
    public class DataWithSize
    {
        public DataWithSize(float[] aData, int aSize)
        {
            Data = aData;
            Size = aSize;
        }

        public float[] Data { get; }
        public int Size { get; }
    }
}
