using System.Windows.Media.Imaging;
using ElvoTra.Base;

namespace ElvoTra.ParticleScout.Report
{
    /// <summary>
    /// One example report from the examples ZIP: its script, the description from its first line and
    /// the preview image stored beside it.
    /// </summary>
    public class ExampleScriptVM : VMBase
    {
        public string Caption { get; set; }
        public string Description { get; set; }
        public string ScriptText { get; set; }
        public BitmapImage Image { get; set; }
    }
}
