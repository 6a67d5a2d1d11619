namespace ElvoTra.ParticleScout.Formula.UIEditor
{
    /// <summary>
    /// Value kinds a formula parameter can have.
    /// </summary>
    public enum ParameterType
    {
        Double, 
        Bool,
        String, //For Future Use Only
    }
}
