/*
 * Keeps a condition that is always valid and matches every file path. IncludeSubdirectories is
 * only stored for binding, and the description is a fixed German string.
 */
using System;

namespace FileOrganizer.ViewModel.ViewModels.Rules.Conditions
{
    [Serializable]
    public class UseOnDefaultFoldersCondition : ConditionViewModel
    {
        private bool _includeSubdirectories;

        public override string Description
        {
            get { return "Bedingung, dass die Datei in einem der Standardordner liegen soll"; }
        }

        public bool IncludeSubdirectories
        {
            get { return _includeSubdirectories; }
            set { SetProperty(ref _includeSubdirectories, value, "IncludeSubdirectories"); }
        }

        public override bool IsValid
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Always true, so this condition never filters a file out.
        /// </summary>
        public override bool Matches(string filepath)
        {
            return true;
        }
    }
}
