/*
 * Reports which kind of particle change occurred; instances come only from factory methods that
 * each set a single flag, so a receiver checks which one flag is true.
 */
using System;

namespace ElvoTra.ParticleScout.Data
{
    public class ParticlesChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Private so that flags cannot be combined; with private setters an instance never changes
        /// after creation.
        /// </summary>
        private ParticlesChangedEventArgs()
        {

        }

        public static ParticlesChangedEventArgs CreateListChanged()
        {
            return new ParticlesChangedEventArgs()
            {
                ListChanged = true
            };
        }

        public static ParticlesChangedEventArgs CreateParticlePropertiesChanged()
        {
            return new ParticlesChangedEventArgs()
            {
                PropertiesChanged = true
            };
        }

        public static ParticlesChangedEventArgs CreateSelectionChanged()
        {
            return new ParticlesChangedEventArgs()
            {
                SelectionChanged = true
            };
        }

        public static ParticlesChangedEventArgs CreateFlagsChanged()
        {
            return new ParticlesChangedEventArgs()
            {
                FlagChanged = true
            };
        }

        public bool PropertiesChanged { get; private set; }

        public bool SelectionChanged { get; private set; }

        public bool FlagChanged { get; private set; }

        public bool ListChanged { get; private set; }

    }
}
