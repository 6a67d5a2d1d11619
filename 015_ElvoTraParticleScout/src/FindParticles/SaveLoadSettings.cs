/*
 * Holds the bmp and png dialog filters and the last directory chosen in a save or load dialog.
 */
namespace ElvoTra.ParticleScout.FindParticles
{
    internal class SaveLoadSettings
    {
        public readonly string FileFilterBmp = "Bitmap (*.bmp)|*.bmp";
        public readonly string FileFilterPng = "Png (*.png)|*.png";

        public string LastDirectoryOrNull { get; set; }
    }
}
