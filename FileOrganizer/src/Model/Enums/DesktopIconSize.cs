namespace FileOrganizer.Model.Enums
{
	/// <summary>
	/// Size of the desktop icons.
	/// </summary>
	public enum DesktopIconSize
	{
		/// <summary>
		/// Values are not in declaration order; Normal is 0, so default(DesktopIconSize) is Normal.
		/// </summary>
		Hidden = 3,
		Small = 1,
		Normal = 0,
		Big = 2
	}
}
