/*
 * View model exposing only a settable DialogIcon on top of VMBase.
 */
namespace ElvoTra.Base
{
	internal class ElvoTraDialogVM : VMBase
	{
		public ElvoTraDialogIcon DialogIcon { get; set; }
	}
}
