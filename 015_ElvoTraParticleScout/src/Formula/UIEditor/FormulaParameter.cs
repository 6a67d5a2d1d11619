namespace ElvoTra.ParticleScout.Formula.UIEditor
{
    /// <summary>
    /// A variable that the UI editor offers: its name in the formula, the name shown and its value kind.
    /// </summary>
    public class FormulaParameter
    {
        public FormulaParameter(string aName, string aDisplayName, ParameterType aType)
        {
            Name = aName;
            DisplayName = aDisplayName;
            Type = aType;
        }

        public string Name { get; }
        public string DisplayName { get; }
        public ParameterType Type { get; }
    }
}
