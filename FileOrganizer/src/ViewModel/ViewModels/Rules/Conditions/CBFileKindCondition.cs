/*
 * Holds a rule condition that matches files by kind. The user picks one kind (document, picture,
 * audio, video or misc) and then ticks or unticks its individual extensions. SelectedIndex drives
 * the flow: setting it calls ResetFileTypes, which asks GetFileExtensions for that kind's
 * extensions and refills SelectedFileExtensions with every entry ticked. Matches then compares a
 * file's extension against the ticked entries. Changes to the kind and to the tick marks are
 * followed by a SaveState call on the main window view model.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AlbeLix.Commands;
using MinoDor;
using AbLog;
using FileOrganizer.Helper.Collections;
using FileOrganizer.Model.Enums;
using FileOrganizer.Model.Rules;
using FileOrganizer.ViewModel.ViewModels.Rules.Helper;

namespace FileOrganizer.ViewModel.ViewModels.Rules.Conditions
{
    [Serializable]
    public class CBFileKindCondition : ConditionViewModel
    {
        /// <summary>
        /// One entry per extension of the current kind, each with its own tick mark. The list is
        /// rebuilt from scratch whenever the kind changes.
        /// </summary>
        private SerializableThreadSafeObservableCollection<SelectedFileExtension>
            _selectedFileExtensions = new SerializableThreadSafeObservableCollection<SelectedFileExtension>();

        private bool _expertSettingsVisible;
        private bool _free = true;
        private int _selectedIndex;
        public string _validationIssuesText;

        /// <summary>
        /// A new command is built on every read. It can always execute, and it only flips
        /// ExpertSettingsVisible.
        /// </summary>
        public RelayCommandGeneric<object> ShowFileKindsCommand
        {
            get
            {
                return new RelayCommandGeneric<object>(ShowFileKinds, c =>
                {
                    return true;
                });
            }
        }

        public override string Description
        {
            get { return AbstractApplication.Language.GetTranslation("FileOrganizer.RuleView.Conditions.FileTypeConditions") + ":"; }
        }

        private void ShowFileKinds(object obj)
        {
            ExpertSettingsVisible = !ExpertSettingsVisible;
        }

        public SerializableThreadSafeObservableCollection<SelectedFileExtension> SelectedFileExtensions
        {
            get
            {
                // A null field is rebuilt from the current kind before it is returned, so readers
                // never get null.
                if (_selectedFileExtensions == null)
                    ResetFileTypes();
                return _selectedFileExtensions;
            }
            set { SetProperty(ref _selectedFileExtensions, value, "SelectedFileExtensions"); }
        }

        public bool ExpertSettingsVisible
        {
            get { return _expertSettingsVisible; }
            set { SetProperty(ref _expertSettingsVisible, value, "ExpertSettingsVisible"); }
        }

        /// <summary>
        /// True only when every entry is ticked. An empty list also gives true, because the loop
        /// never runs.
        /// </summary>
        public bool CheckAll
        {
            get
            {
                var allSelected = true;
                foreach (var fileExtension in SelectedFileExtensions)
                {
                    if (!fileExtension.IsSelected)
                    {
                        allSelected = false;
                    }
                }
                return allSelected;
            }
            // Each IsSelected assignment already calls SaveState on its own, so ticking N entries
            // saves N times plus once more below.
            set
            {
                foreach (var fileExtension in SelectedFileExtensions)
                {
                    fileExtension.IsSelected = value;
                }
                // Saves once after all entries are updated, then raises a change notice so the
                // bound check box refreshes.
                VMContainer.Get<MainWindowViewModel>().SaveState();
                InvokePropertyChanged("CheckAll");

            }
        }

        public bool Free
        {
            get { return _free; }
            set
            {
                SetProperty(ref _free, value, "Free");
            }
        }

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                SetProperty(ref _selectedIndex, value, "SelectedIndex");
                // Changing the kind discards the previous tick marks: the list is refilled and
                // every extension of the new kind starts ticked.
                ResetFileTypes();
                VMContainer.Get<MainWindowViewModel>().SaveState();

            }
        }

        /// <summary>
        /// Translated labels in the same order as the cases in GetFileExtensions: document,
        /// picture, audio, video, misc. A new list is built on each read.
        /// </summary>
        public List<string> FileKinds
        {
            get
            {
                return new List<string>
                {
                    AbstractApplication.Language.GetTranslation("FileOrganizer.DocumentTypes.Document"),
                    AbstractApplication.Language.GetTranslation("FileOrganizer.DocumentTypes.Picture"),
                    AbstractApplication.Language.GetTranslation("FileOrganizer.DocumentTypes.Audio"),
                    AbstractApplication.Language.GetTranslation("FileOrganizer.DocumentTypes.Video"),
                    AbstractApplication.Language.GetTranslation("FileOrganizer.DocumentTypes.Misc")
                };
            }
        }

        public CBFileKindCondition(bool Free = true, bool enabledExtensions = true)
        {
            Initialize(Free, enabledExtensions);
        }

        public CBFileKindCondition()
        {
            Initialize(true, true);
        }

        /// <summary>
        /// Setting SelectedIndex here already rebuilds the list and saves. Initialize then rebuilds
        /// it once more.
        /// </summary>
        public CBFileKindCondition(FileKind type, bool Free = true, bool enabledExtensions = true)
        {
            SelectedIndex = (int) type;
            Initialize(Free, enabledExtensions);
        }

        /// <summary>
        /// Sets the field directly, so no change notice is raised, and refills the extension list
        /// for the current kind. The enabledExtensions argument is not used here.
        /// </summary>
        public void Initialize(bool Free = true, bool enabledExtensions = true)
        {
            _free = Free;
            ResetFileTypes();
        }

        /// <summary>
        /// Maps SelectedIndex to a FileKind value and returns that kind's extension names.
        /// </summary>
        public List<string> GetFileExtensions()
        {
            switch (SelectedIndex)
            {
            case (int) FileKind.Document:
                // If no main window view model is registered, the static default list is copied
                // instead. This lets the method work before the main window exists.
                return VMContainer.Get<MainWindowViewModel>() == null
                    ? FileOrganizer.Helper.FileExtensionHelper.DOCUMENTS.ToList()
                    : VMContainer.Get<MainWindowViewModel>().Extensions.DocumentExtensions;
            case (int) FileKind.Image:
                return VMContainer.Get<MainWindowViewModel>() == null
                    ? FileOrganizer.Helper.FileExtensionHelper.IMAGES.ToList()
                    : VMContainer.Get<MainWindowViewModel>().Extensions.ImageExtensions;
            case (int) FileKind.Audio:
                return VMContainer.Get<MainWindowViewModel>() == null
                    ? FileOrganizer.Helper.FileExtensionHelper.AUDIOS.ToList()
                    : VMContainer.Get<MainWindowViewModel>().Extensions.AudioExtensions;
            case (int) FileKind.Video:
                return VMContainer.Get<MainWindowViewModel>() == null
                    ? FileOrganizer.Helper.FileExtensionHelper.VIDEOS.ToList()
                    : VMContainer.Get<MainWindowViewModel>().Extensions.VideoExtensions;
            case (int) FileKind.Misc:
                return VMContainer.Get<MainWindowViewModel>() == null
                    ? FileOrganizer.Helper.FileExtensionHelper.MISCS.ToList()
                    : VMContainer.Get<MainWindowViewModel>().Extensions.MiscExtensions;
            // Any index outside the five kinds gives an empty list, so such a condition never
            // matches.
            default:
                return new List<string>();
            }
        }

        /// <summary>
        /// Creates the collection if it is missing, empties it and adds one ticked entry per
        /// extension. It finishes with a single change notice.
        /// </summary>
        internal void ResetFileTypes()
        {
            if (_selectedFileExtensions == null)
            {
                _selectedFileExtensions = new SerializableThreadSafeObservableCollection<SelectedFileExtension>();
            }
            // Goes through the property getter, but the field is already non-null here, so the
            // getter's lazy rebuild does not recurse.
            SelectedFileExtensions.Clear();
            foreach (var fileExtension in GetFileExtensions())
            {
                // The constructor assigns its fields directly, so creating entries does not call
                // SaveState.
                var fileExtensionViewModel = new SelectedFileExtension(fileExtension, selected:true);
                // When the collection already reports an equal entry, the new one is skipped and
                // the name is written to the console instead.
                if (!SelectedFileExtensions.Contains(fileExtensionViewModel))
                {
                    SelectedFileExtensions.Add(fileExtensionViewModel);
                }
                else
                {
                    Console.WriteLine("double extension in list: " + fileExtension);
                }
            }

            InvokePropertyChanged("SelectedFileExtensions");
        }

        public override bool Matches(string filepath)
        {
            // Blank paths never match. IsValid is always true for this class, so only the path
            // check has any effect.
            if (!IsValid || string.IsNullOrWhiteSpace(filepath))
            {
                return false;
            }
            try
            {
                foreach (var fileExtension in SelectedFileExtensions)
                {
                    // Example: for "C:\x\Photo.JPG", GetExtension gives ".JPG", which is trimmed
                    // to "JPG" and lowered to "jpg". That equals a ticked "jpg" entry. An unticked
                    // entry is passed over even when the names agree.
                    if (fileExtension.IsSelected &&
                        Path.GetExtension(filepath).Trim('.').ToLower() == fileExtension.ExtensionName.ToLower())
                    {
                        return true;
                    }
                }
            }
            catch (InvalidOperationException ex)
            {
                // An InvalidOperationException raised during the loop is logged, and the file is
                // treated as not matching.
                AbstractApplication.Log?.Error(ex);
            }

            return false;
        }

        public string ValidationIssuesText
        {
            get { return _validationIssuesText; }
            set { SetProperty(ref _validationIssuesText, value, "ValidationIssuesText"); }
        }

        public override bool IsValid
        {
            get { return true; }
        }
    }
}
