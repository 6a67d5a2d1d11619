/*
 * Exposes a settable enabled flag for components that can be switched on or off.
 */
namespace ElvoTra.Base
{
    public interface IAppEnableDisable
    {        
        bool IsEnabled { get; set; }
    }
}
