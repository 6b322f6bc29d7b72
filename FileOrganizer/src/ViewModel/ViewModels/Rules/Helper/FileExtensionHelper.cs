/*
 * Holds two small view models for one file extension each. Both display the extension with a
 * leading dot and in upper case. FileExtensionViewModel carries a chosen index and compares equal
 * by extension text. SelectedFileExtension is the ticked entry used by the file-kind condition:
 * its tick changes save state, and changing its type flag first revalidates every rule and then
 * saves.
 */
using System;
using FileOrganizer.Model.Enums;
using FileOrganizer.ViewModels;

namespace FileOrganizer.ViewModel.ViewModels.Rules.Helper
{
    [Serializable]
    public class FileExtensionViewModel : SerializableBaseViewModel, IEquatable<FileExtensionViewModel>
    {
        private string _extension;
        private int _selectedIndex;

        public string Extension
        {
            get { return _extension; }
            set
            {
                // The raw extension, with no leading dot. ExtensionViewName adds the dot when it
                // is displayed.
                SetProperty(ref _extension, value, "Extension");
            }
        }

        public string ExtensionViewName
        {
            // Example: "jpg" is shown as ".JPG".
            get { return "." + _extension.ToUpper(); }
        }

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                SetProperty(ref _selectedIndex, value, "SelectedIndex");
                // Every change is saved at once through the main window view model.
                VMContainer.Get<MainWindowViewModel>().SaveState();

            }
        }

        public bool Equals(FileExtensionViewModel other)
        {
            // Ordinal comparison that respects case, so "jpg" and "JPG" are different.
            return Extension == other.Extension;
        }

        public FileExtensionViewModel(string name)
        {
            // Sets the field directly, so building an instance raises no notice and saves nothing.
            _extension = name;
        }
    }

    [Serializable]
    public class SelectedFileExtension : SerializableBaseViewModel
    {
        private bool _isSelected = true;
        private string _extensionName;

        public string ExtensionName
        {
            get { return _extensionName; }
            set
            {
                SetProperty(ref _extensionName, value, "ExtensionName");
            }
        }

        public string ExtensionViewName
        {
            // Example: "mp3" is shown as ".MP3".
            get { return "." + _extensionName.ToUpper(); }
        }

        private bool _isSelectedType = true;

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                SetProperty(ref _isSelected, value, "IsSelected");
                // Each tick change saves state. Bulk updates such as CheckAll therefore save once
                // per entry.
                VMContainer.Get<MainWindowViewModel>().SaveState();

            }
        }
        
        public bool IsSelectedType
        {
            get { return _isSelectedType; }
            set
            {
                SetProperty(ref _isSelectedType, value, "IsSelectedType");
                // After the flag changes, every rule of the main window re-runs its condition and
                // action validation, and state is saved once afterwards.
                var mwvM = VMContainer.Get<MainWindowViewModel>();
                foreach (var ruleViewModel in mwvM.Rules)
                {
                    ruleViewModel.TriggerConditionAndActionsValidation();
                }
                mwvM.SaveState();

            }
        }

        /// <summary>
        /// Fields are set directly, bypassing the setters, so a rebuild creating many entries does
        /// not call SaveState for each one.
        /// </summary>
        public SelectedFileExtension(string name, bool selected = true)
        {
            _isSelected = selected;
            _extensionName = name;
        }

    }

}
