/*
 * Pairs a fixed category caption with the rights listed under it; both are set once, in the
 * constructor.
 */
using System.Collections.Generic;


namespace ElvoTra.Base.UserManagement
{
	public class UserRightsCategoryVM : VMBase
	{
		public UserRightsCategoryVM(string aCategoryName, IEnumerable<UserRightVM> aUserRightVMs)
		{
			CategoryName = aCategoryName;
			UserRights = aUserRightVMs;
		}

		public string CategoryName { get; }
		public IEnumerable<UserRightVM> UserRights { get; }
	}
}
