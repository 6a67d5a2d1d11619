using System.Collections.Generic;
using ElvoTra.Base.Persistence;

namespace ElvoTra.TrueMatch
{
    /// <summary>
    /// The property keys and kinds that the sample property editor offers.
    /// </summary>
    [ElvoTraSave("D9CB40BD-3423-4E3F-ADEA-7ECB12F3E45C")]
    public class EditSamplePropertiesConfig
    {
        [ElvoTraSave("FD972E26-2F7F-4DBA-8B9A-104B448662EC")]
        public List<SamplePropertyConfig> Properties = new List<SamplePropertyConfig>();
    }
}
