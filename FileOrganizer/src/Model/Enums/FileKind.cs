using System;

namespace FileOrganizer.Model.Enums
{
	/// <summary>
	/// Kind of a file.
	/// </summary>
	[Serializable]
	public enum FileKind
	{
		/// <summary>
		/// Values follow declaration order (Document = 0 to Misc = 4), so add new kinds at the end.
		/// </summary>
		Document,
		Image,
		Audio,
		Video,
		Misc
	}
}
