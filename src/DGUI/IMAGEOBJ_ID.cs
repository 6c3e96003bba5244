namespace OBTANEX.DGUI
{
	/// <summary>
	/// Depths of the dialog layers (higher draws on top), above every screen's own UI.
	/// </summary>
	public enum IMAGEOBJ_ID
	{
		WINDOWUI_MASK = 10000,
		WINDOWUI_BACKMASK = 10001,
		WINDOWUI = 10002,
		WINDOWUI_BUTTON = 10003,
		WINDOWUI_FONT = 10004,
		WINDOWUI_BUTTON_FONT = 10005,
	}
}
