/*
 * Static file utilities: MD5 hashing and byte comparison to detect identical files, expanding
 * folders into their files, finding a free copy name, creating shortcuts, recycle-bin deletion,
 * and removing paths under protected system folders with a message box. It also opens the save,
 * file-open and folder dialogs, choosing filters by matching the title against translated strings
 * and returning the incoming path on cancel. Hashes from GenerateHash feed SameFileHash. The
 * string overload of FilterBlacklist edits the list it is given, while the view-model overload
 * builds a fresh path list and passes it on. No state is kept between calls.
 */
using MinoDor;

using FileOrganizer.ViewModel.ViewModels;
using FileOrganizer.ViewModels;

using IWshRuntimeLibrary;

using Microsoft.WindowsAPICodePack.Dialogs;
using Microsoft.Win32;

using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows;

using File = System.IO.File;

namespace FileOrganizer.Helper
{
    public static class FileHelper
    {
        /// <summary>
        /// Reads the whole file through a read-only stream and returns its 16-byte MD5 digest; the
        /// stream and hash object are disposed before returning.
        /// </summary>
        public static byte[] GenerateHash(string path)
        {
            using (var md5 = MD5.Create())
            {
                using (var stream = File.OpenRead(path))
                {
                    return md5.ComputeHash(stream);
                }
            }
        }

        /// <summary>
        /// Equal only when both arrays have the same length and every byte matches; two empty
        /// arrays count as equal because the loop ends with i at length 0.
        /// </summary>
        public static bool SameFileHash(byte[] file1hash, byte[] file2hash)
        {
            var sameFile = false;
            if (file1hash.Length == file2hash.Length)
            {
                var i = 0;
                // Stops at the first differing byte, so i reaches the length only if no byte
                // differs.
                while (i < file1hash.Length && file1hash[i] == file2hash[i])
                {
                    i += 1;
                }

                if (i == file1hash.Length)
                {
                    sameFile = true;
                }
            }

            return sameFile;
        }

        /// <summary>
        /// Edits and returns the same list: each directory entry is replaced by every file beneath
        /// it, at any depth, appended after the original entries. A path that does not exist makes
        /// GetAttributes throw.
        /// </summary>
        public static List<string> FoldersToFiles(List<string> list)
        {
            var containsFolders = new List<string>();
            var deleteList = new List<string>();
            foreach (var str in list)
            {
                if ((File.GetAttributes(str) & FileAttributes.Directory) == FileAttributes.Directory)
                {
                    containsFolders.AddRange(new List<string>(Directory.GetFiles(str, "*", SearchOption.AllDirectories)));
                    deleteList.Add(str);
                }
            }

            // Folders are collected first and removed afterwards because the list cannot be
            // modified while the foreach above runs over it.
            list.AddRange(containsFolders);
            foreach (var str in deleteList)
            {
                list.Remove(str);
            }

            return list;
        }

