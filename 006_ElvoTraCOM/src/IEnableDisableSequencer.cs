/*
 * Asynchronous contract to enable a sequencer, and to disable it with a bool outcome.
 */
using System.Threading.Tasks;

namespace ElvoTra.COM
{
	public interface IEnableDisableSequencer
	{
		Task EnableSequencer();
		Task<bool> DisableSequencer();
	}
}
