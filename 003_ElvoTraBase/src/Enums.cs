/*
 * Shared enumerations for UI placement, input devices, dialogs, drives and parameter changes.
 * Apart from EXIFOrientation, all values are implicit and start at 0.
 */
namespace ElvoTra.Base
{
	/// <summary>
	/// Values follow the EXIF orientation tag codes 1 to 8, so a raw tag value casts directly; 0
	/// has no name.
	/// </summary>
	public enum EXIFOrientation
	{
		Horizontal = 1,
		MirrorHorizontal = 2,
		Rotate180 = 3,
		MirrorVertical = 4,
		MirrorHorizontalAndRotate270CW = 5,
		Rotate90CW = 6,
		MirrorHorizontalAndRotate90CW = 7,
		Rotate270CW = 8
	}

	/// <summary>
	/// None is declared last, so default(GamepadButtonKind) is A, not None.
	/// </summary>
	public enum GamepadButtonKind
	{
		A,
		B,
		X,
		Y,
		DPadUpDown,
		DPadLeftRight,
		None
	}

	public enum MinMaxMouseDragMode
	{
		None,
		SecondaryRange
	}

	public enum WheelToolTipPlacement
	{
		Top,
		Bottom,
		Left,
		Right,
		Mouse
	}
	public enum CarouselSelectionPosition
	{
		Top,
		Bottom,
		Left,
		Right
	}

	public enum WindowOpenPosition
	{
		Mouse,
		MouseCenter,
		MouseTopCenter,
		CenterOwner,
		CenterScreen,
		OwnerBottomLeftOutside,
		OwnerTopLeftOutside,
		OwnerTopRightOutside,
		OwnerRightCenterOutside,
		OwnerRightTopOutside,
		OwnerRightBottomOutside,
		OwnerLeftCenterOutside,
		MainScreenLeftEdge,
		Maximized
	}

	public enum HideIfDisabledKind
	{
		DoNotHide,
		Hide,
		Collapse,
	}

	public enum DragDropTypes
	{
		Default,
		Copy,
		Move,
		Link
	}

	public enum NavigationKind
	{
		Preview,
		Open
	}

	/// <summary>
	/// NoDirection is 0 and therefore the default value.
	/// </summary>
	public enum JoystickDirection
	{
		NoDirection,
		Up,
		Down,
		Left,
		Right,
		PageUp,
		PageDown
	}
	public enum JoystickMode
	{
		XY,
		X,
		Y,
	};


    public enum ElvoTraDialogIcon
    {
		None,
		Information,
		Question,
		Error,
		Warning,
		QuestionMark,
		ElvoTraLogo
    }

	/// <summary>
	/// Unknown (0) and Undefined are separate values.
	/// </summary>
	public enum DriveTechnology
	{
		Unknown,
		Undefined,
		HDD,
		SSD,
		SCM
	}

	public enum NumericParameterValueChangeStyle
	{
		Linear,
		Exponential
	}
}
