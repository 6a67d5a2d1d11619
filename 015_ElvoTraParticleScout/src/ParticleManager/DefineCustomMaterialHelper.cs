/*
 * Lets the user put one custom material name on a selection of particles. DefineCustomMaterial
 * asks for a name and stops on a blank answer. It asks for confirmation only when some selected
 * particles already have a material. It then gives each particle a new material with that name on
 * its first spectrum entry, creating the entry if the particle has none. The last name entered is
 * kept in a static field and offered as the default the next time.
 */
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.ParticleScout.Data;

namespace ElvoTra.ParticleScout.ParticleManager
{
    static class DefineCustomMaterialHelper
    {
        /// <summary>
        /// Shared by all calls; starts null and is replaced by the result of each prompt.
        /// </summary>
        static string lastMaterialNameFromUser;

        internal static bool CanDefineCustomMaterial(List<Particle> aParticles)
        {
            return aParticles.Any();
        }

        internal static void DefineCustomMaterial(List<Particle> aParticles)
        {
            Logger.LogWithCall(aParticles.Count + " Particles");

            string materialNameFromUserOrNull = getMaterialNameFromUserOrNull();

            if (string.IsNullOrWhiteSpace(materialNameFromUserOrNull))
                return; // user aborted

            int numberOfParticlesWithMaterial = aParticles.Count(p => p.FirstSpectrumAndMaterial?.Material != null);

            if (numberOfParticlesWithMaterial > 0)
            {
                if(DialogHelper.ShowOKCancel($"This will overwrite the existing material on all {numberOfParticlesWithMaterial} selected items.").IsNoOrCancel())
                    return;
            }

            aParticles.ForEach(p =>
            {
                // A particle with no spectrum entry gets an empty one first, so the material
                // assignment below has an entry to write to.
                if (p.FirstSpectrumAndMaterial == null)
                    p.ParticleSpectrumList.Add(new SpectrumAndMaterial());

                // Each particle gets its own Material instance, all carrying the same name.
                p.FirstSpectrumAndMaterial.Material = new Material(materialNameFromUserOrNull);
            });
        }


        static string getMaterialNameFromUserOrNull()
        {
            lastMaterialNameFromUser = GetUserOptions.GetStringFromUserReaskIfEmpty("Please enter a Material Name", "Custom Material", lastMaterialNameFromUser);
            return lastMaterialNameFromUser;

        }

    }
}
