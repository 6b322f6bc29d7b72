/*
 * Matches files whose last write time is further in the past than a chosen span. The span is
 * looked up in TimeSpans by the ConditionString label. TimeSpans is rebuilt on every read with
 * translated unit names, so a stored label only finds its span while it equals a key built in the
 * current language. Any failure while checking a file is logged and counts as no match.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MinoDor;
using FileOrganizer.Model.Enums;

namespace FileOrganizer.ViewModel.ViewModels.Rules.Conditions
{
    [Serializable]
    public class ChangedMoreThanTimeAgoCondition : ConditionViewModel
    {

        /// <summary>
        /// Starts at 3. In the order TimeSpans is written, that is the fourth entry, the 6-hour
        /// span.
        /// </summary>
        private int _selectedIndex = 3;
        public string _validationIssuesText;

        public override string Description
        {
            get { return AbstractApplication.Language.GetTranslation("FileOrganizer.RuleView.Conditions.ChangedCondition.Description"); }
        }

        /// <summary>
        /// Keys are a count plus a translated unit, for example "12 " followed by the hours label.
        /// Months and years use fixed day counts: 30, 182, 365 and 730.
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
                // Every change of the chosen span is saved at once through the main window view
                // model.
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

        public string ValidationIssuesText
        {
            get { return _validationIssuesText; }
            set { SetProperty(ref _validationIssuesText, value, "ValidationIssuesText"); }
        }

        public override bool Matches(string filepath)
        {
            try
            {
                // A null or badly formed path makes FileInfo throw. The catch below logs it, and
                // the result is false.
                var info = new FileInfo(filepath);
                if (info.Exists)
                {
                    // The comparison is strict and both times are UTC. Example: with the 1-day
                    // span, a file last written 30 hours ago gives 30 h > 24 h, which is a match.
                    // A file aged exactly 24 hours is not.
                    return DateTime.UtcNow - info.LastWriteTimeUtc > TimeSpans[ConditionString];
                }
            }
            catch (Exception e)
            {
                // A label missing from TimeSpans raises KeyNotFoundException, which lands here as
                // well. A file that does not exist falls through to false without logging.
                AbstractApplication.Log?.Error(e);
            }
            return false;
        }
    }
}
