/*
 * Moves files and keeps a durable per-run log of every move so the run can be reversed later.
 * AppFiles resolves the config and log folders, reads and seeds config text, and defines the log
 * format: Journal writes one quoted eight-column row per line and forces each row to disk, and
 * ReadMoves parses a run log back into its moves, newest first. Executor.Execute checks each
 * included plan item and passes it to MoveOne. MoveOne writes a start row before touching the disk
 * and exactly one completion or failure row after. Undo reads a run log and swaps source and
 * target on each row, feeding them back through the same MoveOne. It then deletes dated folders
 * that became empty, provided they were created no earlier than two minutes before the log's first
 * row.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace FileOrganizer
{
    public static class AppFiles
    {
        /// <summary>
        /// ReadMoves requires this exact first line, and the eight columns match the eight values
        /// Journal.Write emits: time, stage, source, target, size, modified ticks, result and note.
        /// </summary>
        const string Header = "시각,단계,원래 경로,새 경로,크기,수정한 날짜(ticks),결과,메모";
        /// <summary>
        /// \G pins each match to the offset it is given, so fields are read strictly left to right.
        /// Group 1 is a quoted field with doubled quotes inside, group 2 is an unquoted field with
        /// no quote or comma, and group 3 is the separator or end of line. Example: "a""b",7 yields
        /// a"b and then 7.
        /// </summary>
        static readonly Regex Field = new Regex("\\G(?:\"((?:[^\"]|\"\")*)\"|([^\",]*))(,|$)");
        /// <summary>
        /// Size and Ticks are the file length and last-write UTC ticks expected at the source.
        /// Stage holds the last stage ReadMoves saw for the move.
        /// </summary>
        internal sealed class Record { internal string Source, Target, Stage; internal long Size, Ticks; }
        /// <summary>
        /// When set, this replaces both special-folder roots: config is read from it directly and
        /// logs go to its logs subfolder.
        /// </summary>
        public static string BaseDataFolder { get; set; }
        internal static string ConfigFolder { get { return DataFolder(Environment.SpecialFolder.ApplicationData); } }
        internal static string LogFolder { get { return Path.Combine(DataFolder(Environment.SpecialFolder.LocalApplicationData), "logs"); } }

        static string DataFolder(Environment.SpecialFolder location)
        {
            return BaseDataFolder ?? Path.Combine(Environment.GetFolderPath(location), "FileOrganizer");
        }

        /// <summary>
        /// Throws IOException rather than returning null when the resource is missing, so callers
        /// get the same exception type as for a file error.
        /// </summary>
        internal static string ReadResourceText(string resourceName)
        {
            using (var s = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                if (s == null) throw new IOException("기본 설정을 찾지 못했습니다: " + resourceName);
                using (var r = new StreamReader(s, Encoding.UTF8, true)) return r.ReadToEnd();
            }
        }

        /// <summary>
        /// The strict UTF-8 decoder throws on invalid bytes, and the whole file is then decoded
        /// again with code page 949. A byte order mark still selects its own encoding first.
        /// </summary>
        internal static string ReadConfigText(string path)
        {
            Paths.CheckLinks(path);
            var bytes = File.ReadAllBytes(Paths.IO(path));
            try
            {
                using (var r = new StreamReader(new MemoryStream(bytes), new UTF8Encoding(false, true), true))
                    return r.ReadToEnd();
            }
            catch (DecoderFallbackException) { return Encoding.GetEncoding(949).GetString(bytes); }
        }

        /// <summary>
        /// FileMode.Create truncates any existing file. The content is written as UTF-8 with a byte
        /// order mark, which ReadConfigText accepts.
        /// </summary>
        internal static void WriteConfigText(string path, string content)
        {
            Paths.CheckLinks(path);
            var folder = Path.GetDirectoryName(path);
            if (!String.IsNullOrEmpty(folder)) Directory.CreateDirectory(Paths.IO(folder));
            using (var s = new FileStream(Paths.IO(path), FileMode.Create, FileAccess.Write, FileShare.None))
            using (var w = new StreamWriter(s, new UTF8Encoding(true))) w.Write(content);
        }

        /// <summary>
        /// Returns false only when the target already exists. Existence is tested through CreateNew
        /// failing, not checked beforehand, so two concurrent copies cannot both write. Any other
        /// IOException is rethrown.
        /// </summary>
        internal static bool TryCopyConfigNew(string sourcePath, string targetPath)
        {
            Paths.CheckLinks(sourcePath);
            Paths.CheckLinks(targetPath);
            var content = File.ReadAllBytes(Paths.IO(sourcePath));
            var folder = Path.GetDirectoryName(targetPath);
            if (!String.IsNullOrEmpty(folder)) Directory.CreateDirectory(Paths.IO(folder));
            FileStream target;
            try
            {
                target = new FileStream(Paths.IO(targetPath), FileMode.CreateNew, FileAccess.Write, FileShare.None);
            }
            catch (IOException)
            {
                if (File.Exists(Paths.IO(targetPath))) return false;
                throw;
            }
            using (target)
            {
                target.Write(content, 0, content.Length);
                target.Flush();
            }
            return true;
        }

        /// <summary>
        /// Seeds a missing config file from the embedded resource of the same name. If another
        /// process creates the file between the Exists check and CreateNew, the IOException is
        /// swallowed, target stays null and that file is read instead.
        /// </summary>
        internal static string[] ConfigLines(string folder, string name)
        {
            var path = Path.Combine(folder, name);
            Paths.CheckLinks(path);
            Directory.CreateDirectory(Paths.IO(folder));
            if (!File.Exists(Paths.IO(path)))
            {
                var content = ReadResourceText(name);
                FileStream target = null;
                try
                {
                    target = new FileStream(Paths.IO(path), FileMode.CreateNew, FileAccess.Write, FileShare.None);
                }
                catch (IOException)
                {
                    if (!File.Exists(Paths.IO(path))) throw;
                }
                if (target != null)
                    using (target) using (var w = new StreamWriter(target, new UTF8Encoding(true))) w.Write(content);
            }
            // Splits on CRLF, CR or LF. Text ending in a newline therefore yields a final empty
            // element.
            return Regex.Split(ReadConfigText(path), "\\r\\n|\\r|\\n");
        }

        /// <summary>
        /// Lists run logs newest creation time first, with the name breaking ties. Returns an empty
        /// list when the log folder does not exist yet.
        /// </summary>
        internal static IList<string> Recent()
        {
            var folder = Paths.Full(LogFolder);
            Paths.CheckLinks(folder);
            if (!Directory.Exists(Paths.IO(folder))) return new List<string>();
            return new DirectoryInfo(Paths.IO(folder)).GetFiles("정리기록_*.csv")
                .OrderByDescending(f => f.CreationTimeUtc).ThenByDescending(f => f.Name)
                .Select(f => Path.Combine(folder, f.Name)).ToList();
        }

        internal static List<Record> ReadMoves(string path, out bool truncated)
        {
            DateTime? first;
            return ReadMoves(path, out truncated, out first);
        }

        /// <summary>
        /// Returns the moves of a run log in reverse order so undo walks back from the last move.
        /// Failed moves are dropped. A start row with no closing row, left by a run that stopped
        /// mid-move, is kept with its start stage so undo still tries it.
        /// </summary>
        internal static List<Record> ReadMoves(string path, out bool truncated, out DateTime? firstRecordUtc)
        {
            truncated = false;
            firstRecordUtc = null;
            path = Paths.Full(path);
            // Accepts only names Journal builds with the run prefix: eight digits, underscore, six
            // digits, and an optional counter suffix. Undo logs, which carry a different prefix,
            // are therefore rejected.
            if (!Regex.IsMatch(Path.GetFileName(path), "^정리기록_\\d{8}_\\d{6}(?:_\\d+)?\\.csv$"))
                throw new InvalidDataException("파일 정리기의 정리 기록을 선택하세요.");
            Paths.CheckLinks(path);
            var moves = new List<Record>();
            var bytes = File.ReadAllBytes(Paths.IO(path));
            // Bytes after the last newline form an unfinished line, because Journal always ends
            // each row with a newline before flushing. Whitespace there is ignored; anything else
            // sets truncated, and that tail is never parsed. With no newline at all, mark is 0,
            // the header read returns null, and the file is rejected.
            int mark = Array.LastIndexOf(bytes, (byte)'\n') + 1;
            for (int i = mark; i < bytes.Length; i++) if (bytes[i] != ' ' && bytes[i] != '\t' && bytes[i] != '\r' && bytes[i] != '\v' && bytes[i] != '\f') { truncated = true; break; }
            using (var stream = new MemoryStream(bytes, 0, mark))
            using (var reader = new StreamReader(stream, new UTF8Encoding(true, true), false))
            {
                // The byte order mark Journal writes matches this encoding's preamble, so it does
                // not become part of the first line.
                if (reader.ReadLine() != Header) throw new InvalidDataException("정리 기록의 열이 올바르지 않습니다.");
                string line;
                Record open = null;
                bool timeRead = false;
                while ((line = reader.ReadLine()) != null)
                {
                    var parsed = new List<string>();
                    int offset = 0;
                    // Using <= lets a trailing comma produce a final empty field. Example: a,
                    // gives "a" and then "". A blank line gives one field and fails the count
                    // check below.
                    while (offset <= line.Length)
                    {
                        var match = Field.Match(line, offset);
                        if (!match.Success) break;
                        parsed.Add(match.Groups[1].Success ? match.Groups[1].Value.Replace("\"\"", "\"") : match.Groups[2].Value);
                        if (match.Groups[3].Length == 0) break;
                        offset += match.Length;
                    }
                    long size, ticks;
                    if (parsed.Count != 8 || !Int64.TryParse(parsed[4], out size) || size < 0 || !Int64.TryParse(parsed[5], out ticks) || ticks < 0 || ticks > DateTime.MaxValue.Ticks)
                        throw new InvalidDataException("정리 기록의 행을 읽을 수 없습니다.");
                    // Only the first data row's time is parsed. If it cannot be read,
                    // firstRecordUtc stays null and Undo skips folder removal. AssumeLocal applies
                    // only when the text carries no offset.
                    if (!timeRead)
                    {
                        timeRead = true;
                        DateTimeOffset opened;
                        if (DateTimeOffset.TryParse(parsed[0], CultureInfo.InvariantCulture,
                                DateTimeStyles.AssumeLocal, out opened))
                            firstRecordUtc = opened.UtcDateTime;
                    }
                    var row = new Record { Source = parsed[2], Target = parsed[3], Stage = parsed[1], Size = size, Ticks = ticks };
                    if (row.Stage == "시작") { moves.Add(row); open = row; continue; }
                    // A done or failed row must immediately follow its start row with identical
                    // source, target, size and ticks. Any other row order rejects the whole log.
                    if (open == null || open.Source != row.Source || open.Target != row.Target || open.Size != size || open.Ticks != ticks || (row.Stage != "완료" && row.Stage != "실패"))
                        throw new InvalidDataException("정리 기록의 이동 순서가 올바르지 않습니다.");
                    // The open row is always the last one added, so removing the last element
                    // drops exactly the failed move.
                    if (row.Stage == "실패") moves.RemoveAt(moves.Count - 1);
                    else open.Stage = row.Stage;
                    open = null;
                }
            }
            moves.Reverse();
            return moves;
        }

        /// <summary>
        /// Writes one new log file that is never overwritten. Each line is flushed through to disk
        /// before Line returns, so rows written before a crash survive. Errors on the primary file
        /// propagate to the caller. The copy is best effort: an IO or access error discards it and
        /// clears CopyName.
        /// </summary>
        internal sealed class Journal : IDisposable
        {
            readonly StreamWriter primary;
            StreamWriter copy;
            internal readonly string PathName;
            internal string CopyName { get; private set; }

            internal Journal(string folder, string prefix, string copyFolder)
            {
                Paths.CheckLinks(folder);
                Directory.CreateDirectory(Paths.IO(folder));
                var stamp = prefix + DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture);
                // Several runs within the same second get suffixes _1, _2 and so on. Any
                // IOException while the name is still free is rethrown.
                for (int attempt = 0; ; attempt++)
                {
                    PathName = Path.Combine(folder, stamp + (attempt == 0 ? "" : "_" + attempt) + ".csv");
                    try { primary = Create(PathName); break; }
                    catch (IOException)
                    {
                        if (File.Exists(Paths.IO(PathName))) continue;
                        throw;
                    }
                }
                try
                {
                    // Copy failures are absorbed by TryCopy. A failure writing the header to the
                    // primary file disposes what was opened and rethrows.
                    if (copyFolder != null)
                        TryCopy(delegate {
                            Paths.CheckLinks(copyFolder);
                            Directory.CreateDirectory(Paths.IO(copyFolder));
                            CopyName = Path.Combine(copyFolder, Path.GetFileName(PathName));
                            copy = Create(CopyName);
                        });
                    Line(Header);
                }
                catch
                {
                    Dispose();
                    throw;
                }
            }

            static StreamWriter Create(string path)
            {
                // FileShare.Read lets other readers open the log while the run still holds it.
                return new StreamWriter(new FileStream(Paths.IO(path), FileMode.CreateNew,
                    FileAccess.Write, FileShare.Read), new UTF8Encoding(true));
            }

            void TryCopy(Action action)
            {
                try { action(); }
                catch (IOException) { CopyName = null; if (copy != null) { try { copy.Dispose(); } catch (IOException) { } copy = null; } }
                catch (UnauthorizedAccessException) { CopyName = null; if (copy != null) { try { copy.Dispose(); } catch (IOException) { } copy = null; } }
            }

            /// <summary>
            /// Flush moves the text into the FileStream, and Flush(true) then asks the OS to write
            /// it to the disk.
            /// </summary>
            static void FlushLine(StreamWriter writer, string line)
            {
                writer.WriteLine(line);
                writer.Flush();
                ((FileStream)writer.BaseStream).Flush(true);
            }

            void Line(string value)
            {
                FlushLine(primary, value);
                if (copy != null) TryCopy(() => FlushLine(copy, value));
            }

            internal void Write(Record r, string stage, string result, string note)
            {
                var values = new[] { DateTime.Now.ToString("o"), stage, r.Source, r.Target,
                    r.Size.ToString(CultureInfo.InvariantCulture), r.Ticks.ToString(CultureInfo.InvariantCulture), result, note };
                // Every field is quoted with its inner quotes doubled, and CR and LF become
                // spaces, so each row stays one physical line for ReadLine. Example: say "hi"
                // becomes "say ""hi""".
                Line(String.Join(",", values.Select(x => "\"" + x.Replace("\"", "\"\"").Replace('\r', ' ').Replace('\n', ' ') + "\"").ToArray()));
            }

            public void Dispose()
            {
                // The copy is closed first through TryCopy, and the finally block closes the
                // primary even if that throws.
                try { if (copy != null) TryCopy(copy.Dispose); }
                finally { primary.Dispose(); }
            }
        }
    }

    public static class Executor
    {
        public static IList<string> RecentLogs() { return AppFiles.Recent(); }

        /// <summary>
        /// Returns before any log is created when the run is cancelled or no item is included.
        /// Cancellation is checked only between items. Progress counts skipped items too, so done
        /// always reaches selected.Count unless the run is cancelled.
        /// </summary>
        public static RunResult Execute(IList<PlanItem> items, Options o, CancellationToken ct, Action<int, int> progress)
        {
            var result = new RunResult();
            var selected = items.Where(i => i.Include).ToList();
            if (ct.IsCancellationRequested || selected.Count == 0) return result;
            var valid = Scanner.Validate(o);
            if (valid != null) { result.Failed.Add(new SkippedItem(o.SourceFolder, valid)); return result; }
            var source = Paths.Full(o.SourceFolder);
            var target = Paths.Full(o.TargetFolder);
            try
            {
                using (var journal = new AppFiles.Journal(Paths.Full(AppFiles.LogFolder), "정리기록_", Path.Combine(target, "_정리기록")))
                {
                    result.LogPath = journal.PathName;
                    try
                    {
                        int done = 0;
                        foreach (var item in selected)
                        {
                            if (ct.IsCancellationRequested) break;
                            // Paths must lie inside the validated folders. Otherwise the item is
                            // skipped with its own note, or with a request to recompute.
                            if (String.IsNullOrEmpty(item.NewPath) || !Paths.Within(item.NewPath, target) || !Paths.Within(item.OriginalPath, source))
                                result.Skipped.Add(new SkippedItem(item.OriginalPath,
                                    String.IsNullOrEmpty(item.Note) ? "새 위치를 다시 계산하세요." : item.Note));
                            else MoveOne(new AppFiles.Record { Source = item.OriginalPath, Target = item.NewPath,
                                Size = item.Size, Ticks = item.ModifiedUtcTicks }, false, false, result, journal);
                            done++;
                            if (progress != null) progress(done, selected.Count);
                        }
                    }
                    finally { result.LogCopyPath = journal.CopyName; }
                }
            }
            catch (Exception e) { if (!Scanner.Expected(e)) throw; LogFailure(result, e); }
            return result;
        }

        /// <summary>
        /// Each log row is replayed with source and target swapped, keeping the recorded size and
        /// ticks. Files changed since the run are therefore skipped unless includeChanged is set.
        /// The undo log sits beside the chosen log and has no copy.
        /// </summary>
        public static RunResult Undo(string logPath, bool includeChanged, CancellationToken ct, Action<int, int> progress)
        {
            var result = new RunResult();
            if (ct.IsCancellationRequested) return result;
            try
            {
                var resolved = Paths.Full(logPath);
                bool truncated;
                DateTime? runStarted;
                var rows = AppFiles.ReadMoves(resolved, out truncated, out runStarted);
                using (var journal = new AppFiles.Journal(Path.GetDirectoryName(resolved), "되돌리기기록_", null))
                {
                    result.LogPath = journal.PathName;
                    if (truncated) result.Skipped.Add(new SkippedItem(resolved, "기록 마지막 줄 손상: 그 줄의 이동은 확인할 수 없습니다"));
                    var candidates = new HashSet<string>(Paths.Comparer);
                    int done = 0;
                    foreach (var row in rows)
                    {
                        if (ct.IsCancellationRequested) break;
                        // Comparing Moved before and after is how a row is known to have actually
                        // moved back. Only then do its dated folders become removal candidates.
                        int before = result.Moved;
                        MoveOne(new AppFiles.Record { Source = row.Target, Target = row.Source, Size = row.Size, Ticks = row.Ticks }, true, includeChanged, result, journal);
                        if (result.Moved > before) AddEmptyFolderCandidates(candidates, row.Target);
                        done++;
                        if (progress != null) progress(done, rows.Count);
                    }
                    if (runStarted != null && candidates.Count > 0)
                        RemoveEmptyFolders(candidates, runStarted.Value, result, journal);
                }
            }
            catch (Exception e)
            {
                if (!Scanner.Expected(e) && !(e is InvalidDataException)) throw;
                // LogPath is still null when ReadMoves or Journal creation failed, so the error is
                // reported against the chosen log path.
                if (result.LogPath == null) result.Failed.Add(new SkippedItem(logPath, "기록을 열 수 없습니다: " + e.Message));
                else LogFailure(result, e);
            }
            return result;
        }

        /// <summary>
        /// Collects the folders a run may have created above a file. If the grandparent has a
        /// year-like name, the parent and grandparent are added. If the great-grandparent does, all
        /// three are added. Example: T\1234\05\a.txt adds T\1234\05 and T\1234. A blocked level
        /// stops the walk.
        /// </summary>
        static void AddEmptyFolderCandidates(HashSet<string> candidates, string newPath)
        {
            if (String.IsNullOrEmpty(newPath)) return;
            var parent = Path.GetDirectoryName(newPath);
            if (IsBlockedCandidate(parent)) return;
            var grandparent = Path.GetDirectoryName(parent);
            if (IsBlockedCandidate(grandparent)) return;
            if (IsYearFolderName(Path.GetFileName(grandparent)))
            {
                candidates.Add(parent);
                candidates.Add(grandparent);
                return;
            }
            var greatGrandparent = Path.GetDirectoryName(grandparent);
            if (IsBlockedCandidate(greatGrandparent)) return;
            if (IsYearFolderName(Path.GetFileName(greatGrandparent)))
            {
                candidates.Add(parent);
                candidates.Add(grandparent);
                candidates.Add(greatGrandparent);
            }
        }

        static bool IsBlockedCandidate(string path)
        {
            // GetDirectoryName returns null for a root, so drive roots are never candidates. The
            // log copy folder is never a candidate either.
            if (String.IsNullOrEmpty(path) || Path.GetDirectoryName(path) == null) return true;
            if (Paths.Comparer.Equals(Path.GetFileName(path), "_정리기록")) return true;
            return Scanner.Forbidden(path);
        }

        static bool IsYearFolderName(string name)
        {
            // The unknown-date name is tested first, so a null name only reaches the length check.
            if (Paths.Comparer.Equals(name, Planner.UnknownYearLabel)) return true;
            if (name == null || name.Length != 4) return false;
            for (int i = 0; i < 4; i++) if (name[i] < '0' || name[i] > '9') return false;
            return true;
        }

        /// <summary>
        /// Paths are ordered longest first so children are deleted before their parents. Delete is
        /// not recursive, so a folder that is not empty throws an expected exception and is
        /// skipped. Example: first row at 10:00 UTC gives a floor of 09:58; an empty folder created
        /// at 09:59 is removed, while one created at 09:50 is kept.
        /// </summary>
        static void RemoveEmptyFolders(HashSet<string> candidates, DateTime firstRecordUtc,
            RunResult result, AppFiles.Journal journal)
        {
            var floor = firstRecordUtc.AddMinutes(-2);
            foreach (var path in candidates.OrderByDescending(p => p.Length).ThenBy(p => p, Paths.Comparer))
            {
                try
                {
                    var io = Paths.IO(path);
                    if (!Directory.Exists(io)) continue;
                    Paths.CheckLinks(path);
                    var info = new DirectoryInfo(io);
                    if ((info.Attributes & FileAttributes.ReparsePoint) != 0) continue;
                    if (info.CreationTimeUtc < floor) continue;
                    Directory.Delete(io, false);
                }
                catch (Exception e) { if (!Scanner.Expected(e)) throw; continue; }
                // Reached only after a successful delete. Every skip path above continues before
                // this point.
                result.RemovedFolders++;
                journal.Write(new AppFiles.Record { Source = path, Target = "" }, "폴더 정리", "빈 폴더 지움", "");
            }
        }

        static void LogFailure(RunResult result, Exception e)
        {
            result.Failed.Add(new SkippedItem(result.LogPath ?? AppFiles.LogFolder, "기록을 쓸 수 없어 중단했습니다: " + e.Message));
        }

        /// <summary>
        /// Returns a skip reason or null. Paths must already equal their Full form, so rows with
        /// relative or unnormalized paths are refused. Source and target must be on one drive. Size
        /// and last-write ticks must still match unless includeChanged is set.
        /// </summary>
        static string Inspect(AppFiles.Record r, bool undo, bool includeChanged)
        {
            if (!Paths.Comparer.Equals(r.Source, Paths.Full(r.Source)) ||
                !Paths.Comparer.Equals(r.Target, Paths.Full(r.Target)) ||
                Scanner.Forbidden(r.Source) || Scanner.Forbidden(r.Target)) return "허용되지 않은 경로";
            if (!Paths.SameDrive(r.Source, r.Target)) return "다른 드라이브";
            if (Paths.Comparer.Equals(r.Source, r.Target)) return "이미 정리됨";
            Paths.CheckLinks(r.Source);
            Paths.CheckLinks(r.Target);
            var info = new FileInfo(Paths.IO(r.Source));
            if (!info.Exists) return undo ? "정리 뒤 옮겨졌거나 지워짐" : "미리보기 뒤 바뀜";
            String reason = Scanner.AttributeReason(info.Attributes) ?? Scanner.FileReason(info.Name);
            if (reason != null) return reason;
            if (!includeChanged && (info.Length != r.Size || info.LastWriteTimeUtc.Ticks != r.Ticks))
                return undo ? "정리 뒤 바뀜" : "미리보기 뒤 바뀜";
            return null;
        }

        /// <summary>
        /// A folder with the target's name blocks the move just as a file does.
        /// </summary>
        static bool Occupied(string path) { return File.Exists(Paths.IO(path)) || Directory.Exists(Paths.IO(path)); }
        static string Collision(bool undo) { return undo ? "원래 자리에 같은 이름 파일 있음" : "대상에 같은 이름 파일 있음"; }

        /// <summary>
        /// Decides what a throwing File.Move actually did. If the source is still there, the result
        /// is collision when the target is occupied, otherwise failed. If the source is gone and
        /// the target matches the size and ticks, the move happened. Errors while checking count as
        /// failed.
        /// </summary>
        internal static string ResolveAfterMoveError(string source, string target, long size, long modifiedUtcTicks)
        {
            try
            {
                if (File.Exists(Paths.IO(source))) return Occupied(target) ? "collision" : "failed";
                var info = new FileInfo(Paths.IO(target));
                return info.Exists && info.Length == size && info.LastWriteTimeUtc.Ticks == modifiedUtcTicks ? "moved" : "failed";
            }
            catch (Exception e) { if (!Scanner.Expected(e)) throw; return "failed"; }
        }

        /// <summary>
        /// The start row is written before any change to disk, and exactly one closing row follows
        /// it, the order ReadMoves enforces. A reason found by the first Inspect, or an error it
        /// throws, is recorded without any log row.
        /// </summary>
        static void MoveOne(AppFiles.Record r, bool undo, bool includeChanged, RunResult result, AppFiles.Journal journal)
        {
            string reason;
            try { reason = Inspect(r, undo, includeChanged); }
            catch (Exception e) { if (!Scanner.Expected(e)) throw; result.Failed.Add(new SkippedItem(r.Source, Scanner.Error(e))); return; }
            if (reason != null) { result.Skipped.Add(new SkippedItem(r.Source, reason)); return; }
            journal.Write(r, "시작", "", "");
            bool skipped = false, moveStarted = false;
            string movedNote = "";
            // With includeChanged these take the file's current size and ticks, so
            // ResolveAfterMoveError compares against the file as it was moved. The log rows keep
            // the recorded values, which ReadMoves needs to pair them.
            long expectedSize = r.Size, expectedTicks = r.Ticks;
            try
            {
                Directory.CreateDirectory(Paths.IO(Path.GetDirectoryName(r.Target)));
                // Inspection runs again after the start row because the file may have changed
                // since the first check.
                reason = Inspect(r, undo, includeChanged);
                if (reason == null && Occupied(r.Target)) reason = Collision(undo);
                if (reason == null)
                {
                    if (includeChanged)
                    {
                        var now = new FileInfo(Paths.IO(r.Source));
                        expectedSize = now.Length;
                        expectedTicks = now.LastWriteTimeUtc.Ticks;
                    }
                    moveStarted = true;
                    File.Move(Paths.IO(r.Source), Paths.IO(r.Target));
                }
                else skipped = true;
            }
            catch (Exception e)
            {
                if (!Scanner.Expected(e)) throw;
                // An exception before File.Move, such as one from CreateDirectory, can only mean
                // the move did not happen.
                var state = moveStarted ? ResolveAfterMoveError(r.Source, r.Target, expectedSize, expectedTicks) : "failed";
                if (state == "moved") { reason = null; movedNote = "예외 뒤 이동 확인"; }
                else if (state == "collision" && e is IOException) { skipped = true; reason = Collision(undo); }
                else reason = Scanner.Error(e);
            }
            if (reason != null)
            {
                (skipped ? result.Skipped : result.Failed).Add(new SkippedItem(r.Source, reason));
                journal.Write(r, "실패", skipped ? "건너뜀" : "실패", reason);
                return;
            }
            result.Moved++;
            journal.Write(r, "완료", "옮김", movedNote);
        }
    }
}
