/*
 * Persisted, empty base type for formula configurations that subclasses fill with formula data.
 */
using ElvoTra.Base.Persistence;

namespace ElvoTra.ParticleScout.Formula
{
    [ElvoTraSave("4AC2B5C7-B3D6-480B-942C-DE29B8524772")]
    public abstract class FormulaBaseConfig
    {
    }
}
