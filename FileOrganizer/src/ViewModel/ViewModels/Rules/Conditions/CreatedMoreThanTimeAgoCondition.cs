/*
 * Matches files whose creation time is further in the past than a chosen span. The span is found
 * by looking up ConditionString among the translated labels of TimeSpans. The dictionary is
 * rebuilt on every read in the current language, so the stored label must match one of its keys
 * exactly. Blank paths, missing files and any exception all give false. Exceptions are also
 * logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MinoDor;
using FileOrganizer.Model.Enums;

namespace FileOrganizer.ViewModel.ViewModels.Rules.Conditions
{
    [Serializable]
    public class CreatedMoreThanTimeAgoCondition : ConditionViewModel
    {
        /// <summary>
        /// Starts at 3. In the order TimeSpans is written, that is the 6-hour entry.
        /// </summary>
        private int _selectedIndex = 3;
        public string _validationIssuesText;

        public override string Description
        {
            get { return AbstractApplication.Language.GetTranslation("FileOrganizer.Vms.Rules.Conditions.CreatedSomeTimeAgoDescription"); }
        }

        /// <summary>
        /// The same labels and spans as the last-changed condition. A month counts as 30 days, six
        /// months as 182 days and a year as 365 days.
        /// </summary>
        public Dictionary<string, TimeSpan> TimeSpans
        {
            get
            {
                return new Dictionary<string, TimeSpan>
                {
                    {"5 "+AbstractApplication.Language.GetTranslation("FileOrganizer.Time.Minutes"), new TimeSpan(0, 0, 5, 0, 0)},
                    {"30 "+AbstractApplication.Language.GetTranslation("FileOrganizer.Time.Minutes"), new TimeSpan(0, 0, 30, 0, 0)},
                    {"1 "+AbstractApplication.Language.GetTranslation("FileOrganizer.Time.Hour"), new TimeSpan(0, 1, 0, 0, 0)},
                    {"6 "+AbstractApplication.Language.GetTranslation("FileOrganizer.Time.Hours"), new TimeSpan(0, 6, 0, 0, 0)},
                    {"12 "+AbstractApplication.Language.GetTranslation("FileOrganizer.Time.Hours"), new TimeSpan(0, 12, 0, 0, 0)},
                    {"1 "+AbstractApplication.Language.GetTranslation("FileOrganizer.Time.Day"), new TimeSpan(1, 0, 0, 0, 0)},
                    {"3 "+AbstractApplication.Language.GetTranslation("FileOrganizer.Time.Days"), new TimeSpan(3, 0, 0, 0, 0)},
                    {"1 "+AbstractApplication.Language.GetTranslation("FileOrganizer.Time.Week"), new TimeSpan(7, 0, 0, 0, 0)},
                    {"2 "+AbstractApplication.Language.GetTranslation("FileOrganizer.Time.Weeks"), new TimeSpan(14, 0, 0, 0, 0)},
                    {"1 "+AbstractApplication.Language.GetTranslation("FileOrganizer.Time.Month"), new TimeSpan(30, 0, 0, 0, 0)},
                    {"6 "+AbstractApplication.Language.GetTranslation("FileOrganizer.Time.Months"), new TimeSpan(182, 0, 0, 0, 0)},
                    {"1 "+AbstractApplication.Language.GetTranslation("FileOrganizer.Time.Year"), new TimeSpan(365, 0, 0, 0, 0)},
                    {"2 "+AbstractApplication.Language.GetTranslation("FileOrganizer.Time.Years"), new TimeSpan(730, 0, 0, 0, 0)}
                };
            }
        }

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                SetProperty(ref _selectedIndex, value, "SelectedIndex");
                // The new choice is saved right away through the main window view model.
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

        public override bool Matches(string filepath)
        {
            // Blank paths are rejected before FileInfo is built, so they are never logged as
            // errors.
            if (string.IsNullOrWhiteSpace(filepath))
            {
                return false;
            }
            try
            {
                var info = new FileInfo(filepath);
                if (info.Exists)
                {
                    // Both times are UTC, and the comparison is strict. Example: with the 1-week
                    // span, a file created 10 days ago gives 10 d > 7 d, which is a match.
                    return DateTime.UtcNow - info.CreationTimeUtc > TimeSpans[ConditionString];
                }
            }
            catch (Exception e)
            {
                // An unknown label (KeyNotFoundException) or an unreadable path ends here and is
                // logged. The result is then false.
                AbstractApplication.Log?.Error(e);
            }

            return false;
        }
    }
}
