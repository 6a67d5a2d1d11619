using System.Runtime.CompilerServices;

// The tests reach the internal algorithm classes.
[assembly: InternalsVisibleTo("ElvoTra.ParticleScout.Tests")]
