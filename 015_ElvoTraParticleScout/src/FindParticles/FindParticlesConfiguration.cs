/*
 * Holds the saved settings for finding particles: whether particles on the image edge are
 * excluded, the color of the viewer's mask, and a nested set of watershed levels and region
 * factors. Both classes are marked for the persistence layer, which keys each field by its own
 * identifier string rather than by its name. Each class carries a Version, and every FirstVersion
 * on its fields is at or below that Version.
 */
using ElvoTra.ParticleScout.ImageViewer;
using ElvoTra.Base.Persistence;

namespace ElvoTra.ParticleScout.FindParticles
{
    [ElvoTraSaveAttribute("DAA5FA4F-71ED-4AE5-AE8F-40CA9DCCC4AF", Version = 3)]
    public class FindParticlesConfiguration
    {
        [ElvoTraSave("C12AB4F7-A79B-467A-8034-56F6520BC883")]
        public bool ExcludeEdgeParticles = true;

        [ElvoTraSave("4AC70F38-1D7F-4F4F-BE08-F3BCC850055F", FirstVersion = 2)]
        public MaskColor ViewerMaskColor = MaskColor.Yellow;

        [ElvoTraSave("C1201C0C-124F-466E-B9FB-2182D9ED0B07", FirstVersion = 3)]
        public WatershedSettingsConfiguration WatershedSetting = new WatershedSettingsConfiguration();
    }

    [ElvoTraSaveAttribute("474F2409-0DD4-4E08-90EF-EE911403F19E", Version = 2)]
    public class WatershedSettingsConfiguration
    {
        [ElvoTraSave("C1A09416-69BA-4859-8026-84489DB68973")]
        public double BackgroundLevel = 20;
        [ElvoTraSave("6C2F9B74-B83E-4276-8605-2A586E7A918A")]
        public double DetectionLevel = 15;
        [ElvoTraSave("7553F0AC-73D5-482B-BC26-EBDB7EC7763F")]
        public double LocalRegionFactor = 0.6;
        [ElvoTraSave("B2EE51C0-9E3A-41F2-BD66-0BF479010797")]
        public double MasterRegionFactor = 0.6;

        [ElvoTraSave("8440ED34-D1B5-465E-83A8-4C3E2167316D", FirstVersion = 2)]
        public bool LinkRegionFactors = true;
    }
}
