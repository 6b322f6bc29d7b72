/*
 * Normalizes and checks paths before planning uses them. Full rejects device-style prefixes and
 * unusable components, IO adds the extended-length prefix to long paths, and CheckLinks refuses
 * any existing part of a path that is a reparse point. Comparer makes every path and name
 * comparison ordinal and case-insensitive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace FileOrganizer {
    internal static class Paths {
        internal static readonly StringComparer Comparer = StringComparer.OrdinalIgnoreCase;

        internal static string Full(string path) {
            if (string.IsNullOrWhiteSpace(path) || path.StartsWith("\\\\?\\") || path.StartsWith("\\\\.\\"))
                throw new ArgumentException("일반 폴더 경로를 입력하세요.");

            string full = Path.GetFullPath(path);
            string root = Path.GetPathRoot(full);
            string rest = full.Substring(root.Length);
            foreach (string part in rest.Split(Path.DirectorySeparatorChar)) {
                if (part.EndsWith(".") || part.EndsWith(" ") || part.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || IsReserved(part))
                    throw new ArgumentException("사용할 수 없는 경로 이름입니다.");
            }
            // A drive root such as C:\ stays intact, but elsewhere the trailing separator goes, so
            // C:\Data\ becomes C:\Data and later bucket keys compare equal.
            return full.Length == root.Length ? full : full.TrimEnd(Path.DirectorySeparatorChar);
        }

        internal static bool IsReserved(string name) {
            // Only the part before the first dot counts, with trailing spaces dropped, so com1.txt
            // and aux .log are both reserved; superscript digits after COM or LPT count too.
            string stem = name.Split('.')[0].TrimEnd(' ').ToUpperInvariant();
            return stem == "CON" || stem == "AUX" || stem == "PRN" || stem == "NUL" || Regex.IsMatch(stem, @"^(COM|LPT)[1-9¹²³]$");
        }

        internal static string IO(string full) {
            if (full.Length < 248) return full;
            // Paths of 248 characters or more get the prefix; for UNC paths, \\server\share
            // becomes \\?\UNC\server\share.
            return full.StartsWith(@"\\") ? @"\\?\UNC\" + full.Substring(2) : @"\\?\" + full;
        }

        internal static bool Within(string path, string folder) {
            // The appended separator keeps C:\Data2 from counting as inside C:\Data.
            return Comparer.Equals(path, folder) || path.StartsWith(folder.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }

        internal static bool SameDrive(string a, string b) {
            return Comparer.Equals(Path.GetPathRoot(a), Path.GetPathRoot(b));
        }

        internal static void CheckLinks(string path) {
            var parts = new Stack<string>();
            // The stack yields the root first, so checks run top-down; the first missing part ends
            // the loop, since nothing below it can exist.
            for (string p = path; p != null; p = Path.GetDirectoryName(p)) parts.Push(p);
            foreach (string p in parts) {
                try {
                    if ((File.GetAttributes(IO(p)) & FileAttributes.ReparsePoint) != 0)
                        throw new IOException("링크 경로는 사용할 수 없습니다.");
                } catch (FileNotFoundException) {
                    break;
                } catch (DirectoryNotFoundException) {
                    break;
                }
            }
        }
    }
}
