/*
 * Matches files by byte size against one of eight fixed thresholds. SelectedIndex picks the
 * threshold (0 KB up to 1 GB) and SelectedIndexGLE picks the comparison: 0 for greater than, 1 for
 * less than, 2 for equal to. Both index properties save state on every change. Matches reads the
 * file's length and runs through the switch for the chosen threshold. Missing files, blank paths
 * and any exception all give false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MinoDor;
using FileOrganizer.Model.Enums;
using Microsoft.WindowsAPICodePack.Shell;
using Microsoft.WindowsAPICodePack.Shell.PropertySystem;

namespace FileOrganizer.ViewModel.ViewModels.Rules.Conditions
{
    [Serializable]
    public class FileSizeCondition : ConditionViewModel
    {
        /// <summary>
        /// Threshold index, 0 to 7, in the order of FileSizes. Any other value matches nothing.
        /// </summary>
        private int _selectedIndex;
        /// <summary>
        /// Comparison index: 0 for greater, 1 for less, 2 for equal, as listed in GLE.
        /// </summary>
        private int _selectedIndexGLE;
        public string _validationIssuesText;

        public override string Description
        {
            get { return AbstractApplication.Language.GetTranslation("FileOrganizer.Vms.Rules.Conditions.FileSizeDescription"); }
        }

        /// <summary>
        /// Labels mapped to the threshold index used by the switch in Matches. KB and MB here are
        /// multiples of 1024 bytes.
        /// </summary>
        public Dictionary<string, int> FileSizes
        {
            get
            {
                return new Dictionary<string, int>
                {
                    {"0 KB", 0},
                    {"512 KB", 1},
                    {"1 MB", 2},
                    {"5 MB", 3},
                    {"10 MB", 4},
                    {"50 MB", 5},
                    {"100 MB", 6},
                    {"1 GB", 7}
                };
            }
        }

        /// <summary>
        /// Translated comparison labels mapped to the values SelectedIndexGLE uses.
        /// </summary>
        public Dictionary<string, int> GLE
        {
            get
            {
                return new Dictionary<string, int>
                {
                    {AbstractApplication.Language.GetTranslation("FileOrganizer.RuleView.Conditions.FileSize.GreaterThan"), 0},
                    {AbstractApplication.Language.GetTranslation("FileOrganizer.RuleView.Conditions.FileSize.LessThan"), 1 },
                    {AbstractApplication.Language.GetTranslation("FileOrganizer.RuleView.Conditions.FileSize.EqualTo"), 2 }
                };
            }
        }
        
        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                SetProperty(ref _selectedIndex, value, "SelectedIndex");
                // Each change is saved at once.
                VMContainer.Get<MainWindowViewModel>().SaveState();

            }
        }

        public int SelectedIndexGLE
        {
            get { return _selectedIndexGLE; }
            set
            {
                SetProperty(ref _selectedIndexGLE, value, "SelectedIndexGLE");
                // Each change is saved at once.
                VMContainer.Get<MainWindowViewModel>().SaveState();

            }
        }

        public override bool IsValid
        {
            get
            {
                return true;
            }
        }

        public override string ValidationIssuesText
        {
            get { return _validationIssuesText; }
            set { SetProperty(ref _validationIssuesText, value, "ValidationIssuesText"); }
        }

        /// <summary>
        /// Compares the file length with 1024-based thresholds. Example: a 600 KB file has 614400
        /// bytes. With SelectedIndex 1 (524288 bytes) and SelectedIndexGLE 0, 614400 &gt; 524288,
        /// so it matches. With SelectedIndexGLE 2 it does not.
        /// </summary>
        public override bool Matches(string filepath)
        {
            if (string.IsNullOrWhiteSpace(filepath))
            {
                return false;
            }
            
            try
            {
                // A path that cannot form a FileInfo throws here. The empty catch below turns that
                // into false.
                var info = new FileInfo(filepath);
                if (info.Exists)
                {
                    // Length is a long. The int thresholds widen to long in each comparison, and 1
                    // GB (1073741824) still fits in an int.
                    long size = info.Length;
                    switch (SelectedIndex)
                    {
                    case (0):

                        // At 0 KB, "greater" matches any non-empty file and "equal" matches only
                        // empty files. A length cannot be below zero, so "less" never matches
                        // here.
                        if (size > 0 && SelectedIndexGLE == 0)
                        { 
                            return true;
                        }
                        else if (size==0 && SelectedIndexGLE == 2)
                        {
                            return true;
                        }
                        break;
                    case (1):
                        // 512 KB is 524288 bytes. Each threshold checks all three comparisons the
                        // same way.
                        if (size > 512 * 1024 && SelectedIndexGLE == 0)
                        {
                            return true;
                        }
                        if (size < 512 * 1024 && SelectedIndexGLE == 1)
                        {
                            return true;
                        }
                        if (size == 512 * 1024 && SelectedIndexGLE == 2)
                        {
                            return true;
                        }
                        break;
                    case (2):

                        // 1 MB is 1048576 bytes.
                        if (size > 1024 * 1024 && SelectedIndexGLE == 0)
                        {
                            return true;
                        }
                        if (size < 1024 * 1024 && SelectedIndexGLE == 1)
                        {
                            return true;
                        }
                        if (size == 1024 * 1024 && SelectedIndexGLE == 2)
                        {
                            return true;
                        }
                        break;
                    case (3):
                        // 5 MB is 5242880 bytes.
                        if (size > 5 * 1024 * 1024 && SelectedIndexGLE == 0)
                        {
                            return true;
                        }
                        if (size < 5 * 1024 * 1024 && SelectedIndexGLE == 1)
                        {
                            return true;
                        }
                        if (size == 5 * 1024 * 1024 && SelectedIndexGLE == 2)
                        {
                            return true;
                        }
                        break;
                    case (4):
                        // 10 MB is 10485760 bytes.
                        if (size > 10 * 1024 * 1024 && SelectedIndexGLE == 0)
                        {
                            return true;
                        }
                        if (size < 10 * 1024 * 1024 && SelectedIndexGLE == 1)
                        {
                            return true;
                        }
                        if (size == 10 * 1024 * 1024 && SelectedIndexGLE == 2)
                        {
                            return true;
                        }
                        break;
                    case (5):
                        // 50 MB is 52428800 bytes.
                        if (size > 50 * 1024 * 1024 && SelectedIndexGLE == 0)
                        {
                            return true;
                        }
                        if (size < 50 * 1024 * 1024 && SelectedIndexGLE == 1)
                        {
                            return true;
                        }
                        if (size == 50 * 1024 * 1024 && SelectedIndexGLE == 2)
                        {
                            return true;
                        }
                        break;
                    case (6):
                        // 100 MB is 104857600 bytes.
                        if (size > 100 * 1024 * 1024 && SelectedIndexGLE == 0)
                        {
                            return true;
                        }
                        if (size < 100 * 1024 * 1024 && SelectedIndexGLE == 1)
                        {
                            return true;
                        }
                        if (size == 100 * 1024 * 1024 && SelectedIndexGLE == 2)
                        {
                            return true;
                        }
                        break;

                    case (7):
                        // 1 GB is 1073741824 bytes.
                        if (size > 1024 * 1024 * 1024 && SelectedIndexGLE == 0)
                        {
                            return true;
                        }
                        if (size < 1024 * 1024 * 1024 && SelectedIndexGLE == 1)
                        {
                            return true;
                        }
                        if (size == 1024 * 1024 * 1024 && SelectedIndexGLE == 2)
                        {
                            return true;
                        }
                        break;

                    }
                    // An existing file that fits no branch, or an index outside 0 to 7, ends here
                    // as no match.
                    return false;
                }
            }
            catch
            {
            }

            // Reached for missing files and after any exception. The exception is swallowed
            // without logging.
            return false;
        }
    }
}
