/*
 * Deletes the operation's current file, to the recycle bin by default or permanently, and only
 * when the operation allows deletes. The file size is credited to BytesSaved and a backup is
 * registered before deletion. Afterwards Path is set to the recycle bin folder constant or to
 * null, so later actions no longer see the file. Errors are logged and collected.
 */
using AlbeLix;
using MinoDor;
using FileOrganizer.Helper;
using FileOrganizer.Model;
using System;
using System.IO;

namespace FileOrganizer.ViewModel.ViewModels.Rules.Actions
{
    [Serializable]
    public class FileDeleteAction : ActionViewModel
    {
        public FileDeleteAction()
        {
            Priority = -20;
        }

        public override string Description
        {
            get
            {
                return AbstractApplication.Language.GetTranslation("FileOrganizer.Vms.Rules.Actions.DeleteFileDescription");
            }
        }

        public override bool IsValid
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Defaults to true, so deletion goes to the recycle bin unless the user turns this off.
        /// Each change saves the main window state.
        /// </summary>
        private bool _moveToRecycleBin = true;
        public bool MoveToRecycleBin
        {
            get
            {
                return _moveToRecycleBin;
            }
            set
            {
                SetProperty(ref _moveToRecycleBin, value, () => MoveToRecycleBin);
                VMContainer.Get<MainWindowViewModel>().SaveState();
            }
        }

        public override void Execute(FileOperationViewModel operation)
        {
            // Does nothing when deletes are not allowed, and Path stays unchanged.
            if(!operation.AllowDeletes)
            {
                return;
            }

            try
            {
                var fi = new FileInfo(operation.Path);
                if(fi.Exists)
                {
                    // The size is read while the file still exists.
                    operation.BytesSaved += fi.Length;
                    operation.UndoBackupInitialFile(operation.Path);
                    if(MoveToRecycleBin)
                    {
                        FileHelper.DeleteFileToRecycleBin(operation.Path);
                    }
                    else
                    {
                        File.Delete(operation.Path);
                    }
                    operation.FileOperations++;
                    operation.SuccessfulOperationsDone.Add(AbstractApplication.Language.GetTranslation("FileOrganizer.Vms.Rules.Actions.Delete"));
                }
                
                // Path is reset even when the file was already gone, so later actions see the same
                // state either way.
                if(MoveToRecycleBin)
                {
                    operation.Path = Constants.RecycleBinFolder;
                }
                else
                {
                    // A null Path makes FileZipAction return early.
                    operation.Path = null;
                }


            }
            catch(Exception e)
            {
                AbstractApplication.Log?.Error(e);
                operation.Exceptions.Add(e);
            }
        }
    }
}
