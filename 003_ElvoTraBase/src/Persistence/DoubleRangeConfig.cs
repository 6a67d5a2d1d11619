/*
 * Holds a minimum and a maximum double as public fields, each tagged, like the class, with an
 * ElvoTraSave identifier string; a private parameterless constructor sits beside the public one.
 */
using ElvoTra.Base.Persistence;

namespace ElvoTra.Base.Persistence
{
    [ElvoTraSave("4A656F45-BADB-444A-9959-B12A64A7E1DD")]
    public class DoubleRangeConfig
    {
        private DoubleRangeConfig()
        {
        }

        public DoubleRangeConfig(double aMin, double aMax)
        {
            Min = aMin;
            Max = aMax;
        }
        [ElvoTraSave("9A7C8772-5F13-415C-A513-03683AC122CF")]
        public double Min;
        [ElvoTraSave("18837F24-D125-4076-AB1C-ED1CD7CAAC44")]
        public double Max;
    }
}
