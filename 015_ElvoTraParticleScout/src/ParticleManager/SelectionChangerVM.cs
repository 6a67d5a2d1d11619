/*
 * Holds the selection commands that SelectionChanger creates, for a view to bind to.
 */
using ElvoTra.Base;

namespace ElvoTra.ParticleScout.ParticleManager
{
    public class SelectionChangerVM
    {
        public ActionCommand SelectAllAboveCommand { get; set; }
        public ActionCommand SelectAllBelowCommand { get; set; }

        public ActionCommand SelectAllCommand { get; set; }
    }
}
