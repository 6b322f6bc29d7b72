/*
 * Matches files that lie in a chosen folder, given as ConditionString, optionally including its
 * subfolders. The condition is valid only when that folder exists. GetAdditionalFileOperations
 * lists the folder's current files, recursively when subfolders are included, and turns them into
 * file operations through FileOperationViewModel.CreateFileOperations. Matching is
 * case-insensitive and works on path strings alone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MinoDor;
using FileOrganizer.Helper;
using FileOrganizer.Model.Rules;

namespace FileOrganizer.ViewModel.ViewModels.Rules.Conditions
{
    [Serializable]
    public class FileInFolderCondition : ConditionViewModel, IAddsFileOperations
    {
        private bool _includeSubdirectories;
        /// <summary>
        /// Stored and bound only. Neither Matches nor GetAdditionalFileOperations reads it.
        /// </summary>
        private bool _ignoreDefaultFolders;
        private string _validationIssuesText;

        public override string ValidationIssuesText
        {
            get { return _validationIssuesText; }
            set { SetProperty(ref _validationIssuesText, value, "ValidationIssuesText"); }
        }

        public override string Description
        {
            get { return AbstractApplication.Language.GetTranslation("FileOrganizer.Vms.Rules.Conditions.FileInFolderDescription"); }
        }

        public bool IncludeSubdirectories
        {
            get { return _includeSubdirectories; }
            set { SetProperty(ref _includeSubdirectories, value, "IncludeSubdirectories"); }
        }

        public bool IgnoreDefaultFolders
        {
            get { return _ignoreDefaultFolders; }
            set { SetProperty(ref _ignoreDefaultFolders, value, "IgnoreDefaultFolders"); }
        }

        public override bool IsValid
        {
            get
            {
                // A blank string or a folder that does not exist makes the condition invalid and
                // sets the translated notice. A valid result leaves any earlier notice as it was.
                if (string.IsNullOrWhiteSpace(ConditionString) || !Directory.Exists(ConditionString))
                {
                    ValidationIssuesText = AbstractApplication.Language.GetTranslation("FileOrganizer.Vms.Rules.Conditions.FileInFolderValidation");
                    return false;
                }
                return true;
            }
        }

        public List<FileOperationViewModel> GetAdditionalFileOperations(bool allowDeletes)
        {
            var allRules = new List<FileOperationViewModel>();
            // An invalid condition yields an empty list, so no directory is enumerated for a
            // missing folder.
            if (!IsValid)
            {
                return allRules;
            }
            if (_includeSubdirectories)
            {
                // Recursive listing goes through FastDirectoryEnumerator. allowDeletes is passed
                // through unchanged.
                var ret = FileOperationViewModel.CreateFileOperations(FastDirectoryEnumerator.EnumerateFiles(ConditionString, "*", SearchOption.AllDirectories), allowDeletes);
                allRules.AddRange(ret);
            }
            else
            {
                // Only files directly in the folder are listed. The returned list replaces the
                // empty one.
                allRules = FileOperationViewModel.CreateFileOperations(Directory.GetFiles(ConditionString, "*", SearchOption.TopDirectoryOnly).ToList(), allowDeletes);
            }
            return allRules;
        }

        public override bool Matches(string filepath)
        {
            // Blank paths never match.
            if (string.IsNullOrWhiteSpace(filepath))
            {
                return false;
            }
            if (IncludeSubdirectories)
            {
                // A separator is added on both sides so that "C:\Data" does not match
                // "C:\Database\x.txt". Example: the condition becomes "c:\data\". "C:\Data\a.txt\"
                // contains it, but "C:\Database\a.txt\" does not. A trailing separator, as in
                // "C:\", is not doubled.
                var currentPath = ConditionString.TrimEnd('\\').ToLowerInvariant() + "\\";
                if ((filepath + "\\").ToLowerInvariant().Contains(currentPath))
                {
                    return true;
                }
            }
            else
            {

                // Without subfolders, the path must sit directly in the folder. The file's parent
                // directory name and ConditionString are lowered and compared for exact equality.
                // Example: "C:\Data\a.txt" has parent "c:\data" and matches a condition of
                // "C:\Data".
                var file = new FileInfo(filepath);
                if (file.Directory.FullName.ToLowerInvariant() == ConditionString.ToLowerInvariant())
                {
                    return true;
                }
            }
            return false;
        }
    }
}
