/*
 * Carries data from scanning through planning to the result dialog. Each PlanItem holds one file's
 * facts, the year and category Planner derives for it with their reasons, and the destination it
 * assigns. ScanResult pairs the planned items with files skipped while scanning. RunResult holds
 * counts, skipped and failed entries, and log locations.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace FileOrganizer {
    public sealed class PlanItem {
        public string OriginalPath { get; internal set; }
        public string FileName { get { return Path.GetFileName(OriginalPath); } }
        public long Size { get; internal set; }
        public DateTime Created { get; internal set; }
        public DateTime Modified { get; internal set; }
        /// <summary>
        /// Sort key in Planner.AssignNames: among files bound for the same folder, the one with the
        /// smallest value keeps its plain name.
        /// </summary>
        internal long ModifiedUtcTicks { get; set; }
        public int Year { get; internal set; }
        public string YearReason { get; internal set; }
        public string Category { get; internal set; }
        public string CategoryReason { get; internal set; }
        public string Group { get; internal set; }
        public string NewPath { get; internal set; }
        public string Note { get; internal set; }
        public bool Include { get; set; }
        /// <summary>
        /// Null means no override; any non-null value replaces keyword matching, and an empty or
        /// unusable value falls back to the default category.
        /// </summary>
        public string CategoryOverride { get; set; }
        public string GroupOverride { get; set; }

        public PlanItem() { Include = true; }
    }

    public sealed class SkippedItem {
        public string Path { get; private set; }
        public string Reason { get; private set; }

        public SkippedItem(string path, string reason) {
            Path = path;
            Reason = reason;
        }
    }

    public sealed class ScanResult {
        public readonly List<PlanItem> Items = new List<PlanItem>();
        public readonly List<SkippedItem> Skipped = new List<SkippedItem>();
    }

    public sealed class RunResult {
        public int Moved { get; internal set; }
        public int RemovedFolders { get; internal set; }
        public readonly List<SkippedItem> Skipped = new List<SkippedItem>();
        public readonly List<SkippedItem> Failed = new List<SkippedItem>();
        public string LogPath { get; internal set; }
        public string LogCopyPath { get; internal set; }
    }
}
