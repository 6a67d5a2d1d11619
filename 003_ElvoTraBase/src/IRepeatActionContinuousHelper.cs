/*
 * Controls a repeating action: start it, stop it, or trigger it on demand.
 */
namespace ElvoTra.Base
{
    public interface IRepeatActionContinuousHelper
    {
        void Start();
        void Stop();
        void Trigger();
    }
}
