/*
 * Collects ICOMParameter instances whose states can be memorized and reset.
 */
using ElvoTra.COM.Client;

namespace ElvoTra.COM.Sequencer
{
    public interface IParameterStateResetter
    {
        void ResetStates();
        void MemorizeStates();
        void AddParameter(ICOMParameter aParameter);
    }
}
