

/*
 * Wraps one UserRight for display and reads its description once, at construction. RightMode is
 * the only mutable part, and it notifies on each real change.
 */
namespace ElvoTra.Base.UserManagement
{
	public class UserRightVM : VMBase
	{
		private RightMode rightMode;

		public UserRightVM(UserRight aRight)
		{
			UserRight = aRight;
			Description = aRight.GetDescriptionOrNull();
		}

		public UserRight UserRight { get; }
		public string Description { get; }
		
		public RightMode RightMode
		{
			get { return rightMode; }
			set
			{
				if (rightMode != value)
				{
					rightMode = value;
					PropChanged();
				}
			}
		}
	}
}
