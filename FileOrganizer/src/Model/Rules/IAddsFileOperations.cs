using System.Collections.Generic;
using FileOrganizer.Model.Enums;
using FileOrganizer.ViewModel.ViewModels.Rules;

namespace FileOrganizer.Model.Rules
{
	/// <summary>
	/// Internal, so only this assembly can implement or call it.
	/// </summary>
	internal interface IAddsFileOperations
	{
		/// <summary>
		/// Gets the additional file operations.
		/// </summary>
		/// <param name="allowDeletes"></param>
		/// <returns></returns>
		List<FileOrganizer.ViewModel.ViewModels.FileOperationViewModel> GetAdditionalFileOperations(bool allowDeletes);
	}
}
