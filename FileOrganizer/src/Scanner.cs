/*
 * Decides whether a source and target folder may be organized, then walks the source to list
 * movable files and the items left alone with a reason. Validate refuses protected, cross-drive,
 * overlapping, hidden and project folders and turns expected I/O errors into a message; Scan calls
 * it first and throws ArgumentException with that message. Scan walks folders depth-first with an
 * explicit stack, reusing IsMarker, AttributeReason, FileReason and ExcludedFolder so both stages
 * apply the same rules. Cancellation is checked between entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading;

namespace FileOrganizer;

/// <summary>정리할 폴더와 대상이 안전하고 독립적인지 확인한다.</summary>
// 대상은 원본의 상위 경로가 될 수 없다.
// 같은 상대 원본도 항상 같은 실제 원본으로 풀어 확인한다.
// 드라이브가 다르면 정리를 시작하기 전에 막는다.

public static class Scanner {
    // "AppData"는 분류대상폴더 아래에서만 폴더 이름으로 거른다.
    static readonly HashSet<string> Tools = new HashSet<string>(new[] {
        "node_modules", "AppData", "__pycache__", ".venv", "venv", "bin",
        "obj", ".vs", ".idea"
    }, Paths.Comparer);

    /// <summary>
    /// Any one of these names directly inside a folder marks it as a project or program folder.
    /// </summary>
    static readonly HashSet<string> Markers = new HashSet<string>(new[] {
        ".git", ".svn", "package.json", "AGENTS.md", "CLAUDE.md",
        "Cargo.toml", "pyproject.toml", "requirements.txt", "Makefile"
    }, Paths.Comparer);

    // exe, 오피스 파일도 단독 파일로 분류될 수 있다.
    // 프로그램과 프로젝트가 들어 있는 폴더 자체만 정리하지 않는다.
    internal static bool IsMarker(string name) {
        // Any .sln, .csproj or .dll file also counts, compared by extension with Paths.Comparer.
        string extension = Path.GetExtension(name);
        return Markers.Contains(name)
            || Paths.Comparer.Equals(extension, ".sln")
            || Paths.Comparer.Equals(extension, ".csproj")
            || Paths.Comparer.Equals(extension, ".dll");
    }

    // 압축을 푼 Office 문서 폴더는 `[Content_Types].xml` 파일 이름으로 알아본다.
    internal static bool IsUnpackedDocumentMarker(FileSystemInfo entry) {
        // Only a file with this name counts; a folder named the same does not.
        return entry is FileInfo && Paths.Comparer.Equals(entry.Name, "[Content_Types].xml");
    }

    // 드라이브 루트와 홈/Windows/설치 폴더는 정리 대상으로 삼지 않는다.
    internal static bool Forbidden(string path) {
        // 드라이브 루트는 상위 계산이 더 진행되지 않는 경계다.
        if (Paths.Comparer.Equals(path, Path.GetPathRoot(path))) return true;
        string profile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        if (!string.IsNullOrEmpty(profile)) {
            if (Paths.Within(profile, path)) return true;
            // 사용자 폴더들을 담는 상위 폴더도 막는다.
            string parent = Path.GetDirectoryName(profile); if (!string.IsNullOrEmpty(parent) && Paths.Within(parent, path)) return true;
        }
        Environment.SpecialFolder[] keys = {
            Environment.SpecialFolder.Windows, Environment.SpecialFolder.ProgramFiles, Environment.SpecialFolder.ProgramFilesX86,
            Environment.SpecialFolder.CommonApplicationData, Environment.SpecialFolder.ApplicationData, Environment.SpecialFolder.LocalApplicationData
        };
        // Folders that cannot be resolved come back empty and a missing ProgramW6432 gives null;
        // the filter below ignores both.
        string[] protectedFolders = keys.Select(Environment.GetFolderPath)
            .Concat(new[] { Environment.GetEnvironmentVariable("ProgramW6432"), string.IsNullOrEmpty(profile) ? null : Path.Combine(profile, "AppData") })
            .ToArray();
        // Unlike the profile checks, these are tested in both directions, so any nesting with a
        // protected folder refuses the path.
        return protectedFolders.Any(folder =>
            !string.IsNullOrEmpty(folder) && (Paths.Within(path, folder) || Paths.Within(folder, path)));
    }

    /// <summary>
    /// Anything else, including OperationCanceledException from the token, is rethrown by the
    /// callers instead of reported.
    /// </summary>
    internal static bool Expected(Exception e) { return e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException || e is SecurityException; }
    internal static string Error(Exception e) { return e is UnauthorizedAccessException || e is SecurityException ? "접근 권한이 없습니다." : "파일 사용 중 또는 경로 문제: " + e.Message; }

    public static string Validate(Options o) { return Validate(o, CancellationToken.None); }
    /// <summary>
    /// Returns null when the options pass, otherwise the first failing reason; the order of checks
    /// decides which message appears when several apply.
    /// </summary>
    static string Validate(Options o, CancellationToken ct) {
        try {
            // 검토 단계에서는 정리 옵션 자체가 비어 있을 수도 있다.
            if (o == null) return "정리 옵션을 입력하세요.";
            string source = Paths.Full(o.SourceFolder), target = Paths.Full(o.TargetFolder);
            if (Forbidden(source) || Forbidden(target)) return "시스템 폴더나 드라이브·사용자 루트는 사용할 수 없습니다.";
            if (!Paths.SameDrive(source, target)) return "같은 드라이브의 폴더를 선택하세요.";
            // 대상이 원본과 같거나 원본을 품는 상위 폴더이면 막는다.
            if (Paths.Within(source, target)) return "대상은 원본과 같거나 그 상위 폴더일 수 없습니다.";
            Paths.CheckLinks(source); Paths.CheckLinks(target);
            if (!Directory.Exists(Paths.IO(source))) return "정리할 폴더를 찾지 못했습니다.";
            // 원본 폴더 자체가 클라우드 전용·링크·숨김 항목이면 검토 단계에서 막는다.
            string attributeReason = AttributeReason(File.GetAttributes(Paths.IO(source)));
            if (attributeReason != null) return "정리할 폴더를 사용할 수 없습니다: " + attributeReason;
            // A file at the target path is refused; a target folder that does not exist yet is
            // allowed.
            if (File.Exists(Paths.IO(target))) return "대상 위치에 파일이 있습니다.";
            // 도구·기록 경계 확인은 마커 이름 검사보다 먼저 수행한다.
            if (ExcludedFolder(source) != null) return "프로젝트·도구·기록 폴더는 정리할 수 없습니다.";
            // Only direct children are checked here; deeper project folders are skipped one by one
            // during Scan.
            foreach (FileSystemInfo child in new DirectoryInfo(Paths.IO(source)).EnumerateFileSystemInfos()) {
                ct.ThrowIfCancellationRequested();
                if (IsMarker(child.Name)) return "프로젝트·프로그램 폴더는 정리할 수 없습니다.";
            }
            return null;
        } catch (Exception e) { if (!Expected(e)) throw; return Error(e); }
    }

    const FileAttributes RecallOnOpen = (FileAttributes)0x40000, RecallOnDataAccess = (FileAttributes)0x400000;

    // 같은 경로 검토와 직접 정리가 같은 판정을 쓰도록 한다.
    internal static string AttributeReason(FileAttributes a) {
        // Cloud-only flags win over links, and links over hidden or system, so an item both hidden
        // and linked reports "링크 항목".
        const FileAttributes remote = FileAttributes.Offline | RecallOnOpen | RecallOnDataAccess;
        if ((a & remote) != 0) return "클라우드 전용 항목";
        if ((a & FileAttributes.ReparsePoint) != 0) return "링크 항목";
        if ((a & (FileAttributes.Hidden | FileAttributes.System)) != 0) return "숨김·시스템 항목";
        return null;
    }

    /// <summary>
    /// Every separator-delimited segment is checked, so any ancestor named bin or _정리기록 excludes
    /// everything below it; "...\bin\sub" gives "도구 폴더".
    /// </summary>
    static string ExcludedFolder(string folder) {
        // 검토 시점에 거르도록 도구·기록 폴더 위치도 여기서 드러낸다.
        foreach (string part in folder.Split(Path.DirectorySeparatorChar)) {
            if (Tools.Contains(part)) return "도구 폴더";
            if (Paths.Comparer.Equals(part, "_정리기록")) return "정리 기록 폴더";
        }
        return null;
    }

    internal static string FileReason(string name) {
        // "~$report.docx" and "a.TMP" are temporary and "a.LNK" a shortcut; the suffix tests
        // ignore case.
        if (name.StartsWith("~$") || name.EndsWith(".tmp", StringComparison.OrdinalIgnoreCase)) return "임시 파일";
        if (name.EndsWith(".lnk", StringComparison.OrdinalIgnoreCase) || name.EndsWith(".url", StringComparison.OrdinalIgnoreCase)) return "바로가기 파일";
        return null;
    }

    public static ScanResult Scan(Options o, Settings s, CancellationToken ct, Action<int> progress) {
        ct.ThrowIfCancellationRequested();
        string invalid = Validate(o, ct); if (invalid != null) throw new ArgumentException(invalid);
        ScanResult result = new ScanResult();
        string source = Paths.Full(o.SourceFolder), target = Paths.Full(o.TargetFolder);
        // An explicit stack gives a depth-first walk without recursion, so deep trees do not grow
        // the call stack.
        Stack<string> stack = new Stack<string>(); stack.Push(source);
        int count = 0;
        while (stack.Count > 0) {
            ct.ThrowIfCancellationRequested(); string folder = stack.Pop();
            try {
                Paths.CheckLinks(folder);
                List<FileSystemInfo> children = new List<FileSystemInfo>();
                bool project = false, unpackedDocument = false;
                // 마커가 나오면 그 폴더의 나머지 항목은 더 보지 않는다.
                foreach (FileSystemInfo child in new DirectoryInfo(Paths.IO(folder)).EnumerateFileSystemInfos()) {
                    ct.ThrowIfCancellationRequested();
                    // A marker discards the children already collected, so no file of a project
                    // folder is planned.
                    if (IsMarker(child.Name)) { project = true; break; }
                    if (IsUnpackedDocumentMarker(child)) unpackedDocument = true;
                    children.Add(child);
                }
                if (project) { result.Skipped.Add(new SkippedItem(folder, "프로젝트·프로그램 폴더")); continue; }
                if (unpackedDocument) { result.Skipped.Add(new SkippedItem(folder, "압축 푼 문서 폴더")); continue; }
                foreach (FileSystemInfo entry in children) {
                    ct.ThrowIfCancellationRequested();
                    string child = Path.Combine(folder, entry.Name);
                    try {
                        string reason = AttributeReason(entry.Attributes);
                        if (entry is FileInfo file) {
                            // The count grows for every file seen, including those later skipped.
                            if (progress != null) progress(++count);
                            reason = reason ?? FileReason(entry.Name);
                            // A different drive overrides any earlier reason.
                            if (!Paths.SameDrive(child, target)) reason = "다른 드라이브";
                            if (reason == null) { Paths.Full(child); result.Items.Add(new PlanItem { OriginalPath = child, Size = file.Length, Created = file.CreationTime, Modified = file.LastWriteTime, ModifiedUtcTicks = file.LastWriteTimeUtc.Ticks }); }
                        } else {
                            // A subfolder at or inside the target is skipped, then tool and record
                            // folders.
                            reason = reason ?? (Paths.Within(child, target) ? "정리 후 둘 폴더" : ExcludedFolder(child));
                            // Without IncludeSubfolders an acceptable subfolder is neither scanned
                            // nor listed as skipped.
                            if (reason == null && o.IncludeSubfolders) stack.Push(child);
                        }
                        if (reason != null) result.Skipped.Add(new SkippedItem(child, reason));
                    } catch (Exception e) { if (!Expected(e)) throw; result.Skipped.Add(new SkippedItem(child, Error(e))); }
                }
            } catch (Exception e) { if (!Expected(e)) throw; result.Skipped.Add(new SkippedItem(folder, Error(e))); }
        }
        ct.ThrowIfCancellationRequested(); return result;
    }
}
