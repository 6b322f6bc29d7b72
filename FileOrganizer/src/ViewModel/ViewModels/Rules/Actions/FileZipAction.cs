/*
 * Replaces the operation's current file with a single-entry zip archive next to it, named after
 * the file with ".zip" added, using SharpZipLib. It then deletes the original. The entry is named
 * by the file name relative to its folder and keeps the last write time and size. BytesSaved is
 * credited with the original size minus the archive size, undo entries are registered, and Path
 * points at the archive for later actions. Errors are logged and collected.
 */
using MinoDor;
using FileOrganizer.Model;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.IO;

namespace FileOrganizer.ViewModel.ViewModels.Rules.Actions
{
    [Serializable]
    public class FileZipAction : ActionViewModel
    {
        public FileZipAction()
        {
            Priority = -10;
        }

        public override string Description
        {
            get
            {
                return AbstractApplication.Language.GetTranslation("FileOrganizer.Vms.Rules.Actions.ZipDescription");
            }
        }

        public override bool IsValid
        {
            get
            {
                return true;
            }
        }

        public override void Execute(FileOperationViewModel operation)
        {
            // A null Path, for example after a permanent delete, means there is nothing to
            // compress.
            if (operation.Path == null)
            {
                return;
            }
            var source = operation.Path;
            // Example: "report.pdf" becomes "report.pdf.zip". File.Create overwrites an existing
            // file of that name.
            var target = source + ".zip";
            try
            {
                var fi1 = new FileInfo(operation.Path);
                if (fi1.Exists)
                {
                    var size = fi1.Length;

                    FileInfo fileInfoSource = new FileInfo(source);
                    using (ZipOutputStream Zipper = new ZipOutputStream(File.Create(target)))
                    {
                        // Compression level 3 on SharpZipLib's 0 to 9 scale.
                        Zipper.SetLevel(3);
                        // Prefix length that strips the folder and its separator. For
                        // "C:\Docs\a.txt" the folder "C:\Docs" has 7 characters, plus 1 gives 8,
                        // leaving "a.txt". A root folder such as "C:\" already ends in a
                        // backslash, so nothing is added.
                        var pathlength = fi1.Directory.FullName.Length + (fi1.Directory.FullName.EndsWith("\\") ? 0 : 1);
                        ZipEntry currentFileTag = new ZipEntry(ZipEntry.CleanName(fi1.FullName.Substring(pathlength)));
                        currentFileTag.DateTime = fileInfoSource.LastWriteTime;
                        currentFileTag.Size = fileInfoSource.Length;
                        Zipper.PutNextEntry(currentFileTag);
                        // The file is streamed into the entry in 4 KB chunks rather than read into
                        // memory at once.
                        byte[] buffer = new byte[4096];

                        using (FileStream fileStream = File.OpenRead(source))
                        {
                            StreamUtils.Copy(fileStream, Zipper, buffer);
                        }
                        Zipper.CloseEntry();

                        // As stream owner, closing the zip stream also closes the underlying file,
                        // so the archive is complete before its size is read.
                        Zipper.IsStreamOwner = true;
                        Zipper.Close();
                    }
                    // Example: a 100,000-byte file zipped to 40,000 bytes adds 60,000. Data that
                    // does not compress can make the credit negative.
                    var newfi = new FileInfo(target);
                    var newSize = newfi.Length;

                    // The original size less the zip's own size is credited.
                    operation.BytesSaved += fileInfoSource.Length - newSize;
                    // The original is backed up and the archive is registered for deletion on undo
                    // before the original is removed.
                    operation.UndoBackupInitialFile(operation.Path);
                    operation.AddUndo(new UndoDeleteTarget(newfi));
                    fi1.Delete();
                    operation.Path = target;
                    operation.FileOperations++;
                    operation.SuccessfulOperationsDone.Add(AbstractApplication.Language.GetTranslation("FileOrganizer.Vms.Rules.Actions.Zip"));
                }
            }
            catch (Exception e)
            {
                AbstractApplication.Log?.Error(e);
                operation.Exceptions.Add(e);
            }
        }
    }
}
