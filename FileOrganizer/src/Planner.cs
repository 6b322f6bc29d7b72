/*
 * Decides where each file goes. Each file gets a year from a date in its title or from its file
 * dates, and a category from keyword rules, then extension rules, then a default. Included files
 * are bucketed under target\year\category. Within a bucket, words shared by enough titles become
 * subfolders, and AssignNames gives each file a unique name there. Recompute rebuilds all derived
 * fields, so it can run again after Include or an override changes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace FileOrganizer {
    public static class Planner {
        /// <summary>
        /// A file date with an earlier year counts as missing, and the file goes under the
        /// unknown-year label.
        /// </summary>
        internal const int MinTrustedYear = 1980;
        internal const string UnknownYearLabel = "날짜 모름";
        const string UnknownYearReason = "날짜 정보 없음 (1980-01-01 이전)";
        /// <summary>
        /// Matches four digits not preceded by a digit, optionally followed by four more digits or
        /// by month and day joined with one repeated separator. The lookahead rejects a following
        /// digit and unit suffixes such as px, p or k, so the 1920 in 1920x1080 is never taken.
        /// </summary>
        static readonly Regex Years = new Regex(@"(?<!\d)(?<year>[0-9]{4})(?:[0-9]{4}|(?<sep>[._-])[0-9]{2}\k<sep>[0-9]{2})?(?!\d|px|[pk번개원명회점쪽장x])", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        static readonly Regex Tokens = new Regex(@"[가-힣]+|[A-Za-z0-9]+");
        static readonly Regex Numbered = new Regex(@"^(.*) \(([0-9]+)\)$");

        static int TitleYear(string title) {
            foreach (Match match in Years.Matches(title)) {
                int year = int.Parse(match.Groups["year"].Value, CultureInfo.InvariantCulture);
                // A bare year must lie between 1990 and next year, and longer matches must parse
                // exactly. In photo_1080_20230517, 1080 is skipped and 2023 is returned; 20231301
                // fails to parse and is passed over.
                if (match.Length == 4 && (year < 1990 || year > DateTime.Today.Year + 1)) continue;
                DateTime parsed;
                if (match.Length > 4 && !DateTime.TryParseExact(match.Value, new[] { "yyyyMMdd", "yyyy.MM.dd", "yyyy-MM-dd", "yyyy_MM_dd" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsed))
                    continue;
                return year;
            }
            return 0;
        }

        internal static bool IsTrustedDate(DateTime date) { return date.Year >= MinTrustedYear; }

        internal static DateTime SelectDate(PlanItem item, DateBasis basis, out bool isCreated, out bool isTrusted) {
            if (basis == DateBasis.Created) { isCreated = true; isTrusted = IsTrustedDate(item.Created); return item.Created; }
            if (basis == DateBasis.Modified) { isCreated = false; isTrusted = IsTrustedDate(item.Modified); return item.Modified; }
            // With no basis forced, the earlier of two trusted dates wins, and a lone trusted date
            // is used. With neither trusted, the earlier date is returned but isTrusted is false,
            // so for created 2021 and modified 2019 the modified date is picked.
            bool createdOk = IsTrustedDate(item.Created), modifiedOk = IsTrustedDate(item.Modified);
            if (createdOk && modifiedOk) isCreated = item.Created < item.Modified;
            else if (createdOk) isCreated = true;
            else if (modifiedOk) isCreated = false;
            else isCreated = item.Created < item.Modified;
            isTrusted = createdOk || modifiedOk;
            return isCreated ? item.Created : item.Modified;
        }

        static void Classify(PlanItem i, Options o, Settings s, string title) {
            bool isCreated;
            bool isTrusted;
            i.Year = o.UseTitleYear ? TitleYear(title) : 0;
            if (i.Year != 0) {
                i.YearReason = "제목 연도 " + i.Year;
            } else {
                DateTime date = SelectDate(i, o.DateBasis, out isCreated, out isTrusted);
                if (isTrusted) {
                    i.Year = date.Year;
                    i.YearReason = isCreated ? "만든 날짜" : "수정한 날짜";
                } else {
                    i.Year = 0;
                    i.YearReason = UnknownYearReason;
                }
            }

            // The override skips every rule, but the year above is still recomputed.
            if (i.CategoryOverride != null) {
                i.Category = Clean(i.CategoryOverride, "기타");
                i.CategoryReason = "직접 바꿈";
                return;
            }
            Rule match = null;
            string matchedToken = null;
            // The keyword whose last occurrence ends furthest right wins, and the longer value
            // wins a tie; in budget_photo, photo ends later than budget.
            if (o.PreferLastKeyword) {
                int bestEnd = -1;
                foreach (Rule rule in s.Categories)
                    foreach (string value in rule.Values) {
                        int index = title.LastIndexOf(value, StringComparison.OrdinalIgnoreCase);
                        if (index < 0) continue;
                        int end = index + value.Length;
                        if (match == null || end > bestEnd || (end == bestEnd && value.Length > matchedToken.Length)) {
                            match = rule;
                            matchedToken = value;
                            bestEnd = end;
                        }
                    }
            } else {
                // Otherwise the first rule in settings order wins, and within it the first listed
                // value found in the title.
                foreach (Rule rule in s.Categories) {
                    string token = rule.Values.FirstOrDefault(x => title.IndexOf(x, StringComparison.OrdinalIgnoreCase) >= 0);
                    if (token != null) { match = rule; matchedToken = token; break; }
                }
            }
            if (match != null) { i.Category = Clean(match.Category, "기타"); i.CategoryReason = "키워드 '" + matchedToken + "'"; return; }
            // The extension keeps its dot and compares case-insensitively; a file without one gets
            // an empty string here.
            string ext = Path.GetExtension(i.FileName);
            var byExt = s.Extensions.FirstOrDefault(rule => rule.Values.Contains(ext, Paths.Comparer));
            i.Category = byExt == null ? "기타" : Clean(byExt.Category, "기타");
            i.CategoryReason = byExt == null ? "해당 없음" : "확장자 " + ext.ToLowerInvariant();
        }

        internal static List<string> Words(string title, Settings s) {
            var result = new List<string>();
            foreach (Match match in Tokens.Matches(title)) {
                string word = match.Value.ToLowerInvariant();
                bool korean = word[0] >= 0xAC00 && word[0] <= 0xD7A3;
                if (word.All(char.IsDigit) || s.Common.Contains(word) || s.Keywords.Contains(word)) continue;
                // Hangul words not in s.Keep lose the first listed suffix that leaves at least two
                // characters. The result is then checked again against the minimum length (2 for
                // Hangul, 3 otherwise), s.Common, s.Keywords and earlier words, so each word
                // appears at most once per title.
                if (korean && !s.Keep.Contains(word)) {
                    string suffix = s.Suffixes.FirstOrDefault(x => word.Length - x.Length >= 2 && word.EndsWith(x, StringComparison.Ordinal));
                    if (suffix != null) word = word.Substring(0, word.Length - suffix.Length);
                }
                if (word.Length < (korean ? 2 : 3) || s.Common.Contains(word) || s.Keywords.Contains(word) || result.Contains(word)) continue;
                result.Add(word);
            }
            return result;
        }

        static string Clean(string name, string fallback) {
            // Also drops trailing spaces and dots; a reserved base name gets an underscore before
            // its first dot, so con.txt becomes con_.txt and NUL becomes NUL_.
            name = new string(name.Where(c => Array.IndexOf(Path.GetInvalidFileNameChars(), c) < 0).ToArray()).Trim().TrimEnd(' ', '.');
            if (name.Length == 0) return fallback;
            if (Paths.IsReserved(name)) {
                int dot = name.IndexOf('.');
                name = name.Insert(dot < 0 ? name.Length : dot, "_");
            }
            return name;
        }

        public static void Plan(ScanResult r, Options o, Settings s) { Recompute(r.Items, o, s); }

        public static void Recompute(IList<PlanItem> items, Options o, Settings s) {
            string target = Paths.Full(o.TargetFolder);
            var words = new Dictionary<PlanItem, List<string>>();
            var buckets = new Dictionary<string, List<PlanItem>>(Paths.Comparer);
            foreach (PlanItem i in items) {
                string name = Path.GetFileNameWithoutExtension(i.FileName);
                Classify(i, o, s, name);
                // Every item is reset, so an excluded item keeps its year and category but gets no
                // group or path.
                i.Note = i.CategoryOverride != null || i.GroupOverride != null ? "직접 바꿈" : "";
                i.Group = i.NewPath = "";
                if (!i.Include) continue;
                string year = i.Year == 0 ? UnknownYearLabel : i.Year.ToString(CultureInfo.InvariantCulture);
                string key = Path.Combine(target, year, i.Category);
                List<PlanItem> bucket;
                if (!buckets.TryGetValue(key, out bucket)) buckets.Add(key, bucket = new List<PlanItem>());
                bucket.Add(i);
                words[i] = Words(name, s);
            }
            foreach (var category in buckets) {
                // Because Words lists each word once per title, a count is the number of files in
                // the bucket that share the word.
                var counts = category.Value.SelectMany(i => words[i]).GroupBy(w => w).ToDictionary(g => g.Key, g => g.Count());
                foreach (PlanItem x in category.Value) {
                    // With grouping off, files stay in the category folder and group overrides are
                    // ignored too.
                    if (!o.GroupSimilar) continue;
                    if (x.GroupOverride != null) { x.Group = Clean(x.GroupOverride, ""); continue; }
                    // A word qualifies when at least the clamped minimum of files share it, or
                    // when a folder of that name already exists; then the most shared word wins,
                    // and the longer one breaks a tie. For trip_jeju_a, trip_jeju_b and
                    // trip_busan, trip (3) beats jeju (2).
                    x.Group = words[x].Where(w => counts[w] >= Math.Max(2, Math.Min(20, o.GroupMinCount)) || Directory.Exists(Paths.IO(Path.Combine(category.Key, Clean(w, ""))))).OrderByDescending(w => counts[w]).ThenByDescending(w => w.Length).Select(w => Clean(w, "")).FirstOrDefault() ?? "";
                }
                foreach (var folder in category.Value.GroupBy(i => i.Group, Paths.Comparer)) {
                    // An empty group combines to the category folder itself.
                    string dir = Path.Combine(category.Key, folder.Key);
                    try { AssignNames(dir, folder); }
                    catch (Exception ex) {
                        // Only exceptions Scanner.Expected accepts, or overflow from the checked
                        // counter, are absorbed: the whole folder loses its paths and gets the
                        // error in its note.
                        if (!Scanner.Expected(ex) && !(ex is OverflowException)) throw;
                        foreach (PlanItem i in folder) { i.NewPath = ""; AddNote(i, Scanner.Error(ex)); }
                    }
                }
            }
        }

        static void AddNote(PlanItem i, string note) { i.Note = i.Note.Length == 0 ? note : i.Note + ", " + note; }

        static void AssignNames(string dir, IEnumerable<PlanItem> items) {
            Paths.CheckLinks(dir);
            var used = new HashSet<string>(Paths.Comparer);
            var next = new Dictionary<string, long>(Paths.Comparer);
            // Records existing names, and for names of the form stem (n) the highest n per stem
            // plus extension; a number too large for long throws.
            if (Directory.Exists(Paths.IO(dir))) foreach (FileSystemInfo child in new DirectoryInfo(Paths.IO(dir)).EnumerateFileSystemInfos()) {
                used.Add(child.Name);
                var m = Numbered.Match(Path.GetFileNameWithoutExtension(child.Name));
                long n;
                if (m.Success) {
                    if (!long.TryParse(m.Groups[2].Value, out n)) throw new IOException("기존 순번이 너무 큽니다.");
                    string stem = m.Groups[1].Value + Path.GetExtension(child.Name);
                    long old; next.TryGetValue(stem, out old);
                    next[stem] = Math.Max(old, n);
                }
            }
            var originalNames = new HashSet<string>(items.Select(i => i.FileName), Paths.Comparer);
            // Ordering by oldest modification, then path, makes the result repeatable and lets the
            // oldest file keep the plain name.
            foreach (PlanItem i in items.OrderBy(x => x.ModifiedUtcTicks).ThenBy(x => x.OriginalPath, Paths.Comparer)) {
                string name = i.FileName, path = Path.Combine(dir, name);
                // Its name is already in used from the directory listing.
                if (Paths.Comparer.Equals(i.OriginalPath, path)) {
                    i.NewPath = path;
                    AddNote(i, "이미 정리됨");
                    continue;
                }
                long n;
                // Numbering starts after the highest recorded n, or at 1, and also avoids names
                // other planned files keep as their own. With a (3).txt present, a new a.txt
                // becomes a (4).txt, whether or not a.txt exists.
                if (next.TryGetValue(name, out n) || used.Contains(name)) {
                    do { n = checked(n + 1); name = Path.GetFileNameWithoutExtension(i.FileName) + " (" + n.ToString(CultureInfo.InvariantCulture) + ")" + Path.GetExtension(i.FileName); }
                    while (used.Contains(name) || originalNames.Contains(name));
                    next[i.FileName] = n;
                    AddNote(i, "같은 이름: (" + n + ") 붙임");
                }
                used.Add(name);
                i.NewPath = Path.Combine(dir, name);
            }
        }
    }
}
