/*
 * Checks whether a string is a usable path and shortens paths for display, replacing known user
 * folders with translated names and cutting long paths in the middle.
 */
using MinoDor;

using System;
using System.IO;

namespace FileOrganizer.Helper
{
    public static class ShortPath
    {
        /// <summary>
        /// Returns false whenever GetFullPath throws. With relative paths allowed, any other path
        /// passes. In the non-relative mode the root must hold more than slashes, so "C:\a" passes
        /// and "\a" fails.
        /// </summary>
        public static bool IsValidPath(string path, bool allowRelativePaths = false)
        {
            bool valid = true;

            try
            {
                Path.GetFullPath(path);

                if (allowRelativePaths)
                    valid = true;
                else
                    valid = !String.IsNullOrEmpty(Path.GetPathRoot(path).Trim(new char[] { '\\', '/' }));
            }
            catch (Exception)
            {
                valid = false;
            }

            return valid;
        }

        /// <summary>
        ///  Shorten the given filepath, <paramref name="maxLength"/> is max amount of characters
        /// </summary>
        /// <param name="path"></param>
        /// <param name="maxLength"></param>
        /// <returns></returns>
        public static string Shorten(string path, int maxLength)
        {
            #region Folder Shorten Check
            // Exact, case-sensitive string match against the special folders, so a trailing
            // backslash or different casing skips the label.
            if (path == Environment.GetFolderPath(Environment.SpecialFolder.Desktop))
            {
                return AbstractApplication.Language.GetTranslation("FileOrganizer.Locations.Desktop");
            }
            else if (path == Environment.GetFolderPath(Environment.SpecialFolder.MyPictures))
            {
                return AbstractApplication.Language.GetTranslation("FileOrganizer.DocumentTypes.Pictures");
            }
            else if (path == Environment.GetFolderPath(Environment.SpecialFolder.Personal))
            {
                return AbstractApplication.Language.GetTranslation("FileOrganizer.DocumentTypes.Documents");
            }
            else if (path == Environment.GetFolderPath(Environment.SpecialFolder.MyMusic))
            {
                return AbstractApplication.Language.GetTranslation("FileOrganizer.Locations.Music");
            }
            else if (path == Environment.GetFolderPath(Environment.SpecialFolder.MyVideos))
            {
                return AbstractApplication.Language.GetTranslation("FileOrganizer.DocumentTypes.Videos");
            }

            var directoryPath = Environment.GetEnvironmentVariable("USERPROFILE");
            // Downloads is matched as USERPROFILE\Downloads rather than through a special folder.
            if (path == Path.Combine(directoryPath, "Downloads"))
            {
                return AbstractApplication.Language.GetTranslation("FileOrganizer.Locations.Downloads");
            }
            #endregion

            if (path.Length > maxLength)
            {
                // Keeps everything up to the second backslash, adds "...", then fills the rest
                // with the tail. For "C:\Data\Projects\Alpha\file.txt" and maxLength 20, the start
                // "C:\Data\..." is 11 chars and the tail is the last 9, "\file.txt", giving 20 in
                // total. With fewer than two backslashes the start is just "...".
                var indexOfSecondSlash = path.IndexOf('\\', path.IndexOf('\\') + 1);
                var stringStart = path.Substring(0, indexOfSecondSlash + 1) + "...";

                // A maxLength smaller than the kept start makes this negative, and Substring then
                // throws.
                var maxStringLengthLeft = maxLength - stringStart.Length;

                var stringEnd = path.Substring(path.Length - maxStringLengthLeft, maxStringLengthLeft);

                return stringStart + stringEnd;
            }
            else
            {
                return path;
            }
        }
    }
}
