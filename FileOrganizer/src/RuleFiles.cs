/*
 * Manages the three rule files in a config folder: timestamped backups, overwriting from embedded
 * presets or defaults, export to a new folder and import from another. Every operation that
 * replaces files first passes them to Backup and then writes through AppFiles.WriteConfigText.
 * Import reads and checks every source file before any backup or write, so rejected input leaves
 * the config folder as it was. Paths go through Paths.Full and Paths.CheckLinks before they are
 * used.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace FileOrganizer;

/// <summary>
/// 분류 규칙 파일의 백업, 예시 적용, 기본값 복원, 내보내기와 가져오기를 맡는다.
/// </summary>
public static class RuleFiles {
    /// <summary>
    /// This order is used for resets, exports and import results; index 0 is the only file a preset
    /// replaces.
    /// </summary>
    public static readonly string[] RuleFileNames = { "categories.txt", "extensions.txt", "words.txt" };
    /// <summary>
    /// Serializes use of the one shared check folder in ValidateImportContents.
    /// </summary>
    private static readonly object ImportCheckLock = new object();

    /// <summary>
    /// Matching uses the trimmed, lower-cased name, so " Teacher ", "categories-teacher.txt" and
    /// the full resource name all give "presets.categories-teacher.txt"; a blank or other name
    /// throws ArgumentException.
    /// </summary>
    internal static string PresetResourceName(string presetName) {
        if (string.IsNullOrWhiteSpace(presetName)) throw new ArgumentException("예시 규칙 이름이 비어 있습니다.");
        string normalized = presetName.Trim().ToLowerInvariant();
        if (normalized == "teacher" || normalized == "categories-teacher" || normalized == "categories-teacher.txt" ||
            normalized == "presets.categories-teacher.txt") {
            return "presets.categories-teacher.txt";
        }
        if (normalized == "office" || normalized == "categories-office" || normalized == "categories-office.txt" ||
            normalized == "presets.categories-office.txt") {
            return "presets.categories-office.txt";
        }
        if (normalized == "home" || normalized == "categories-home" || normalized == "categories-home.txt" ||
            normalized == "presets.categories-home.txt") {
            return "presets.categories-home.txt";
        }
        throw new ArgumentException("알 수 없는 예시 규칙입니다: " + presetName);
    }

    /// <summary>
    /// Copies each named file that exists in folder into folder\backup and returns the copies' full
    /// paths in first-given order.
    /// </summary>
    public static IList<string> Backup(string folder, params string[] fileNames) {
        // 일부 API는 null이 아닌 빈 목록을 반환해 호출부가 추가 확인 없이 쓸 수 있게 한다.
        folder = Paths.Full(folder); Paths.CheckLinks(folder);
        List<string> backups = new List<string>();
        if (fileNames == null || fileNames.Length == 0) return backups;
        List<string> existing = new List<string>();
        HashSet<string> seen = new HashSet<string>(Paths.Comparer);
        foreach (string supplied in fileNames) {
            if (string.IsNullOrWhiteSpace(supplied)) continue;
            string name = supplied.Trim();
            // Only a bare file name passes, so "sub\x.txt" fails the GetFileName comparison; every
            // name is checked before any copy is made.
            if (Path.GetFileName(name) != name || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || Paths.IsReserved(name)) {
                throw new ArgumentException("올바르지 않은 규칙 파일 이름입니다: " + supplied);
            }
            // A repeated name, compared with Paths.Comparer, is backed up once.
            if (!seen.Add(name)) continue;
            string source = Path.Combine(folder, name); Paths.CheckLinks(source);
            if (File.Exists(Paths.IO(source))) existing.Add(name);
        }
        if (existing.Count == 0) return backups;
        string backupFolder = Path.Combine(folder, "backup"); Paths.CheckLinks(backupFolder);
        Directory.CreateDirectory(Paths.IO(backupFolder));
        string stamp = DateTime.Now.ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture);
        foreach (string name in existing) {
            string source = Path.Combine(folder, name), baseName = Path.GetFileNameWithoutExtension(name),
                extension = Path.GetExtension(name);
            // 같은 초에 여러 번 저장해도 이전 백업을 덮지 않는다.
            for (int copy = 1;; copy++) {
                // For categories.txt the tries run categories-<stamp>.txt, then
                // categories-<stamp>-2.txt, -3 and so on until TryCopyConfigNew reports success.
                string backup = baseName + "-" + stamp + (copy == 1 ? "" : "-" + copy) + extension,
                    destination = Path.Combine(backupFolder, backup);
                if (AppFiles.TryCopyConfigNew(source, destination)) {
                    backups.Add(destination); break;
                }
            }
        }
        return backups;
    }

    public static void ApplyPreset(string folder, string presetName) {
        // The preset is resolved and read before the folder is touched, so an unknown name throws
        // without creating, backing up or writing anything.
        string resourceName = PresetResourceName(presetName);
        string presetText = AppFiles.ReadResourceText(resourceName);
        folder = Paths.Full(folder); Paths.CheckLinks(folder); Directory.CreateDirectory(Paths.IO(folder));
        // Only categories.txt is backed up and replaced; extensions.txt and words.txt keep their
        // content.
        Backup(folder, RuleFileNames[0]);
        AppFiles.WriteConfigText(Path.Combine(folder, RuleFileNames[0]), presetText);
    }

    public static void ResetToDefaults(string folder) {
        var defaults = new Dictionary<string, string>(Paths.Comparer);
        // All defaults are read first, so a failed resource read stops the reset before any backup
        // or write.
        foreach (string name in RuleFileNames) defaults[name] = AppFiles.ReadResourceText(name);
        folder = Paths.Full(folder); Paths.CheckLinks(folder); Directory.CreateDirectory(Paths.IO(folder));
        Backup(folder, RuleFileNames);
        foreach (string name in RuleFileNames) AppFiles.WriteConfigText(Path.Combine(folder, name), defaults[name]);
    }

    public static string Export(string folder, string targetParent) {
        folder = Paths.Full(folder); targetParent = Paths.Full(targetParent);
        Paths.CheckLinks(folder); Paths.CheckLinks(targetParent);
        var values = new Dictionary<string, string>(Paths.Comparer);
        foreach (string name in RuleFileNames) {
            string source = Path.Combine(folder, name); Paths.CheckLinks(source);
            // A missing rule file is exported as its built-in default, so every export holds all
            // three files.
            values[name] = File.Exists(Paths.IO(source)) ? AppFiles.ReadConfigText(source) : AppFiles.ReadResourceText(name);
        }

        string baseName = "파일정리기-규칙-" + DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        for (int number = 1;; number++) {
            // Names run base, "base (2)", "base (3)", taking the first that is neither a folder
            // nor a file; the new folder's path is returned.
            string candidate = number == 1 ? baseName : baseName + " (" + number + ")";
            string target = Path.Combine(targetParent, candidate);
            // 내보내기 위치에 같은 이름이 생기더라도 기존 파일이나 폴더를 덮어쓰지 않는다.
            if (Directory.Exists(Paths.IO(target)) || File.Exists(Paths.IO(target))) continue;
            Paths.CheckLinks(target); Directory.CreateDirectory(Paths.IO(target));
            // 기존 설정도 파일별로 전체 바른 내용으로 저장하고, 누락한 파일은 프로그램 기본값으로 채운다.
            foreach (string name in RuleFileNames) AppFiles.WriteConfigText(Path.Combine(target, name), values[name]);
            return target;
        }
    }

    // 사용자가 선택한 폴더에서 현재 프로그램이 읽을 수 있는 설정 파일을 찾는다.
    public static IList<string> FindImportFiles(string sourceFolder) {
        sourceFolder = Paths.Full(sourceFolder); Paths.CheckLinks(sourceFolder);
        if (!Directory.Exists(Paths.IO(sourceFolder))) throw new DirectoryNotFoundException("가져올 폴더를 찾을 수 없습니다: " + sourceFolder);
        // Only the top level is listed; matching uses Paths.Comparer, and the returned names are
        // the canonical ones in RuleFileNames order.
        HashSet<string> names = new HashSet<string>(new DirectoryInfo(Paths.IO(sourceFolder)).GetFiles().Select(f => f.Name), Paths.Comparer);
        List<string> found = new List<string>();
        foreach (string name in RuleFileNames) if (names.Contains(name)) { Paths.CheckLinks(Path.Combine(sourceFolder, name)); found.Add(name); }
        return found;
    }

    public static IList<string> Import(string folder, string sourceFolder) {
        folder = Paths.Full(folder); sourceFolder = Paths.Full(sourceFolder); Paths.CheckLinks(folder);
        IList<string> found = FindImportFiles(sourceFolder);
        if (found.Count == 0) throw new InvalidDataException("선택한 폴더에 규칙 파일(categories.txt, extensions.txt, words.txt)이 없습니다.");
        var contents = new Dictionary<string, string>(Paths.Comparer);
        foreach (string name in found) contents[name] = AppFiles.ReadConfigText(Path.Combine(sourceFolder, name));
        // All source files are read and checked before the target folder is created or backed up,
        // so a rejected file changes nothing.
        ValidateImportContents(found, contents);
        Directory.CreateDirectory(Paths.IO(folder));
        // Only imported files are backed up and overwritten; rule files absent from the source
        // stay as they are.
        Backup(folder, found.ToArray());
        foreach (string name in found) AppFiles.WriteConfigText(Path.Combine(folder, name), contents[name]);
        return found;
    }

    // 한 번에 하나의 임시 폴더만 사용해 병렬 가져오기가 서로의 설정을 섞지 않게 한다.
    static void ValidateImportContents(IList<string> found, IDictionary<string, string> contents) {
        var original = new Dictionary<string, string>(Paths.Comparer);
        foreach (string name in RuleFileNames) original[name] = AppFiles.ReadResourceText(name);
        string check = Paths.Full(Path.Combine(Path.GetTempPath(), "FileOrganizer", "import-check"));
        lock (ImportCheckLock) {
            Paths.CheckLinks(check); Directory.CreateDirectory(Paths.IO(check));
            foreach (string name in found) {
                foreach (string required in RuleFileNames) {
                    // Each imported file is tested alone with the built-in defaults for the other
                    // two, so a failure points at that one file.
                    string text = Paths.Comparer.Equals(required, name) ? contents[name] : original[required];
                    AppFiles.WriteConfigText(Path.Combine(check, required), text);
                }
                // Load records unparseable lines as warnings, so the checks below decide which
                // results count as unusable.
                Settings settings = Settings.Load(check);
                if (Paths.Comparer.Equals(name, "categories.txt") && settings.Categories.Count == 0) throw new InvalidDataException("categories.txt 파일에 유효한 분류 규칙이 1개 이상 있어야 합니다. 아무 파일도 바꾸지 않았습니다.");
                if (Paths.Comparer.Equals(name, "extensions.txt") && settings.Extensions.Count == 0) throw new InvalidDataException("extensions.txt 파일에 유효한 확장자 규칙이 1개 이상 있어야 합니다. 아무 파일도 바꾸지 않았습니다.");
                // words.txt fails only when loading produced warnings and no section received a
                // single word.
                if (Paths.Comparer.Equals(name, "words.txt") && settings.Warnings.Count > 0 && settings.Common.Count == 0 && settings.Keep.Count == 0 && settings.Suffixes.Length == 0) throw new InvalidDataException("words.txt 파일 형식이 올바르지 않습니다. 아무 파일도 바꾸지 않았습니다.");
            }
        }
    }
}
