/*
 * Tests the three rule files in the sandbox data folder: seeding on the first Settings.Load,
 * numbered warnings for bad lines, the keyword, then extension, then fallback order of
 * classification, and the RuleFiles preset, reset, export and import operations. The tests expect
 * each operation that replaces a rule file to leave a copy of the old one in a backup folder.
 * Import checks a folder as a whole, and a bad categories file stops it from writing anything.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace FileOrganizer.Tests
{
    public class RuleTests
    {
        [Fact]
        public void FirstLoadSeedsTheThreeRuleFilesWithoutWarnings()
        {
            // The data folder starts empty, so Load must write every file named in RuleFileNames.
            using (var box = new Sandbox())
            {
                Settings settings = Settings.Load();
                foreach (string name in RuleFiles.RuleFileNames)
                    Assert.True(File.Exists(Path.Combine(box.Data, name)), name);
                Assert.Empty(settings.Warnings);
                Assert.Contains("수업", settings.CategoryNames);
                Assert.Contains("문서", settings.CategoryNames);
                // The fallback category is expected last in the list.
                Assert.Equal("기타", settings.CategoryNames.Last());
            }
        }

        [Fact]
        public void BadLinesBecomeNumberedWarningsAndAreSkipped()
        {
            using (var box = new Sandbox())
            {
                box.File("data/categories.txt", "# 주석\n수업=수업\n등호 없는 줄\n");
                // The first line is warned even though it has '=', while "그림=.png" on the next
                // line is accepted.
                box.File("data/extensions.txt", "문서=pdf\n그림=.png\n");
                box.File("data/words.txt", "머리말앞낱말\n[흔한 말]\n최종\n");
                Settings settings = Settings.Load();
                Assert.Equal(new[] {
                    "categories.txt 3번째 줄: 설정 형식이 올바르지 않습니다.",
                    "extensions.txt 1번째 줄: 설정 형식이 올바르지 않습니다.",
                    "words.txt 1번째 줄: 설정 형식이 올바르지 않습니다.",
                }, settings.Warnings);
                // The list is 수업 from categories.txt, then 그림 from the accepted extension rule,
                // then the fallback last.
                Assert.Equal(new[] { "수업", "그림", "기타" }, settings.CategoryNames);
            }
        }

        [Fact]
        public void PreviewClassifiesByKeywordThenExtensionThenOther()
        {
            using (var box = new Sandbox())
            {
                // The name contains the keyword, so the keyword rule wins over the hwp extension.
                box.File("src/수업_지도안.hwp");
                box.File("src/photo.png");
                // No rule matches .xyz, so the file falls to the fallback category and its folder.
                box.File("src/notes.xyz");
                var options = new Options { SourceFolder = Path.Combine(box.Root, "src"), TargetFolder = Path.Combine(box.Root, "out") };
                Settings settings = Settings.Load();
                ScanResult plan = Scanner.Scan(options, settings, CancellationToken.None, null);
                Planner.Plan(plan, options, settings);
                var byName = plan.Items.ToDictionary(i => i.FileName);
                Assert.Equal("수업", byName["수업_지도안.hwp"].Category);
                Assert.Equal("키워드 '수업'", byName["수업_지도안.hwp"].CategoryReason);
                Assert.Equal("그림", byName["photo.png"].Category);
                Assert.Equal("확장자 .png", byName["photo.png"].CategoryReason);
                Assert.Equal("기타", byName["notes.xyz"].Category);
                Assert.Equal(Path.Combine(box.Root, "out", "2019", "기타", "notes.xyz"), byName["notes.xyz"].NewPath);
            }
        }

        [Fact]
        public void PresetBacksUpAndReplacesCategoriesAlone()
        {
            using (var box = new Sandbox())
            {
                // Load seeds the defaults first, so the preset has files to back up and compare
                // against.
                Settings.Load();
                string categories = Path.Combine(box.Data, "categories.txt"), extensions = Path.Combine(box.Data, "extensions.txt");
                File.WriteAllText(categories, "내분류=내것\n");
                string extensionsBefore = File.ReadAllText(extensions);

                // Only categories.txt is replaced and backed up; the other rule files stay byte
                // for byte the same.
                RuleFiles.ApplyPreset(box.Data, "office");

                string backup = Assert.Single(Directory.GetFiles(Path.Combine(box.Data, "backup")));
                Assert.StartsWith("categories-", Path.GetFileName(backup));
                Assert.Equal("내분류=내것\n", File.ReadAllText(backup));
                Assert.Contains("회계=", File.ReadAllText(categories));
                Assert.Equal(extensionsBefore, File.ReadAllText(extensions));
                Assert.Empty(Settings.Load().Warnings);
                // An unknown preset name throws ArgumentException.
                Assert.Throws<ArgumentException>(() => RuleFiles.ApplyPreset(box.Data, "school"));
            }
        }

        [Fact]
        public void ResetRestoresAllThreeFilesWithBackups()
        {
            using (var box = new Sandbox())
            {
                // Each file is overwritten with a comment-only text, so the reset has three files
                // to back up.
                foreach (string name in RuleFiles.RuleFileNames) box.File("data/" + name, "# 비움\n");
                RuleFiles.ResetToDefaults(box.Data);
                Assert.Equal(3, Directory.GetFiles(Path.Combine(box.Data, "backup")).Length);
                Settings settings = Settings.Load();
                Assert.Empty(settings.Warnings);
                Assert.Contains("수업", settings.CategoryNames);
                Assert.Contains("문서", settings.CategoryNames);
            }
        }

        [Fact]
        public void ExportWritesTheThreeFilesIntoANewFolderEachTime()
        {
            using (var box = new Sandbox())
            {
                box.File("data/categories.txt", "내분류=내것\n");
                string parent = box.Dir("export");
                string first = RuleFiles.Export(box.Data, parent);
                // A second export on the same day gets " (2)" instead of overwriting the first
                // folder.
                string second = RuleFiles.Export(box.Data, parent);

                Assert.Equal("파일정리기-규칙-" + DateTime.Now.ToString("yyyyMMdd"), Path.GetFileName(first));
                Assert.Equal(Path.GetFileName(first) + " (2)", Path.GetFileName(second));
                Assert.Equal(RuleFiles.RuleFileNames.OrderBy(n => n), Directory.GetFiles(first).Select(Path.GetFileName).OrderBy(n => n));
                Assert.Equal("내분류=내것\n", File.ReadAllText(Path.Combine(first, "categories.txt")));
                // Files missing from the config folder are exported as the defaults.
                Assert.Contains("[흔한 말]", File.ReadAllText(Path.Combine(second, "words.txt")));
            }
        }

        [Fact]
        public void ImportAppliesTheRuleFilesOfAFolder()
        {
            using (var box = new Sandbox())
            {
                Settings.Load();
                box.File("in/categories.txt", "시험지=문제지\n");
                // Import returns only the names it applied; the folder holds just categories.txt,
                // so just one backup is made.
                Assert.Equal(new[] { "categories.txt" }, RuleFiles.Import(box.Data, Path.Combine(box.Root, "in")));
                Assert.Equal("시험지=문제지\n", File.ReadAllText(Path.Combine(box.Data, "categories.txt")));
                Assert.Single(Directory.GetFiles(Path.Combine(box.Data, "backup")));
            }
        }

        [Fact]
        public void ImportRefusesCategoriesWithoutAValidRuleAndChangesNothing()
        {
            using (var box = new Sandbox())
            {
                Settings.Load();
                string categories = Path.Combine(box.Data, "categories.txt");
                string before = File.ReadAllText(categories);
                box.File("in/categories.txt", "# 규칙 없음\n등호 없는 줄\n");
                // words.txt here is valid, but the bad categories file still refuses the whole
                // import.
                box.File("in/words.txt", "[흔한 말]\n최종\n");

                Assert.Throws<InvalidDataException>(() => RuleFiles.Import(box.Data, Path.Combine(box.Root, "in")));
                Assert.Equal(before, File.ReadAllText(categories));
                // No backup folder shows that nothing was written before the refusal.
                Assert.False(Directory.Exists(Path.Combine(box.Data, "backup")));
                // A folder holding no rule files is refused in the same way.
                Assert.Throws<InvalidDataException>(() => RuleFiles.Import(box.Data, box.Dir("empty")));
            }
        }
    }
}
