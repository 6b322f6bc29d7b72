using System.Windows;

namespace FileOrganizer.ViewModel.Converters
{
	/// <summary>
	/// Visibility options for expanding and collapsing nodes. Use as parameter.
	/// </summary>
	public enum Option
	{
		/// <summary>
		/// Pairs All/One with the WPF Visibility values Visible, Collapsed and Hidden.
		/// </summary>
		VisibleWhenAllVisible,
		VisibleWhenOneVisible,
		VisibleWhenAllCollapsed,
		VisibleWhenOneCollapsed,
		VisibleWhenAllHidden,
		VisibleWhenOneHidden,
	};
}
