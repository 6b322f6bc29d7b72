/*
 * Rule action that moves or copies the operation's file into the folder named by ActionString,
 * optionally zipping the result afterwards. Execute moves only when SelectedIndex is 0 and the
 * operation allows deletes; otherwise it copies. Both paths record undo entries, count a file
 * operation, add a translated success label and point operation.Path at the new file, so later
 * actions such as the zip step work on it. They also adjust BytesSaved. Failures are logged and
 * added to operation.Exceptions instead of being thrown.
 */
using MinoDor;
using FileOrganizer.Helper;
using FileOrganizer.Model;
using System;
using System.Collections.Generic;
using System.IO;

namespace FileOrganizer.ViewModel.ViewModels.Rules.Actions
{
    [Serializable]
    public class CBFileAction : ActionViewModel
    {
        public override string Description
        {
            get
            {
                return AbstractApplication.Language.GetTranslation("FileOrganizer.Vms.Rules.Actions.MoveFileDescription");
            }
        }

        private bool _isZipEnabled;
        public bool IsZipEnabled
        {
            get
            {
                return _isZipEnabled;
            }
            set
            {
                // Each change is saved at once through the main window view model.
                SetProperty(ref _isZipEnabled, value, () => IsZipEnabled);
                VMContainer.Get<MainWindowViewModel>().SaveState();
            }
        } 

        private int _selectedIndex;
        public int SelectedIndex
        {
            get
            {
                return _selectedIndex;
            }
            set
            {
                // Index 0 selects moving; any other value makes Execute copy.
                SetProperty(ref _selectedIndex, value, () => SelectedIndex);
                VMContainer.Get<MainWindowViewModel>().SaveState();
            }
        }

        public CBFileAction()
        {
            Priority = 5;
        }

