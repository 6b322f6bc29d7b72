/*
 * Keeps an older file-kind condition that names its kind with a fixed English word in
 * ConditionString. IsValid always returns false and writes a fixed German notice, so Matches
 * returns false before any extension is checked. The remaining steps pick a static extension list
 * from FileExtensionHelper by that word and test whether the file name ends with one of its
 * entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MinoDor;
using FileOrganizer.Model.Enums;

namespace FileOrganizer.ViewModel.ViewModels.Rules.Conditions
{
    /// <summary>
    /// Will be obosolete
    /// </summary>
    [Serializable]
    public class FileKindCondition : ConditionViewModel
    {
        /// <summary>
        /// Backing field for ValidationIssuesText. IsValid fills it with the fixed notice.
        /// </summary>
        public string _validationIssuesText;

        public override string Description
        {
            get { return "Dateityp-Bedingung"; }
        }

        /// <summary>
        /// The words accepted by the switch in Matches. Note that "Music" maps to the audio list.
        /// </summary>
        public List<string> FileKinds
        {
            get
            {
                return new List<string>
                {
                    "Document",
                    "Image",
                    "Music",
                    "Video",
                    "Misc"
                };
            }
        }

        public override bool Matches(string filepath)
        {
            // IsValid is always false here, so this guard always returns.
            if (!IsValid)
            {
                return false;
            }

            var filekinds = new List<string>();
            // Case-sensitive match on the stored word. Any other value leaves the list empty, and
            // the loop below returns false.
            switch (ConditionString)
            {
            case "Image":
                filekinds = FileOrganizer.Helper.FileExtensionHelper.IMAGES.ToList();
                break;
            case "Document":
                filekinds = FileOrganizer.Helper.FileExtensionHelper.DOCUMENTS.ToList();
                break;
            case "Music":
                filekinds = FileOrganizer.Helper.FileExtensionHelper.AUDIOS.ToList();
                break;
            case "Video":
                filekinds = FileOrganizer.Helper.FileExtensionHelper.VIDEOS.ToList();
                break;
            case "Misc":
                filekinds = FileOrganizer.Helper.FileExtensionHelper.MISCS.ToList();
                break;
            }

            var fileextension = Path.GetFileName(filepath);
            foreach (var fe in filekinds)
            {
                // Leading and trailing dots and spaces are stripped from each list entry, then the
                // file name is tested for ending with it. Example: ".pdf" becomes "pdf", and
                // "report.pdf" ends with it.
                if (fileextension.EndsWith(fe.Trim('.').Trim(' ')))
                {
                    return true;
                }
            }
            return false;
        }

        public override string ValidationIssuesText
        {
            get { return _validationIssuesText; }
            set { SetProperty(ref _validationIssuesText, value, "ValidationIssuesText"); }
        }

        public override bool IsValid
        {
            get
            {
                // The notice is set again on every read, which raises a change notice each time.
                ValidationIssuesText = "Diese Dateibedingung ist ungültig. Dies ist ein Relikt aus früheren Beta-Versionen. Bitte setzten Sie Einstellungen zurück.";
                return false;
            }
        }
    }
}
