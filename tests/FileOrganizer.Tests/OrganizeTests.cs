/*
 * Tests the organizer end to end inside a Sandbox folder. OptionsFor and Preview build options and
 * a plan the same way for each test: Settings.Load, then Scanner.Scan, then Planner.Plan. The
 * facts check Validate messages, planned years, groups and numbering, grid edits through
 * Planner.Recompute, Executor.Execute and Executor.Undo with their logs, and the console Program
 * run as a separate process. Sandbox gives every file a modified date in 2019 unless another year
 * is passed, which is why most expected paths sit under a "2019" folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace FileOrganizer.Tests
{
    public class OrganizeTests
    {
        /// <summary>
        /// The target lies inside the source, and IncludeSubfolders lets the scan reach it;
        /// PreviewPlansYearsGroupsNumberingAndSkips expects that folder to be listed as skipped
        /// rather than planned.
        /// </summary>
        static Options OptionsFor(Sandbox box) => new Options
        {
            SourceFolder = Path.Combine(box.Root, "src"),
            TargetFolder = Path.Combine(box.Root, "src", "정리됨"),
            IncludeSubfolders = true,
        };

        /// <summary>
        /// Plan is called after Scan and its return value is not used; the tests read NewPath,
        /// Year, Group and the reasons from the items of the ScanResult that Scan returned.
        /// </summary>
        static ScanResult Preview(Options options)
        {
            // Loads the rule files from the sandbox data folder; RuleTests shows a first load
            // seeds them with defaults.
            Settings settings = Settings.Load();
            ScanResult plan = Scanner.Scan(options, settings, CancellationToken.None, null);
            Planner.Plan(plan, options, settings);
            return plan;
        }

        [Fact]
        public void ValidationRefusesBadFolders()
        {
            using (var box = new Sandbox())
            {
                string source = box.Dir("src");
                // The .git subfolder is what makes "project" a refused source folder in the last
                // assertion.
                box.Dir("project/.git");
                // Validate returns null when it accepts the options; a target nested inside the
                // source is accepted.
                Assert.Null(Scanner.Validate(new Options { SourceFolder = source, TargetFolder = Path.Combine(source, "정리됨") }));
                Assert.Equal("파일 사용 중 또는 경로 문제: 일반 폴더 경로를 입력하세요.",
                    Scanner.Validate(new Options { SourceFolder = " ", TargetFolder = Path.Combine(source, "정리됨") }));
                // A target that is an ancestor of the source (box.Root holds src) is refused.
                Assert.Equal("대상은 원본과 같거나 그 상위 폴더일 수 없습니다.",
                    Scanner.Validate(new Options { SourceFolder = source, TargetFolder = box.Root }));
                Assert.Equal("정리할 폴더를 찾지 못했습니다.",
                    Scanner.Validate(new Options { SourceFolder = Path.Combine(box.Root, "none"), TargetFolder = Path.Combine(box.Root, "out") }));
                Assert.Equal("프로젝트·프로그램 폴더는 정리할 수 없습니다.",
                    Scanner.Validate(new Options { SourceFolder = Path.Combine(box.Root, "project"), TargetFolder = Path.Combine(box.Root, "out") }));
            }
        }

        [Fact]
        public void PreviewPlansYearsGroupsNumberingAndSkips()
        {
            using (var box = new Sandbox())
            {
                // The name carries 20210315 but the file date is 2019; the expected Year of 2021
                // and its reason show that a year in the title takes precedence over the modified
                // date.
                box.File("src/계획_20210315.hwp", year: 2019);
                box.File("src/garden_1.jpg");
                // With garden_1 at the top and garden_2 in a subfolder, both share the "garden"
                // prefix, so both plan into a garden folder under the picture category.
                box.File("src/sub/garden_2.jpg");
                box.File("src/memo.txt");
                // This file already sits where memo.txt would go, so the planned name gets " (1)"
                // and a note.
                box.File("src/정리됨/2019/문서/memo.txt");
                box.File("src/~$임시.docx");
                // The .git folder makes all of proj skipped, so main.txt never becomes an item.
                box.File("src/proj/.git/HEAD");
                box.File("src/proj/main.txt");
                Options options = OptionsFor(box);
                ScanResult plan = Preview(options);
                var byName = plan.Items.ToDictionary(i => i.FileName);
                string target = options.TargetFolder;

                // Four items remain: the hwp, the two jpgs and the top-level memo.txt; the temp
                // file, proj and the target folder are skipped.
                Assert.Equal(4, plan.Items.Count);
                Assert.Equal(2021, byName["계획_20210315.hwp"].Year);
                Assert.Equal("제목 연도 2021", byName["계획_20210315.hwp"].YearReason);
                Assert.Equal("수정한 날짜", byName["memo.txt"].YearReason);
                Assert.Equal(Path.Combine(target, "2019", "그림", "garden", "garden_2.jpg"), byName["garden_2.jpg"].NewPath);
                Assert.Equal("garden", byName["garden_1.jpg"].Group);
                Assert.Equal(Path.Combine(target, "2019", "문서", "memo (1).txt"), byName["memo.txt"].NewPath);
                Assert.Equal("같은 이름: (1) 붙임", byName["memo.txt"].Note);
                // Keyed by the last path segment, so skipped folders appear under their folder
                // name; a repeated name would make ToDictionary throw.
                var skipped = plan.Skipped.ToDictionary(s => Path.GetFileName(s.Path), s => s.Reason);
                Assert.Equal("임시 파일", skipped["~$임시.docx"]);
                Assert.Equal("프로젝트·프로그램 폴더", skipped["proj"]);
                Assert.Equal("정리 후 둘 폴더", skipped["정리됨"]);

                var cancelled = new CancellationTokenSource();
                // An already cancelled token makes Scan throw instead of returning a partial
                // result.
                cancelled.Cancel();
                Assert.Throws<OperationCanceledException>(() => Scanner.Scan(options, Settings.Load(), cancelled.Token, null));
            }
        }

        [Fact]
        public void GridEditsAreRecomputed()
        {
            using (var box = new Sandbox())
            {
                box.File("src/garden_1.jpg");
                box.File("src/garden_2.jpg");
                box.File("src/report.pdf");
                Options options = OptionsFor(box);
                ScanResult plan = Preview(options);
                var byName = plan.Items.ToDictionary(i => i.FileName);
                string year = Path.Combine(options.TargetFolder, "2019");

                // An excluded item gets an empty NewPath and no longer counts towards its
                // neighbour's group.
                byName["garden_1.jpg"].Include = false;
                // The override replaces both the category folder and CategoryReason.
                byName["report.pdf"].CategoryOverride = "행정";
                Planner.Recompute(plan.Items, options, Settings.Load());
                Assert.Equal("", byName["garden_1.jpg"].NewPath);
                // Alone in its bucket, garden_2 no longer forms a group.
                Assert.Equal(Path.Combine(year, "그림", "garden_2.jpg"), byName["garden_2.jpg"].NewPath);
                Assert.Equal(Path.Combine(year, "행정", "report.pdf"), byName["report.pdf"].NewPath);
                Assert.Equal("직접 바꿈", byName["report.pdf"].CategoryReason);

                // A group override adds a subfolder under the category, even for a single file.
                byName["report.pdf"].GroupOverride = "1학기";
                Planner.Recompute(plan.Items, options, Settings.Load());
                Assert.Equal(Path.Combine(year, "행정", "1학기", "report.pdf"), byName["report.pdf"].NewPath);
            }
        }

        [Fact]
        public void RunMovesFilesAndWritesTheLogAndItsCopy()
        {
            using (var box = new Sandbox())
            {
                box.File("src/a.txt");
                string changed = box.File("src/b.pdf");
                Options options = OptionsFor(box);
                ScanResult plan = Preview(options);

                var cancelled = new CancellationTokenSource();
                cancelled.Cancel();
                // With a cancelled token Execute moves nothing and writes no log, so LogPath is
                // null.
                RunResult none = Executor.Execute(plan.Items, options, cancelled.Token, null);
                Assert.Equal(0, none.Moved);
                Assert.Null(none.LogPath);

                // Changing b.pdf after the preview makes Execute leave it in place and report it
                // as skipped, while a.txt still moves.
                File.AppendAllText(changed, "more");
                RunResult result = Executor.Execute(plan.Items, options, CancellationToken.None, null);
                Assert.Equal(1, result.Moved);
                Assert.True(File.Exists(Path.Combine(options.TargetFolder, "2019", "문서", "a.txt")));
                Assert.Equal("미리보기 뒤 바뀜", Assert.Single(result.Skipped).Reason);
                Assert.True(File.Exists(changed));
                // The log goes to the logs folder of the data folder, and a copy with the same
                // name and the same text goes to _정리기록 inside the target.
                Assert.Equal(Path.Combine(box.Data, "logs"), Path.GetDirectoryName(result.LogPath));
                Assert.Equal(Path.Combine(options.TargetFolder, "_정리기록", Path.GetFileName(result.LogPath)), result.LogCopyPath);
                Assert.Equal(File.ReadAllText(result.LogPath), File.ReadAllText(result.LogCopyPath));
                // Only this run's log is listed; the cancelled run above added none.
                Assert.Equal(new[] { result.LogPath }, Executor.RecentLogs());
            }
        }

        [Fact]
        public void UndoMovesFilesBackAndRemovesTheFoldersTheRunMade()
        {
            using (var box = new Sandbox())
            {
                // a.txt plans to 2019/문서, and the garden pair to 2019/그림/garden.
                string a = box.File("src/a.txt"), b = box.File("src/garden_1.jpg"), c = box.File("src/garden_2.jpg");
                Options options = OptionsFor(box);
                RunResult run = Executor.Execute(Preview(options).Items, options, CancellationToken.None, null);
                Assert.Equal(3, run.Moved);

                RunResult undo = Executor.Undo(run.LogPath, false, CancellationToken.None, null);
                Assert.Equal(3, undo.Moved);
                Assert.True(File.Exists(a) && File.Exists(b) && File.Exists(c));
                // Four folders the run made are removed: 2019, 문서, 그림 and garden; the target
                // itself remains because it holds the log copy.
                Assert.Equal(4, undo.RemovedFolders);
                Assert.Equal(new[] { "_정리기록" }, Directory.GetFileSystemEntries(options.TargetFolder).Select(Path.GetFileName));
            }
        }

        [Fact]
        public void UndoSkipsChangedFilesUnlessAskedAndRefusesForeignLogs()
        {
            using (var box = new Sandbox())
            {
                string a = box.File("src/a.txt");
                Options options = OptionsFor(box);
                RunResult run = Executor.Execute(Preview(options).Items, options, CancellationToken.None, null);
                // Editing the moved file makes plain Undo refuse it.
                File.AppendAllText(Path.Combine(options.TargetFolder, "2019", "문서", "a.txt"), "edited");

                RunResult skipped = Executor.Undo(run.LogPath, false, CancellationToken.None, null);
                Assert.Equal(0, skipped.Moved);
                Assert.Equal("정리 뒤 바뀜", Assert.Single(skipped.Skipped).Reason);
                RunResult forced = Executor.Undo(run.LogPath, true, CancellationToken.None, null);
                Assert.Equal(1, forced.Moved);
                // Sandbox wrote "x" and the edit appended "edited", so the forced undo brought
                // back the edited content.
                Assert.Equal("xedited", File.ReadAllText(a));

                // A csv file in the logs folder that no run wrote; Undo reports it in Failed
                // instead of throwing.
                string foreign = box.File("data/logs/other.csv");
                RunResult refused = Executor.Undo(foreign, false, CancellationToken.None, null);
                Assert.StartsWith("기록을 열 수 없습니다: ", Assert.Single(refused.Failed).Reason);
            }
        }

        static string RunConsoleOrganizer(string folder)
        {
            // Runs ConsoleOrganizer.exe from the test output folder under mono, with input and
            // output redirected so the test can type and read.
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ConsoleOrganizer.exe") + "\"")
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true,
            };
            using (Process process = Process.Start(start))
            {
                // Program reads three lines: the folder, the pause after the first counter, and
                // the pause before it exits.
                process.StandardInput.Write(folder + "\n\n\n");
                process.StandardInput.Close();
                // A 30-second limit stops a run that never ends; the process is killed before the
                // assertion fails so it does not outlive the test.
                bool exited = process.WaitForExit(30000);
                if (!exited) process.Kill();
                Assert.True(exited, "the organizer did not finish");
                return process.StandardOutput.ReadToEnd();
            }
        }

        [Fact]
        public void ConsoleOrganizerSortsFilesIntoExtensionFolders()
        {
            using (var box = new Sandbox())
            {
                string folder = box.Dir("console");
                box.File("console/a.txt");
                box.File("console/b.txt");
                box.File("console/c.pdf");
                // The two txt files go into .txtFile in one pass and the pdf in another; the order
                // of the passes follows the directory listing.
                Assert.Contains("All files moved!", RunConsoleOrganizer(folder));
                Assert.True(File.Exists(Path.Combine(folder, ".txtFile", "a.txt")));
                Assert.True(File.Exists(Path.Combine(folder, ".txtFile", "b.txt")));
                Assert.True(File.Exists(Path.Combine(folder, ".pdfFile", "c.pdf")));
                Assert.Empty(Directory.GetFiles(folder));

                // A file that can't be moved (its name is taken in .txtFile) stays, is named and
                // ends the run; files without an extension get their own folder.
                string blocked = box.Dir("blocked");
                string kept = box.File("blocked/.txtFile/a.txt", "kept");
                foreach (string name in new[] { "a.txt", "b.txt", "c.md", "d.pdf", "noext1", "noext2" })
                    box.File("blocked/" + name);
                Assert.Contains("Could not move: " + Path.Combine(blocked, "a.txt"), RunConsoleOrganizer(blocked));
                // Only the blocked a.txt is left at the top level; failed paths are left out of
                // later listings, so the run still ends.
                Assert.Equal(new[] { Path.Combine(blocked, "a.txt") }, Directory.GetFiles(blocked));
                Assert.Equal("kept", File.ReadAllText(kept));
                Assert.True(File.Exists(Path.Combine(blocked, ".txtFile", "b.txt")));
                Assert.Equal(new[] { "c.md" }, Directory.GetFiles(Path.Combine(blocked, ".mdFile")).Select(Path.GetFileName));
                Assert.Equal(new[] { "d.pdf" }, Directory.GetFiles(Path.Combine(blocked, ".pdfFile")).Select(Path.GetFileName));
                // An empty extension makes the folder name just "File"; the names are sorted
                // because listing order is not fixed.
                Assert.Equal(new[] { "noext1", "noext2" }, Directory.GetFiles(Path.Combine(blocked, "File")).Select(Path.GetFileName).OrderBy(n => n));
            }
        }
    }
}
