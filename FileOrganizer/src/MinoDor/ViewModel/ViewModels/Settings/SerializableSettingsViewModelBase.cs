/*
 * Base for settings view models: it holds the shared settings object, logger and app information,
 * and writes each language or automatic-update change straight back through SaveSettings. Commands
 * are created on first access and reused afterwards. System information collection writes a zip to
 * the Desktop in a background task and reports progress through CollectSystemInformationInfo,
 * which clears itself twenty seconds later unless a newer message has replaced it. The translator
 * command starts an external tool, passing the current language file, the language folder, or only
 * a title.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using AlbeLix.Commands;
using AlbeLix.Helper;
using AlbeLix.Interfaces;
using AlbeLix.Models;
using MinoDor.ViewModel.ViewModels.Settings;
using LordaNia;
using LordaNia.ViewModels;
using CytaLin.Commons.Interfaces;
using FileOrganizer.ViewModels;

namespace MinoDor.ViewModel.ViewModels.Settings
{
	/// <summary>
	/// Abstract base class for all SettingsViewModel classes. 
	/// Must be abstract
	/// Can be serialized
	/// </summary>
	public abstract class SerializableSettingsViewModelBase : SerializableBaseViewModel
	{
		private RelayCommand _openTranslatorCommand;
		private RelayCommand _collectSystemInformationCommand;
		private RelayCommand _contactSupportCommand;
		private RelayCommand _startProblemStepsRecorderCommand;
		protected readonly ISettings ao;
		protected readonly ICytaLin Logger;
		protected List<string> AdditionalLogFiles = new List<string>();

		/// <summary>
		/// With a null language no LanguageViewModel exists, so members that read it must cope with
		/// null; otherwise the subscription links each language selection to a settings save.
		/// </summary>
		protected SerializableSettingsViewModelBase(AppInformation appInfo, ISettings settings, ICytaLin logger, Language language, string userEmail)
		{
			ao = settings;
			AppInformation = appInfo;
			Logger = logger;
			UserEmail = userEmail;

			if (language != null)
			{
				LanguageViewModel = new LanguageViewModel(Logger, language);
				LanguageViewModel.PropertyChanged += _languageViewModel_PropertyChanged;
			}
		}

		private void _languageViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Comparing names skips the save when the selection already matches the stored
			// language, for example when the same language is picked again.
			if (e.PropertyName.Equals(nameof(LanguageViewModel.CurrentLanguage)))
			{
				if (LanguageViewModel.CurrentLanguage?.LanguageName != ao.Language)
				{
					ao.Language = LanguageViewModel.CurrentLanguage?.LanguageName;

					SaveSettings();
				}
			}
		}
		public AppInformation AppInformation { get; }
		public LanguageViewModel LanguageViewModel { get; }
		public string Version
		{
			get
			{
				// Example: Year 7 and VersionString "1.2" give "7 (1.2)"; with Year 0 only "1.2"
				// is shown.
				if (AppInformation.Year > 0)
				{
					return $"{AppInformation.Year} ({AppInformation.VersionString})";
				}
				return AppInformation.VersionString;
			}
		}
		public string TorteTroVersion => AlbeLix.TorteTroInfo.VersionFormatted;
		public string CompanyName => AppInformation.CompanyName;
		public string BuildNumber => AppInformation.BuildNumber;
		/// <summary>
		/// A null or empty build number collapses the element, so it takes no layout space.
		/// </summary>
		public Visibility BuildNumberVisibility => string.IsNullOrEmpty(BuildNumber) ? Visibility.Collapsed : Visibility.Visible;
		public bool IsAutomaticUpdateEnabled
		{
			get
			{
				return ao?.IsAutomaticUpdateEnabled == true;
			}
			set
			{
				// Saving happens only on a real change, but the notification is raised either way
				// so bindings re-read the stored value.
				if (value != ao.IsAutomaticUpdateEnabled)
				{
					ao.IsAutomaticUpdateEnabled = value;

					SaveSettings();
				}

				InvokePropertyChanged(nameof(IsAutomaticUpdateEnabled));
			}
		}
		public ICommand CollectSystemInformationCommand
		{
			// Created on the first get; every later get returns the same instance.
			get { return _collectSystemInformationCommand ?? (_collectSystemInformationCommand = new RelayCommand(CollectSystemInformation)); }
		}

		public ICommand ContactSupportCommand
		{
			get { return _contactSupportCommand ?? (_contactSupportCommand = new RelayCommand(OpenContactWebsite)); }
		}

		private void OpenContactWebsite(object o)
		{
			InternetHelper.OpenUrl(ApplicationContactHelper.GetContactUrl(ApplicationContactHelper.Dialog.Support, AppInformation, UserEmail));
		}

		protected string UserEmail;

		private string _collectSystemInformationInfo;
		public string CollectSystemInformationInfo
		{
			get { return _collectSystemInformationInfo; }
			set
			{
				_collectSystemInformationInfo = value;
				InvokePropertyChanged(nameof(CollectSystemInformationInfo));
			}
		}

		private void CollectSystemInformation(object o)
		{
			// The fixed name means each run targets the same Desktop file.
			var filename = "SystemInformation.zip";
			var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), filename);

			var task = Helper.SystemInfoHelper.WriteSysInfoToFile(path, AppInformation, Logger, AdditionalLogFiles);

			// TryFindResource returns null for a missing key, and concatenating null then yields
			// just " ...".
			CollectSystemInformationInfo = Application.Current.TryFindResource("MinoDor.SupportSettings.SystemInfoCollection") as string + " ...";

			task.ContinueWith((task1) =>
			{
				// Success needs a completed task with a true result; a fault or a false result
				// both go to the error branch.
				if (!task1.IsFaulted && task1.Result == true)
				{
					var text = Application.Current.TryFindResource("MinoDor.SupportSettings.SystemInfoCollectionSucces") as string;

					if (!string.IsNullOrEmpty(text))
					{
						CollectSystemInformationInfo = string.Format(text, filename);
					}
					else
					{
						CollectSystemInformationInfo = null;
					}
				}
				else
				{
					// Exception is set only for faulted tasks, so a plain false result logs
					// nothing.
					if (task1.Exception != null)
					{
						foreach (var ex in AggregateExceptionHelper.GetInnerExceptions(task1.Exception))
						{
							Logger.Error("Error while exporting SystemInformation:", ex);
						}
					}

					// Removes a partial zip; failures here are swallowed so the status message
					// below is still set.
					try
					{
						if (File.Exists(path))
						{
							File.Delete(path);
						}
					}
					catch (Exception) { }

					var text = Application.Current.TryFindResource("MinoDor.SupportSettings.SystemInfoCollectionError") as string;

					if (!string.IsNullOrEmpty(text))
					{
						var localAppData = ApplicationPathHelper.GetApplicationLocalAppDataPath(AppInformation);
						// The error text, formatted with the log folder, appears only when that
						// folder holds .log files; otherwise the fatal-error text is shown.
						if (!string.IsNullOrEmpty(localAppData) && Directory.Exists(localAppData) && Directory.GetFiles(localAppData, "*.log").Length != 0)
						{
							CollectSystemInformationInfo = string.Format(text, localAppData);
						}
						else
						{
							CollectSystemInformationInfo = Application.Current.TryFindResource("MinoDor.SupportSettings.SystemInfoCollectionFatalError") as string;
						}
					}
					else
					{
						CollectSystemInformationInfo = null;
					}
				}

				// The captured text is compared after the wait, so a status set by a later run in
				// the meantime is not cleared.
				Task.Factory.StartNew(() =>
				{
					var text = CollectSystemInformationInfo;
					Thread.Sleep(20000);
					if (CollectSystemInformationInfo == text)
					{
						CollectSystemInformationInfo = null;
					}
				});
			});
		}

		public ICommand StartProblemStepsRecorderCommand
		{
			get { return _startProblemStepsRecorderCommand ?? (_startProblemStepsRecorderCommand = new RelayCommand(StartProblemStepsRecorder)); }
		}

		private void StartProblemStepsRecorder(object obj)
		{
			// A bare executable name is resolved by the system's usual search path.
			Process.Start("psr.exe"); // Start
		}
		public ICommand OpenTranslatorCommand
		{
			get
			{
				return _openTranslatorCommand ?? (_openTranslatorCommand = new RelayCommand((o) =>
				{
					// Does nothing when the translator is missing, which matches
					// TranslatorLinkVisibility being Hidden.
					if (File.Exists(ApplicationPathHelper.GetTranslatorPath()))
					{
						string appNameParam = " -title=\"File Organizer\"";

						// Argument precedence: existing current language file first, then the
						// existing language folder, then the title alone.
						if (!string.IsNullOrEmpty(LanguageViewModel?.CurrentLanguage?.FilePath) && File.Exists(LanguageViewModel.CurrentLanguage.FilePath))
						{
							Process.Start(ApplicationPathHelper.GetTranslatorPath(), "\"" + LanguageViewModel.CurrentLanguage.FilePath + "\"" + appNameParam);
						}
						else if (!string.IsNullOrEmpty(ApplicationPathHelper.GetLanguageFolderPath()) && Directory.Exists(ApplicationPathHelper.GetLanguageFolderPath()))
						{
							var filePath = ApplicationPathHelper.GetLanguageFolderPath();

							Process.Start(ApplicationPathHelper.GetTranslatorPath(), "\"" + filePath + "\"" + appNameParam);
						}
						else
						{
							Process.Start(ApplicationPathHelper.GetTranslatorPath(), appNameParam);
						}
					}
				}));
			}
		}

		public Visibility TranslatorLinkVisibility
		{
			get
			{
				// Hidden keeps the element's layout space, unlike the Collapsed value used for the
				// build number.
				return File.Exists(ApplicationPathHelper.GetTranslatorPath()) ? Visibility.Visible : Visibility.Hidden;
			}
		}

		/// <summary>
		/// Saves the current Settings
		/// </summary>
		protected void SaveSettings()
		{
			try
			{
				// Only ArgumentException is caught and logged; any other exception reaches the
				// caller, such as the setter or the language handler.
				ao?.Save();
			}
			catch (ArgumentException err)
			{
				Logger?.Error(err);
			}
		}
	}
}
