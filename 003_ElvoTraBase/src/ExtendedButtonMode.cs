/*
 * Selects how an extended button behaves: normal press, hold or toggle.
 */
using System.Windows.Forms.VisualStyles;
using ElvoTra.Base.Persistence;



namespace ElvoTra.Base
{
    public enum ExtendedButtonMode
    {
        NormalButton,
        HoldButton,
        ToggleButton
    }
    
}
