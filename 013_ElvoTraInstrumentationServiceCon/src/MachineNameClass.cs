/*
 * Wraps a non-null machine name, which ServiceFinderOnMachine reads in its constructor.
 */
namespace ElvoTra.InstrumentationService.Contracts
{
	public class MachineNameClass
	{
		public MachineNameClass(string aMachineName)
		{
			MachineName = aMachineName ?? throw new System.ArgumentNullException("aMachineName");
		}
		public string MachineName { get; }
	}
}
