/*
 * Lets the user sort file extensions into the ignored, image, document, video and audio lists, and
 * applies those choices when the dialog closes. AddExtension normalizes the typed ConditionString,
 * rejects duplicates, preselects a category from the lists the extension already appears in, and
 * appends it to NewExtensionsView. Each add and each EmptyList saves state through
 * MainWindowViewModel. Close moves every pending extension into the list picked by its
 * SelectedIndex, refreshes the file-kind conditions of all rules and raises ButtonClicked with OK.
 * Cancel only raises ButtonClicked with Cancel.
 */
using AlbeLix.Commands;
using AbGui.Controls.Dialogs.AbMessageBox.Interfaces;
using FileOrganizer.Helper;
using FileOrganizer.ViewModel.ViewModels.Rules;
using FileOrganizer.ViewModel.ViewModels.Rules.Conditions;
using FileOrganizer.ViewModel.ViewModels.Rules.Helper;
using FileOrganizer.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace FileOrganizer.ViewModel.ViewModels
{
	[Serializable]
	public class NewExtensionsViewModel : SerializableBaseViewModel, IAbMessageBoxResultCommand
	{
		/// <summary>
		/// The category lists below start as copies of the FileExtensionHelper sets and are edited
		/// in place by Close, so they hold the user's changes.
		/// </summary>
		private List<FileOrganizer.ViewModel.ViewModels.Rules.Helper.FileExtensionViewModel> _newExtensions = [];

		private ObservableCollection<FileOrganizer.ViewModel.ViewModels.Rules.Helper.FileExtensionViewModel> _newExtensionsView = [];

		private List<string> _ignoredExtensions = [];

		private List<string> _imageExtensions;

		private List<string> _documentExtensions;

		private List<string> _audioExtensions;

		private List<string> _videoExtensions;

		private List<string> _miscExtensions;

		private string _conditionString;

		/// <summary>
		/// Each command getter builds a new RelayCommand on every read; no command instance is
		/// cached.
		/// </summary>
		public RelayCommandGeneric<object> CloseCommand
		{
			get
			{
				return new RelayCommandGeneric<object>(Close, (object c) => true);
			}
		}

		public RelayCommandGeneric<object> AddExtensionCommand
		{
			get
			{
				return new RelayCommandGeneric<object>(AddExtension, (object c) => true);
			}
		}

		public RelayCommandGeneric<object> EmptyListCommand
		{
			get
			{
				// Emptying is only enabled while the pending view has at least one entry.
				return new RelayCommandGeneric<object>(EmptyList, (object c) => NewExtensionsView.Count > 0);
			}
		}

		public RelayCommandGeneric<object> CancelCommand
		{
			get
			{
				return new RelayCommandGeneric<object>(Cancel, (object c) => true);
			}
		}

		public int ZIndexMessageBoxPanel
		{
			get
			{
				return 101;
			}
		}

		public List<FileOrganizer.ViewModel.ViewModels.Rules.Helper.FileExtensionViewModel> NewExtensions
		{
			get
			{
				return _newExtensions;
			}
			set
			{
				SetProperty(ref _newExtensions, value, "NewExtensions");
			}
		}

		public ObservableCollection<FileOrganizer.ViewModel.ViewModels.Rules.Helper.FileExtensionViewModel> NewExtensionsView
		{
			get
			{
				if (_newExtensionsView == null)
				{
					_newExtensionsView = [];
				}
				return _newExtensionsView;
			}
			set
			{
				SetProperty(ref _newExtensionsView, value, "NewExtensionsView");
			}
		}

		public List<string> IgnoredExtensions
		{
			get
			{
				return _ignoredExtensions;
			}
			set
			{
				SetProperty(ref _ignoredExtensions, value, "IgnoredExtensions");
			}
		}

		public List<string> ImageExtensions
		{
			get
			{
				if (_imageExtensions == null)
				{
					// The spread collection expression builds a new List, so later Add and Remove
					// calls never touch FileExtensionHelper.IMAGES; the other category getters do
					// the same.
					_imageExtensions = [.. FileExtensionHelper.IMAGES];
				}
				return _imageExtensions;
			}
			set
			{
				SetProperty(ref _imageExtensions, value, "ImageExtensions");
			}
		}

		public List<string> DocumentExtensions
		{
			get
			{
				if (_documentExtensions == null)
				{
					_documentExtensions = [.. FileExtensionHelper.DOCUMENTS];
				}
				return _documentExtensions;
			}
			set
			{
				SetProperty(ref _documentExtensions, value, "DocumentExtensions");
			}
		}

		public List<string> AudioExtensions
		{
			get
			{
				if (_audioExtensions == null)
				{
					_audioExtensions = [.. FileExtensionHelper.AUDIOS];
				}
				return _audioExtensions;
			}
			set
			{
				SetProperty(ref _audioExtensions, value, "AudioExtensions");
			}
		}

		public List<string> VideoExtensions
		{
			get
			{
				if (_videoExtensions == null)
				{
					_videoExtensions = [.. FileExtensionHelper.VIDEOS];
				}
				return _videoExtensions;
			}
			set
			{
				SetProperty(ref _videoExtensions, value, "VideoExtensions");
			}
		}

		public List<string> MiscExtensions
		{
			get
			{
				if (_miscExtensions == null)
				{
					_miscExtensions = [.. FileExtensionHelper.MISCS];
				}
				return _miscExtensions;
			}
			set
			{
				SetProperty(ref _miscExtensions, value, "MiscExtensions");
			}
		}

		/// <summary>
		/// A handler attached through the interface goes onto both
		/// MainWindowViewModel.ButtonClicked and this object's own event. That is why Cancel and
		/// Close, which raise only this.ButtonClicked, still reach it. Removing the handler undoes
		/// both.
		/// </summary>
		event ButtonClicked IAbMessageBoxResultCommand.ButtonClicked
		{
			add
			{
				VMContainer.Get<MainWindowViewModel>().ButtonClicked += value;
				this.ButtonClicked += value;
			}
			remove
			{
				VMContainer.Get<MainWindowViewModel>().ButtonClicked -= value;
				this.ButtonClicked -= value;
			}
		}

		/// <summary>
		/// The class is [Serializable], so the event's backing field is marked NonSerialized to
		/// keep subscribed handlers out of the serialized state.
		/// </summary>
		[field: NonSerialized]
		public event ButtonClicked ButtonClicked;

		public string ConditionString
		{
			get
			{
				return _conditionString;
			}
			set
			{
				SetProperty(ref _conditionString, value, "ConditionString");
			}
		}

		private void EmptyList(object obj)
		{
			// All three collections are cleared before saving, so the saved state holds no ignored
			// or pending extensions.
			IgnoredExtensions.Clear();
			NewExtensions.Clear();
			NewExtensionsView.Clear();
			VMContainer.Get<MainWindowViewModel>().SaveState(null);
		}

		/// <summary>
		/// The input is trimmed and one leading dot is dropped, so " .PDF " becomes "PDF". The
		/// duplicate check ignores case, so "pdf" is rejected when "PDF" is already pending; in
		/// that case the input box is cleared and nothing is saved.
		/// </summary>
		private void AddExtension(object typ)
		{
			if (string.IsNullOrWhiteSpace(ConditionString))
			{
				return;
			}
			string text = ConditionString.Trim();
			if (string.IsNullOrWhiteSpace(text))
			{
				return;
			}
			// A lone "." becomes empty here, and the next check then skips the add.
			if (text.StartsWith("."))
			{
				text = text.Substring(1);
			}
			if (!string.IsNullOrWhiteSpace(text))
			{
				FileOrganizer.ViewModel.ViewModels.Rules.Helper.FileExtensionViewModel fileExtensionViewModel = new FileOrganizer.ViewModel.ViewModels.Rules.Helper.FileExtensionViewModel(text);
				foreach (FileOrganizer.ViewModel.ViewModels.Rules.Helper.FileExtensionViewModel item in NewExtensionsView)
				{
					if (!string.IsNullOrWhiteSpace(item.Extension) && item.Extension.ToLowerInvariant() == fileExtensionViewModel.Extension.ToLowerInvariant())
					{
						ConditionString = "";
						return;
					}
				}
				// The list lookups below are case-sensitive, and each later match overwrites the
				// earlier one. For example, text in both ImageExtensions and AudioExtensions ends
				// with index 4. Text found in no list keeps the view model's default index.
				if (IsListed(text))
				{
					if (IgnoredExtensions.Contains(text))
					{
						fileExtensionViewModel.SelectedIndex = 0;
					}
					if (ImageExtensions.Contains(text))
					{
						fileExtensionViewModel.SelectedIndex = 1;
					}
					if (DocumentExtensions.Contains(text))
					{
						fileExtensionViewModel.SelectedIndex = 2;
					}
					if (VideoExtensions.Contains(text))
					{
						fileExtensionViewModel.SelectedIndex = 3;
					}
					if (AudioExtensions.Contains(text))
					{
						fileExtensionViewModel.SelectedIndex = 4;
					}
					if (MiscExtensions.Contains(text))
					{
						fileExtensionViewModel.SelectedIndex = 0;
					}
				}
				NewExtensionsView.Add(fileExtensionViewModel);
				ConditionString = "";
				VMContainer.Get<MainWindowViewModel>().SaveState(null);
			}
		}

		private void Cancel(object obj)
		{
			Console.WriteLine("Cancel");
			this.ButtonClicked?.Invoke(MessageBoxResult.Cancel, new MessageBoxResultArgs(MessageBoxResult.Cancel));
		}

		private void Close(object obj)
		{
			// Each pending extension is first removed from every category it was in and then added
			// to the one chosen by SelectedIndex. This moves it instead of duplicating it. Index 5
			// puts it in no list.
			foreach (FileOrganizer.ViewModel.ViewModels.Rules.Helper.FileExtensionViewModel item in NewExtensionsView)
			{
				if (IgnoredExtensions.Contains(item.Extension))
				{
					IgnoredExtensions.Remove(item.Extension);
				}
				if (ImageExtensions.Contains(item.Extension))
				{
					ImageExtensions.Remove(item.Extension);
				}
				if (DocumentExtensions.Contains(item.Extension))
				{
					DocumentExtensions.Remove(item.Extension);
				}
				if (VideoExtensions.Contains(item.Extension))
				{
					VideoExtensions.Remove(item.Extension);
				}
				if (AudioExtensions.Contains(item.Extension))
				{
					AudioExtensions.Remove(item.Extension);
				}
				switch (item.SelectedIndex)
				{
				case 0:
					IgnoredExtensions.Add(item.Extension);
					break;
				case 1:
					ImageExtensions.Add(item.Extension);
					break;
				case 2:
					DocumentExtensions.Add(item.Extension);
					break;
				case 3:
					VideoExtensions.Add(item.Extension);
					break;
				case 4:
					AudioExtensions.Add(item.Extension);
					break;
				case 5:
					break;
				}
			}
			// Every CBFileKindCondition in every rule gets ResetFileTypes once the lists have
			// changed, before OK is raised.
			foreach (FileOrganizer.ViewModel.ViewModels.Rules.RuleViewModel rule in VMContainer.Get<MainWindowViewModel>().Rules)
			{
				foreach (FileOrganizer.ViewModel.ViewModels.Rules.ConditionViewModel condition in rule.Conditions)
				{
					(condition as CBFileKindCondition)?.ResetFileTypes();
				}
			}
			Console.WriteLine("Close");
			this.ButtonClicked?.Invoke(MessageBoxResult.OK, new MessageBoxResultArgs(MessageBoxResult.OK));
		}

		/// <summary>
		/// Returns true when the extension is already pending in the view, sits in any category
		/// list or is ignored. All comparisons here are exact and case-sensitive.
		/// </summary>
		internal bool IsListed(string extension)
		{
			foreach (FileOrganizer.ViewModel.ViewModels.Rules.Helper.FileExtensionViewModel item in NewExtensionsView)
			{
				if (extension == item.Extension)
				{
					return true;
				}
			}
			if (!DocumentExtensions.Contains(extension) && !ImageExtensions.Contains(extension) && !AudioExtensions.Contains(extension) && !VideoExtensions.Contains(extension) && !MiscExtensions.Contains(extension))
			{
				return IgnoredExtensions.Contains(extension);
			}
			return true;
		}
	}
}
