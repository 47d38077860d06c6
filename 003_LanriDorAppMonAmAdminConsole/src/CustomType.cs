namespace LanriDor.AppMon.AmConsInt
{
	/// <summary>
	/// Kind of a client custom data field (custom-type in the client XML).
	/// </summary>
	public enum CustomType
	{
		CT_TEXT = 0,
		CT_CHOICE = 1
	}
}
