/*
 * Holds one planning run's choices and the category rules. The constructor turns on title years
 * and similar-name grouping, and sets the minimum group size to 2; the other flags start off.
 */
using System.Collections.Generic;

namespace FileOrganizer {
    public sealed class Options {
        public string SourceFolder { get; set; }
        public string TargetFolder { get; set; }
        public bool IncludeSubfolders { get; set; }
        public DateBasis DateBasis { get; set; }
        public bool UseTitleYear { get; set; }
        public bool PreferLastKeyword { get; set; }
        public bool GroupSimilar { get; set; }
        /// <summary>
        /// Planner clamps this to the range 2 to 20 before using it.
        /// </summary>
        public int GroupMinCount { get; set; }

        public Options() {
            GroupSimilar = UseTitleYear = true;
            GroupMinCount = 2;
        }
    }

    public sealed class Rule {
        public string Category { get; internal set; }
        public IList<string> Values { get; internal set; }
    }
}