        public override bool IsValid
        {
            get
            {
                // Valid only when the target folder already exists. The message field is set only
                // when the check fails.
                if (string.IsNullOrWhiteSpace(ActionString) || !System.IO.Directory.Exists(ActionString))
                {
                    _validationIssuesText = AbstractApplication.Language.GetTranslation("FileOrganizer.Vms.Rules.Actions.FolderMissing");
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Filled by IsValid as a side effect and exposed through ValidationIssuesText.
        /// </summary>
        public string _validationIssuesText;
        public override string ValidationIssuesText
        {
            get
            {
                return _validationIssuesText;
            }
        }

        public override void Execute(FileOperationViewModel operation)
        {
            // When deletes are not allowed, a move request falls back to a copy, so the source
            // stays in place.
            if(SelectedIndex == 0 && operation.AllowDeletes)
            {
                FileMoveAction(operation);
            }
            else
            {
                FileCopyAction(operation);
            }
            
            // The zip step runs after the move or copy on operation.Path, which by then points at
            // the target. It uses its own FileZipAction instance rather than one from the rule.
            if(IsZipEnabled)
            {
                new FileZipAction().Execute(operation);
            }

        }

        public void FileMoveAction(FileOperationViewModel operation)
        {
            // Moving starts from StartingPath, not from the current Path, and a null start ends
            // the action without any record.
            if (operation.StartingPath == null)
            {
                return;
            }
            // The target keeps the source file name inside the ActionString folder.
            var target = Path.Combine(ActionString, Path.GetFileName(operation.StartingPath));

            try
            {

                var filepath = Path.GetDirectoryName(operation.StartingPath);
                if (!Directory.Exists(ActionString))
                {
                    Directory.CreateDirectory(ActionString);
                }

                if (File.Exists(operation.StartingPath))
                {
                    // The comparison ignores case. Moving a file onto itself is reported as an
                    // error, and no file is touched.
                    if (operation.StartingPath.ToLower() == target.ToLower())
                    {
                        operation.Exceptions.Add(new ApplicationException(AbstractApplication.Language.GetTranslation("FileOrganizer.Vms.Rules.Actions.SameSourceAndTargetError")));
                        return;
                    }

                    var newFileInfo = new FileInfo(target);
                    // Resolves name clashes until the target is free. An existing file of the same
                    // length is treated as a duplicate: it is backed up for undo, deleted and
                    // credited to BytesSaved. Otherwise FileHelper.FileCopiedFileName picks
                    // another name, excluding the current one. Example: a 10,240-byte source meets
                    // a 10,240-byte file at the target, which is deleted, adding 10,240 to
                    // BytesSaved, and the loop ends because the name is now free.
                    while (newFileInfo.Exists)
                    {
                        var f = new FileInfo(operation.StartingPath);
                        if (f.Length == newFileInfo.Length)
                        {
                            operation.UndoBackupInitialFile(target);
                            File.Delete(target);
                            operation.BytesSaved += f.Length;
                        }
                        else
                        {
                            var ausgeschlossen = new List<string>();
                            ausgeschlossen.Add(target);
                            target = FileHelper.FileCopiedFileName(target, ausgeschlossen);
                        }
                        newFileInfo = new FileInfo(target);
                    }
                    if (!Directory.Exists(ActionString))
                    {
                        Directory.CreateDirectory(ActionString);
                    }

                    // The move is a copy followed by a delete, so the undo entry for the new copy
                    // and the backup of the source are registered before the source disappears.
                    File.Copy(operation.StartingPath, newFileInfo.FullName);
                    operation.AddUndo(new UndoDeleteTarget(newFileInfo));
                    operation.UndoBackupInitialFile(operation.StartingPath);
                    File.Delete(operation.StartingPath);

                    operation.Path = target;
                    operation.FileOperations++;
                    operation.SuccessfulOperationsDone.Add(AbstractApplication.Language.GetTranslation("FileOrganizer.Vms.Rules.Actions.Move"));
                    operation.Path = target;
                }
            }
            catch (Exception e)
            {
                LogHelper.LogError(e);
                operation.Exceptions.Add(e);
            }
        }

        public void FileCopyAction(FileOperationViewModel operation)
        {
            try
            {
                // Copying works from the current Path, which earlier actions may have changed,
                // unlike moving, which uses StartingPath.
                var target = Path.Combine(ActionString, Path.GetFileName(operation.Path));
                var filepath = Path.GetDirectoryName(operation.Path);
                var originalFile = new FileInfo(operation.Path);
                if (originalFile.Exists)
                {
                    if (operation.Path.ToLower() == target.ToLower())
                    {
                        operation.Exceptions.Add(new ApplicationException(AbstractApplication.Language.GetTranslation("FileOrganizer.Vms.Rules.Actions.SameSourceAndTargetError")));
                        return;
                    }
                    if (!Directory.Exists(ActionString))
                    {
                        Directory.CreateDirectory(ActionString);
                    }

                    var newFileInfo = new FileInfo(target);
                    // An existing target is overwritten. Its size is credited here and the source
                    // size is subtracted after the copy, so the net BytesSaved is the old target
                    // size minus the source size. Example: a 4,000-byte target and a 10,000-byte
                    // source give -6,000.
                    if (newFileInfo.Exists)
                    {
                        var targetLength = newFileInfo.Length;
                        newFileInfo.Delete();
                        operation.BytesSaved += targetLength;
                    }
                    File.Copy(operation.Path, target);
                    operation.AddUndo(new UndoDeleteTarget(newFileInfo));
                    operation.BytesSaved -= originalFile.Length;

                    // Path moves to the copy, and the original file stays where it was.
                    operation.Path = target;
                    operation.FileOperations++;
                    operation.SuccessfulOperationsDone.Add(AbstractApplication.Language.GetTranslation("FileOrganizer.Vms.Rules.Actions.Copy"));
                }
            }
            catch (Exception e)
            {
                // The null-conditional call writes no log entry when no logger is set, but the
                // exception is still recorded.
                AbstractApplication.Log?.Error(e);
                operation.Exceptions.Add(e);
            }
        }
    }
}
