/*
 * Condition that matches files by extension against a list of SelectedFileExtension entries. The
 * constructor fills the list from given names, and AddExtensionCommand adds user input from
 * ConditionString. The input is trimmed, one leading dot is stripped, and it is dropped when it
 * duplicates an entry, ignoring case. Validity needs at least one entry with IsSelectedType set.
 * Matching checks the file extension against entries whose IsSelected is set.
 */
using AlbeLix.Commands;
using MinoDor;
using FileOrganizer.Helper.Collections;
using FileOrganizer.ViewModel.ViewModels.Rules.Helper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;

namespace FileOrganizer.ViewModel.ViewModels.Rules.Conditions
{
    [Serializable()]
    public class FileTypeCondition : ConditionViewModel
    {
        public FileTypeCondition()
        {
        }

        /// <summary>
        /// Duplicates are found through Contains, which uses the entry type's own equality; an
        /// equal entry is skipped with a console note.
        /// </summary>
        public FileTypeCondition(List<string> filetypes, string description = "",  bool enabled = true) 
        {
            foreach (var filetype in filetypes)
            {
                var set = new SelectedFileExtension(filetype, enabled);
                if (!SelectedFileExtensions.Contains(set))
                {
                    SelectedFileExtensions.Add(set);
                }
                else
                {
                    Console.WriteLine("double extension in list: " + filetype);
                }           
            }

            CheckIsValid();
        }

        public override string Description
        {
            get
            {
                return AbstractApplication.Language.GetTranslation("FileOrganizer.Vms.Rules.Conditions.FileTypeCondition.Description");
            }
        }

        public override bool IsValid
        {
            get
            {                
                // An empty list gets its own message, separate from a list with nothing selected.
                if (SelectedFileExtensions.Count < 1)
                {
                    ValidationIssuesText = AbstractApplication.Language.GetTranslation("FileOrganizer.Vms.Rules.Conditions.FileTypeCondition.AtLeastOneValidation");
                    return false;                    

                }
                // Any single entry with IsSelectedType is enough.
                bool foundActiveExtension = false;
                foreach (var extension in SelectedFileExtensions)
                {
                    if (extension.IsSelectedType)
                    {
                        foundActiveExtension = true;
                    }
                }
                if (foundActiveExtension)
                {
                    return true;
                }
                ValidationIssuesText = AbstractApplication.Language.GetTranslation("FileOrganizer.Vms.Rules.Conditions.FileTypeCondition.AtLeastOneSelectedValidation");
                return false;                

            }
        }

        

        public RelayCommandGeneric<object> AddExtensionCommand
        {
            // A new command is created on each read and can always run; its parameter is not used.
            get { return new RelayCommandGeneric<object>(AddExtension, (c => true)); }
        }

        private void AddExtension(object typ)
        {
            if(string.IsNullOrWhiteSpace(ConditionString))
            {
                return;
            }

            // Example: " .PDF " is trimmed to ".PDF" and stripped to "PDF".
            var newCondition = ConditionString.Trim();

            if(string.IsNullOrWhiteSpace(newCondition))
            {
                return;
            }

            // Only one dot is removed, so "..gz" becomes ".gz".
            if (newCondition.StartsWith("."))
            {
                newCondition = newCondition.Substring(1);
            }

            // Rejects input that was only a dot.
            if (string.IsNullOrWhiteSpace(newCondition))
            {
                return;
            }


            var newType = new SelectedFileExtension(newCondition, true);

            // If the extension already exists, ignoring case (for example "PDF" typed when "pdf"
            // is listed), the input is cleared and nothing is added.
            foreach(var  sel in SelectedFileExtensions)
            {
                if(!string.IsNullOrWhiteSpace(sel.ExtensionName) && sel.ExtensionName.ToLowerInvariant() == newType.ExtensionName.ToLowerInvariant())
                {
                    ConditionString = "";
                    return;
                }
            }

            

            // The new entry is saved, validity is checked again and the input box is cleared for
            // the next extension.
            SelectedFileExtensions.Add(newType);
            VMContainer.Get<MainWindowViewModel>().SaveState();
            CheckIsValid();
            ConditionString = "";
        }


        private SerializableThreadSafeObservableCollection<SelectedFileExtension> _selectedFileExtensions = new SerializableThreadSafeObservableCollection<SelectedFileExtension>();

        public SerializableThreadSafeObservableCollection<SelectedFileExtension> SelectedFileExtensions
        {
            get
            {
                return _selectedFileExtensions;
            }
            set
            {
                SetProperty(ref _selectedFileExtensions, value, () => SelectedFileExtensions);
            }
        }

        public string _validationIssuesText;
        public override string ValidationIssuesText
        {
            get
            {
                return _validationIssuesText;
            }
            set
            {
                SetProperty(ref _validationIssuesText, value, () => ValidationIssuesText);
            }
        }

        public override bool Matches(string filepath)
        {
            foreach (var extension in SelectedFileExtensions)
            {
                if (extension.IsSelected)
                {
                    // Example: "a.TXT" gives ".TXT", then "txt", which matches an entry "Txt".
                    // Dots are trimmed from both ends, and a file without an extension compares as
                    // an empty string.
                    if (Path.GetExtension(filepath).Trim(new char[] { '.' }).ToLower() == extension.ExtensionName.ToLower())
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }

}
