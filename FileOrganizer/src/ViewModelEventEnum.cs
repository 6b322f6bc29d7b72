namespace FileOrganizer
{
	/// <summary>
	/// Event for ViewModel list notifications
	/// </summary>
	public enum ViewModelEventEnum
	{
		/// <summary>
		/// Added is 0, so an unset value reads as Added.
		/// </summary>
		Added,
		Removed
	}
}