        /// <summary>
        /// Returns a name not present in existingStrings by recursing on candidates: "a.txt"
        /// becomes "a (2).txt", then "a (3).txt", and so on. A name ending in a bracketed number
        /// has that number raised, so "a (5).txt" becomes "a (6).txt"; a bracket with other
        /// content, as in "a (x).txt", gets " (2)" appended. Any exception is logged and the
        /// original name returned.
        /// </summary>
        public static string FileCopiedFileName(string name, List<string> existingStrings)
        {
            try
            {
                if (existingStrings.Contains(name))
                {
                    var extension = Path.GetExtension(name);
                    // Strips the extension including its dot, so "a (2).txt" yields "a (2)".
                    var pureFileName = name.Remove(name.Length - extension.Length, extension.Length);
                    if (pureFileName.EndsWith(")"))
                    {
                        int number = -1;
                        try
                        {
                            int lastNumber = GetLastNumberInBracketsFromString(pureFileName);
                            // -1 means the bracket content did not parse, so the bracket is kept
                            // and " (2)" added; a literal "(-1)" also parses to -1 and takes this
                            // path.
                            if (lastNumber == -1)
                            {
                                pureFileName = pureFileName + " (2)";
                                return FileCopiedFileName(pureFileName + extension, existingStrings);
                            }
                            number = lastNumber + 1;
                            // Cuts from the last '(' onward and writes the new number; for "a
                            // (2).txt" the cut at index 2 leaves "a ", giving "a (3)".
                            pureFileName = pureFileName.Remove(name.LastIndexOf('(')) + "(" + number.ToString() + ")";
                        }
                        catch (Exception)
                        {
                            // If building the next candidate throws, that candidate is returned
                            // without being checked against existingStrings.
                            return pureFileName + extension;
                        }
                        return FileCopiedFileName(pureFileName + extension, existingStrings);
                    }
                    pureFileName = pureFileName + " (2)";
                    return FileCopiedFileName(pureFileName + extension, existingStrings);
                }
                return name;
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
            return name;
        }

        /// <summary>
        /// Takes the text between the last '(' and the last ')' and parses it; callers only pass
        /// names ending in ')', so the close index is the final character. Non-numeric content
        /// returns -1.
        /// </summary>
        private static int GetLastNumberInBracketsFromString(string name)
        {
            var firstIndexOfBracketOpen = name.LastIndexOf('(');
            var firstIndexOfBracketClose = name.LastIndexOf(')');
            var numberstring = name.Substring(firstIndexOfBracketOpen + 1, firstIndexOfBracketClose - (firstIndexOfBracketOpen + 1));

            try
            {
                return int.Parse(numberstring);
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// Builds a shell shortcut through the Windows Script Host object and writes it to
        /// shortcutLocation on Save; description and icon are only set when given.
        /// </summary>
        public static void CreateShortcut(string shortcutLocation, string targetFileLocation, string description = null, string iconlocation = null)
        {
            var shell = new WshShell();

            var shortCut = (IWshShortcut)shell.CreateShortcut(shortcutLocation);


            if (description != null)
            {
                shortCut.Description = description;
            }

            if (iconlocation != null)
            {
                shortCut.IconLocation = iconlocation;
            }

            shortCut.TargetPath = targetFileLocation;

            shortCut.Save();
        }
        public static void DeleteFileToRecycleBin(string path)
        {
            FileOperationAPIWrapper.MoveToRecycleBin(path);
        }

        /// <summary>
        /// Derives a view name from the full type name: "X.Y.SettingsViewModel" loses everything
        /// from the last "Model" and then everything up to the last dot, giving "SettingsView". A
        /// type name without "Model" makes Remove get -1 and throw.
        /// </summary>
        public static string GetViewName(SerializableBaseViewModel viewModel)
        {
            var name = viewModel.GetType().ToString();
            var cutName = name.Remove(name.LastIndexOf("Model"));
            return cutName.Substring(cutName.LastIndexOf('.') + 1);
        }

        /// <summary>
        /// Returns a new list of the view models' StartingPath values with protected paths removed;
        /// the view-model list itself is not changed.
        /// </summary>
        public static List<string> FilterBlacklist(List<FileOperationViewModel> files)
        {
            var paths = new List<string>();
            foreach (var file in files)
            {
                paths.Add(file.StartingPath);
            }
            return FilterBlacklist(paths);
        }

        /// <summary>
        /// Removes, in place, every path containing the 64-bit or x86 Program Files folder or the
        /// Windows folder, shows one message box listing them, and returns the same list. Matching
        /// is a case-sensitive substring test. A null list yields a new empty list and no message.
        /// </summary>
        public static List<string> FilterBlacklist(List<string> files)
        {
            var removeList = new List<string>();
            if (files == null)
            {
                return removeList;
            }
            foreach (var file in files)
            {
                // Built from the root of the system directory, so it follows the drive Windows is
                // installed on.
                var windowsPath = Path.GetPathRoot(Environment.SystemDirectory) + "\\Windows";
                if (file.Contains(ProgramFiles()) || file.Contains(ProgramFilesx86()) || file.Contains(windowsPath))
                {
                    removeList.Add(file);
                }
            }

            if (removeList.Count >= 1)
            {
                var remove = new StringBuilder();
                remove.AppendLine();
                foreach (var file in removeList)
                {
                    remove.AppendLine(file);
                    files.Remove(file);
                }
                // Shown only when at least one path was removed; the text starts with an empty
                // line so the paths sit below the translated message.
                MessageBox.Show(AbstractApplication.Language.GetTranslation("FileOrganizer.CannotBeCleanedAsProtectedFolders") + remove.ToString());
            }

            return files;
        }

        public static string ProgramFilesx86()
        {
            return Environment.ExpandEnvironmentVariables("%ProgramFiles(x86)%");
        }

        public static string ProgramFiles()
        {
            // ProgramW6432 gives the 64-bit Program Files folder even in a 32-bit process, where
            // ProgramFiles would point to the x86 folder.
            return Environment.ExpandEnvironmentVariables("%ProgramW6432%");
        }

        public static string GetDownloadFolderPath()
        {
            // Reads the per-user Shell Folders value; a missing value gives the empty default,
            // while a missing key makes GetValue return null and ToString throw.
            return Registry.GetValue("HKEY_CURRENT_USER\\Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\Shell Folders",
                   "{374DE290-123F-4565-9164-39C4925E467B}", string.Empty).ToString();
        }

        /// <summary>
        /// The title decides filter and default extension by comparison with translated strings, so
        /// any other title gets no filter and the "data" extension, which
        /// AlwaysAppendDefaultExtension adds to the chosen name. Returns the chosen file, or the
        /// incoming path on cancel.
        /// </summary>
        public static string ShowFileSaveDialog(string path, string title, string defaultName = null)
        {
            
            var dialog = new CommonSaveFileDialog();
            dialog.Title = title;
            var extension = "data";
            if (title == AbstractApplication.Language.GetTranslation("FileOrganizer.Vms.Settings.ChooseExportFile"))
            {
                dialog.Filters.Add(new CommonFileDialogFilter(AbstractApplication.Language.GetTranslation("FileOrganizer.MainWindow.Menu.Rules"), "*.data"));
                extension = "data";
            }
            if (title == AbstractApplication.Language.GetTranslation("FileOrganizer.Vms.Settings.ChooseExportRuleFile"))
            {
                dialog.Filters.Add(new CommonFileDialogFilter(AbstractApplication.Language.GetTranslation("FileOrganizer.Mainwindow.Menu.Rule"), "*.rule"));
                extension = "rule";
            }
            if(title == AbstractApplication.Language.GetTranslation("FileOrganizer.MainView.SaveProtocol"))
            {
                dialog.Filters.Add(new CommonFileDialogFilter(AbstractApplication.Language.GetTranslation("FileOrganizer.MainView.Protocol"), "*.txt"));
                extension = "txt";
            }

            // The dialog opens in the folder part of path; a bare file name has no folder part and
            // leaves the dialog's own default.
            if (!string.IsNullOrWhiteSpace(Path.GetDirectoryName(path)))
            {
                dialog.DefaultDirectory = Path.GetDirectoryName(path);
                dialog.InitialDirectory = Path.GetDirectoryName(path);
            }
            dialog.ShowPlacesList = true;
            dialog.NavigateToShortcut = true;
            if (defaultName != null)
            {
                dialog.DefaultFileName = defaultName;
            }
            dialog.ShowHiddenItems = true;
            dialog.DefaultExtension = extension;
            dialog.AlwaysAppendDefaultExtension = true;
            if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                path = dialog.FileName;
            }
            dialog.Dispose();
            return path;
        }

        /// <summary>
        /// Single-file open dialog with the same title-driven filters and starting folder as the
        /// save dialog; cancel returns path unchanged.
        /// </summary>
        public static string ShowFilePickerDialog(string path, string title, string defaultName = null)
        {
            var dialog = new CommonOpenFileDialog();
            dialog.Title = title;
            dialog.IsFolderPicker = false;
            if (title == AbstractApplication.Language.GetTranslation("FileOrganizer.Vms.Settings.ChooseImportFile"))
            {
                dialog.Filters.Add(new CommonFileDialogFilter(AbstractApplication.Language.GetTranslation("FileOrganizer.MainWindow.Menu.Rules"), "*.data"));
            }
            if (title == AbstractApplication.Language.GetTranslation("FileOrganizer.MainWindow.Menu.ImportRule"))
            {
                dialog.Filters.Add(new CommonFileDialogFilter(AbstractApplication.Language.GetTranslation("FileOrganizer.Mainwindow.Menu.Rule"), "*.rule"));
            }

            if (!string.IsNullOrWhiteSpace(Path.GetDirectoryName(path)))
            {
                dialog.DefaultDirectory = Path.GetDirectoryName(path);
                dialog.InitialDirectory = Path.GetDirectoryName(path);
            }
            dialog.ShowPlacesList = true;
            dialog.NavigateToShortcut = true;
            if (defaultName != null)
            {
                dialog.DefaultFileName = defaultName;
            }
            dialog.Multiselect = false;
            dialog.ShowHiddenItems = true;
            if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                return dialog.FileName;
            }
            return path;
        }

        /// <summary>
        /// Folder picker that starts in the parent of path, so passing a folder opens the folder
        /// containing it; cancel returns path unchanged.
        /// </summary>
        public static string ShowFolderPickerDialog(string path, string title, string defaultName = null)
        {
            var dialog = new CommonOpenFileDialog();
            dialog.Title = title;
            dialog.IsFolderPicker = true;

            if (!string.IsNullOrWhiteSpace(Path.GetDirectoryName(path)))
            {
                dialog.DefaultDirectory = Path.GetDirectoryName(path);
                dialog.InitialDirectory = Path.GetDirectoryName(path);
            }
            dialog.ShowPlacesList = true;
            dialog.NavigateToShortcut = true;
            if (defaultName != null)
            {
                dialog.DefaultFileName = defaultName;
            }
            dialog.Multiselect = false;
            dialog.ShowHiddenItems = true;
            if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                return dialog.FileName;
            }
            return path;
        }
    }
}
