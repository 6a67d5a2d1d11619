/*
 * Names which part of a multi-component result is meant: the mix or one of three components. The
 * enum and each member carry their own ElvoTraSave identifier, and only the three components also
 * carry a display description.
 */
using ElvoTra.Base;
using ElvoTra.Base.Persistence;

namespace ElvoTra.ParticleScout.TrueMatch
{
    [ElvoTraSave("D58F8A0B-98DE-44F9-A59D-8E6B112C0695")]
    public enum MultiComponentResultKind
    {
        [ElvoTraSave("ED56AF52-1B12-4D79-8A90-A18224BDA301")]
        Mix,
        [ElvoTraSave("BFA27899-36B8-4AFA-B1D4-1F662A1C9B98")]
        [ElvoTraDescription("Component 1")]
        Component1,
        [ElvoTraSave("54B0AA9D-6915-4991-B430-E2B1D6A6579B")]
        [ElvoTraDescription("Component 2")]
        Component2,
        [ElvoTraSave("F0B2FC4E-1DB7-48CE-B35F-983D6E5A807E")]
        [ElvoTraDescription("Component 3")]
        Component3
    }
}
