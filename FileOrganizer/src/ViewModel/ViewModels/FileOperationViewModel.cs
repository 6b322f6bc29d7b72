/*
 * Tracks one file as it passes through organizing operations: its original path, its current path,
 * run counters and the undo records gathered along the way. CreateFileOperations builds one
 * instance per input path with the deletion flag applied. Display properties derive folder and
 * file names from the current path, using the starting path for recycled files and a translated
 * "deleted" text when the path is blank. Undo replays delete-target entries from Undos and then
 * the backup set by UndoBackupInitialFile. Equality rests on the starting path alone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AlbeLix.Commands;
using MinoDor;
using FileOrganizer.Helper;
using FileOrganizer.Model;
using FileOrganizer.ViewModels;

namespace FileOrganizer.ViewModel.ViewModels
{
    [Serializable]
    public class FileOperationViewModel : SerializableBaseViewModel
    {
        /// <summary>
        /// Current location of the file; the display getters treat a blank value as deleted and the
        /// RecycleBinFolder constant as recycled.
        /// </summary>
        private string _path;
        /// <summary>
        /// Path given at construction; Equals and GetHashCode use it, so it should not change while
        /// the instance sits in a hashed collection.
        /// </summary>
        private string _startingPath;
        private bool _allowDeletes = true;
        public UndoRestoreBackup _undoBackup;
        public List<SerializableUndoInformation> Undos = new List<SerializableUndoInformation>();
        private bool _deleteOriginalAfterOperations;
        private DateTime _started = DateTime.Now;
        private DateTime _finished = DateTime.Now;
        private int _filesOrganized;
        private int _fileOperations;
        private long _bytesSaved;
        private List<string> _successfulOperationsDone = new List<string>();
        /// <summary>
        /// Excluded from serialized state, so it is not carried over when an instance is persisted.
        /// </summary>
        [NonSerialized]
        private List<Exception> _exceptions = new List<Exception>();

        public FileOperationViewModel(string filePath)
        {
            _startingPath = filePath;
            _path = filePath;
        }

        public string Path { get => _path; set => SetProperty(ref _path, value, nameof(Path)); }
        public string PathView
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Path))
                    return AbstractApplication.Language.GetTranslation("FileOrganizer.Vms.Operations.FileWasDeleted");
                return _path;
            }
        }
        public string OpenLogPathTooltip
        {
            get
            {
                // The recycle-bin check comes first; only a null Path, not an empty one, yields
                // the deleted text, and any other value is formatted into the open-folder
                // template.
                if (Path == Constants.RecycleBinFolder)
                    return AbstractApplication.Language.GetTranslation("FileOrganizer.Vms.Operations.OpenRecycleBin");
                if (Path == null)
                    return AbstractApplication.Language.GetTranslation("FileOrganizer.Vms.Operations.FileWasDeleted");
                return string.Format(AbstractApplication.Language.GetTranslation("FileOrganizer.Vms.Operations.OpenFolderOfFile"), Path);
            }
        }
        /// <summary>
        /// Requires a non-blank Path whose directory still exists on disk before the folder can be
        /// opened.
        /// </summary>
        public bool CanOpenTargetFolder => !string.IsNullOrWhiteSpace(Path) && Directory.Exists(System.IO.Path.GetDirectoryName(Path));
        public string Folder
        {
            get
            {
                string response = null;
                try
                {
                    if (string.IsNullOrWhiteSpace(Path))
                        response = AbstractApplication.Language.GetTranslation("FileOrganizer.Vms.Operations.FileWasDeleted");
                    else
                        response = GetParentFolder(Path);

                    // An empty result is only logged together with both paths; it is still
                    // returned.
                    if (string.IsNullOrWhiteSpace(response))
                    {
                        AbstractApplication.Log.Info("Response: " + response);
                        AbstractApplication.Log.Info("Path: " + Path);
                        AbstractApplication.Log.Info("Starting Path: " + StartingPath);
                    }
                }
                catch (Exception)
                {
                    // Any exception while parsing the path falls back to the raw Path string.
                    response = Path;
                }
                return response;
            }
        }
        public string Filename
        {
            get
            {
                string response = null;
                try
                {
                    if (string.IsNullOrWhiteSpace(Path))
                        return string.Empty;

                    // A recycled file's current path is only the marker, so the name comes from
                    // the starting path instead.
                    if (Path == Constants.RecycleBinFolder)
                        response = System.IO.Path.GetFileName(StartingPath);
                    else
                        response = System.IO.Path.GetFileName(Path);
                    if (string.IsNullOrWhiteSpace(response))
                    {
                        AbstractApplication.Log.Info("Response: " + response);
                        AbstractApplication.Log.Info("Path: " + Path);
                        AbstractApplication.Log.Info("Starting Path: " + StartingPath);
                    }
                }
                catch (Exception)
                {
                    response = Path;
                }
                return response;
            }
        }

        public string StartingPath
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_startingPath))
                    return string.Empty;
                return _startingPath;
            }
            set => SetProperty(ref _startingPath, value, nameof(StartingPath));
        }
        public string StartingFilename
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_startingPath))
                    return string.Empty;
                return System.IO.Path.GetFileName(_startingPath);
            }
        }
        public string StartingFolderView
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_startingPath))
                    return string.Empty;
                // Returns just the parent directory's name with its first character upper-cased,
                // e.g. "c:\docs\a.txt" gives "Docs".
                return GetParentFolder(_startingPath).FirstCharToUpper();
            }
        }

        /// <summary>
        /// Creates the backup only once; later calls keep the first backup and ignore the new file
        /// name.
        /// </summary>
        internal void UndoBackupInitialFile(string fileName)
        {
            if (UndoBackup == null)
            {
                UndoBackup = new UndoRestoreBackup(new FileInfo(fileName), StartingPath);
            }
        }

        /// <summary>
        /// Also raises a change for CanUndo, since that property depends on the backup.
        /// </summary>
        public UndoRestoreBackup UndoBackup { get => _undoBackup; set { SetProperty(ref _undoBackup, value, nameof(UndoBackup)); InvokePropertyChanged(nameof(CanUndo)); } }

        /// <summary>
        /// A new command is built on each read, so raising a change for UndoCommand makes bindings
        /// pick up a fresh instance.
        /// </summary>
        public RelayCommandGeneric<object> UndoCommand => new RelayCommandGeneric<object>(Undo, (c) => CanUndo);

        private void Undo(object obj)
        {
            // Only UndoDeleteTarget entries are executed here; other entries in Undos are skipped.
            foreach (SerializableUndoInformation undo in Undos)
            {
                if (undo is UndoDeleteTarget)
                {
                    if (undo.CanExecute)
                        undo.Execute();
                }
            }
            // The backup restore runs after the delete-target entries.
            if (UndoBackup != null)
            {
                if (UndoBackup.CanExecute)
                    UndoBackup.Execute();
            }
            InvokePropertyChanged(nameof(CanUndo));
            InvokePropertyChanged(nameof(UndoCommand));
        }

        public bool CanUndo
        {
            get
            {
                if (Undos == null)
                    return false;
                // Entries in Undos alone never make this true; a backup must exist, be executable
                // and not yet undone, and the settings switch must be on.
                if (Undos.Count > 0 || UndoBackup != null)
                {
                    if (UndoEnabled)
                    {
                        if(UndoBackup != null && UndoBackup.CanExecute)
                        {
                            return !UndoBackup?.Undone ?? false;
                        }
                    }
                }
                return false;
            }
        }
        internal void AddUndo(SerializableUndoInformation undo)
        {
            Undos.Add(undo);
            InvokePropertyChanged(nameof(CanUndo));
        }
        internal void AddUndoBackup(SerializableUndoInformation undo)
        {
            // Appends to the same Undos list as AddUndo; it does not set UndoBackup.
            Undos.Add((SerializableUndoInformation)undo);
            InvokePropertyChanged(nameof(CanUndo));
        }

        /// <summary>
        /// Read from the shared SettingsViewModel on each access, so it follows the current
        /// setting.
        /// </summary>
        public bool UndoEnabled => VMContainer.Get<SettingsViewModel>().UndoEnabled;
        public bool AllowDeletes { get => _allowDeletes; set => SetProperty(ref _allowDeletes, value, nameof(AllowDeletes)); }
        public bool DeleteOriginalAfterOperations { get => _deleteOriginalAfterOperations; set => SetProperty(ref _deleteOriginalAfterOperations, value, nameof(DeleteOriginalAfterOperations)); }
        public DateTime Started { get => _started; set => SetProperty(ref _started, value, nameof(Started)); }
        public DateTime Finished { get => _finished; set => SetProperty(ref _finished, value, nameof(Finished)); }
        public int FilesOrganized { get => _filesOrganized; set => SetProperty(ref _filesOrganized, value, nameof(FilesOrganized)); }
        public int FileOperations { get => _fileOperations; set => SetProperty(ref _fileOperations, value, nameof(FileOperations)); }
        public long BytesSaved { get => _bytesSaved; set => SetProperty(ref _bytesSaved, value, nameof(BytesSaved)); }
        public List<string> SuccessfulOperationsDone
        {
            get
            {
                // Recreates the list when the field is null, so callers always get a list to add
                // to.
                if (_successfulOperationsDone == null)
                    _successfulOperationsDone = new List<string>();
                return _successfulOperationsDone;
            }
            set => SetProperty(ref _successfulOperationsDone, value, nameof(SuccessfulOperationsDone));
        }
        public string SuccessfulOperationsString
        {
            get
            {
                // Blank entries are skipped; e.g. ["Move", "", "Rename"] builds "Move, Rename, "
                // and the trailing ", " is then removed, giving "Move, Rename".
                string response = string.Empty;
                foreach (string s in SuccessfulOperationsDone)
                {
                    if (string.IsNullOrWhiteSpace(s))
                        continue;
                    response += s + ", ";
                }
                if (response.Length > 2)
                    response = response.Remove(response.Length - 2);
                return response;
            }
        }
        public List<Exception> Exceptions { get => _exceptions; set => SetProperty(ref _exceptions, value, nameof(Exceptions)); }

        /// <summary>
        /// Collects each file's Path and hands off to the string overload.
        /// </summary>
        internal static List<FileOperationViewModel> CreateFileOperations(IEnumerable<FileData> files, bool allowDeletes = true)
        {
            var paths = new List<string>();
            foreach (FileData file in files)
            {
                paths.Add(file.Path);
            }
            return CreateFileOperations(paths, allowDeletes);
        }

        /// <summary>
        /// A null sequence gives an empty list; each path, duplicates included, gets its own
        /// instance.
        /// </summary>
        internal static List<FileOperationViewModel> CreateFileOperations(IEnumerable<string> files, bool allowDeletes = true)
        {
            var response = new List<FileOperationViewModel>();
            if (files == null)
                return response;
            foreach (string file in files)
            {
                FileOperationViewModel op = new FileOperationViewModel(file);
                op.AllowDeletes = allowDeletes;
                response.Add(op);
            }
            return response;
        }

        /// <summary>
        /// The recycle-bin marker is returned unchanged; otherwise "C:\a\b\file.txt" gives
        /// directory "C:\a\b" and the name "b".
        /// </summary>
        private string GetParentFolder(string path)
        {
            if (path == Constants.RecycleBinFolder)
                return path;
            return new DirectoryInfo(System.IO.Path.GetDirectoryName(path)).Name;
        }

        public override bool Equals(object obj)
        {
            var op = obj as FileOperationViewModel;
            if (op == null)
                return false;
            // StartingPath never returns null, so this comparison is ordinal and case-sensitive
            // and needs no null check.
            return StartingPath.Equals(op.StartingPath);
        }
        public override int GetHashCode()
        {
            return StartingPath.GetHashCode();
        }
    }
}
