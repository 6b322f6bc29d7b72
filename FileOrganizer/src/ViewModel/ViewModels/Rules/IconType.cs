using System;
using System.Windows;
using AlbeLix.Log;

namespace FileOrganizer.ViewModel.ViewModels.Rules
{
	/// <summary>
	/// Dropdown custom type icon. 
	/// </summary>
	[Serializable]

	public enum IconType
	{
		/// <summary>
		/// Document.
		/// </summary>
		Document,

		/// <summary>
		/// Image.
		/// </summary>
		Image,

		/// <summary>
		/// Music-Note.
		/// </summary>
		Music,

		/// <summary>
		/// Video.
		/// </summary>
		Video,

		/// <summary>
		/// Miscellaneous file.
		/// </summary>
		Misc
	};

}
