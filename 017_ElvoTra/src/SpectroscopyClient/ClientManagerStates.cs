/*
 * States of the client manager: updating information, or up to date.
 */
namespace ElvoTra.SpectroscopyClient
{
	public enum ClientManagerStates
	{
		UpdatingInfos,
		InfosUpToDate,
	}
}
