/*
 * Drives the tutorial video window with a VLC player. Assigning VlcControl creates the player from
 * the bundled libvlc folder, loads the tutorial media and subscribes to time, length, end and log
 * events. Those events feed Time and Length, which the view binds to for position and duration.
 * Commands change window state, stop playback on close, and turn off the startup setting that
 * shows the tutorial. VlcControl must be assigned before IsMute, Volume, MediaPosition or playback
 * are used, because each of them dereferences it.
 */
using AlbeLix.Commands;
using Vlc.DotNet.Core.Interops.Signatures;
using AlbeLix.ViewModels;
using MinoDor;
using AbLog.Commons.Interfaces;
using AbLog;
using System.Diagnostics;
using System.Windows.Input;
using FileOrganizer.View.Windows;
using Vlc.DotNet.Wpf;
using Vlc.DotNet.Core;
using AlbeLix.Helper;
using System;
using System.Threading;
using System.Windows;
using System.IO;
using Microsoft.Win32;

namespace FileOrganizer.ViewModel.ViewModels
{
	/// <summary>
	/// Represents the ViewModel for the tutorial video window.
	/// </summary>
	public class TutorialVideoViewModel : BaseViewModel
	{
		/// <summary>
		/// The logger to log any events.
		/// </summary>
		private readonly IAbLog _log;

		/// <summary>
		/// The viewmodel for the main window.
		/// </summary>
		private readonly MainWindowViewModel _mainWindowViewModel;

		private VlcControl _vlcControl;

		private bool _isCurrentlyPlaying;
		private long _time;
		private bool _showDontShowAgainCheckbox;
		private long _length;

		public VlcControl VlcControl
		{
			get { return _vlcControl; }
			// The player is created before SetMedia, because SetMedia does nothing while
			// SourceProvider.MediaPlayer is null. The player events are subscribed only after both
			// steps.
			set
			{
				SetProperty(ref _vlcControl, value);
				if (_vlcControl != null)
				{
					CreatePlayer();

					SetMedia();

					VlcControl.SourceProvider.MediaPlayer.TimeChanged += OnTimeChanged;
					VlcControl.SourceProvider.MediaPlayer.LengthChanged += OnLengthChanged;
					VlcControl.SourceProvider.MediaPlayer.EndReached += OnEndReached;
					VlcControl.SourceProvider.MediaPlayer.Log += OnLog;
				}
			}
		}

		/// <summary>
		/// Gets the title of the application.
		/// </summary>
		public string AppTitle => _mainWindowViewModel.AppTitle;

		/// <summary>
		/// The window title.
		/// </summary>
		public string WindowTitle
		{
			get
			{
				return string.Format(AbstractApplication.Language.GetTranslation("FileOrganizer.TutorialVideo.Title"), AbstractApplication.AppInformation.Title);
			}
		}

		public long Time
		{
			get { return _time; }
			set
			{
				SetProperty(ref _time, value);
				// MediaPosition reads Time, so its change is raised here too to keep a bound
				// slider in step.
				InvokePropertyChanged(nameof(MediaPosition));
			}
		}

		public long MediaPosition
		{
			get { return Time; }
			// Setting the position seeks the player and then reads the player's time back, so Time
			// reflects where the player actually landed.
			set { SetMediaPositionManual(value); }
		}

		public bool IsMute
		{
			// Reads as false, and ignores writes, while no media player exists. Volume below falls
			// back to 0 the same way.
			get { return VlcControl.SourceProvider.MediaPlayer?.Audio.IsMute ?? false; }
			set
			{
				if (VlcControl.SourceProvider.MediaPlayer != null)
				{
					VlcControl.SourceProvider.MediaPlayer.Audio.IsMute = value;
					InvokePropertyChanged(nameof(IsMute));
				}
			}
		}

		public int Volume
		{
			get { return VlcControl.SourceProvider.MediaPlayer?.Audio.Volume ?? 0; }
			set
			{
				if (VlcControl.SourceProvider.MediaPlayer != null)
				{
					VlcControl.SourceProvider.MediaPlayer.Audio.Volume = value;
					InvokePropertyChanged(nameof(Volume));
				}
			}
		}

		public long Length
		{
			get { return _length; }
			set { SetProperty(ref _length, value); }
		}

		public bool IsCurrentlyPlaying
		{
			get { return _isCurrentlyPlaying; }
			set
			{
				// Playback follows the stored flag, not the incoming value: while the flag is true
				// the setter pauses, otherwise it plays, and only then is the new value stored.
				if (_isCurrentlyPlaying)
					Pause();
				else
					Play();

				SetProperty(ref _isCurrentlyPlaying, value);
			}
		}

		public bool ShowDontShowAgainCheckbox
		{
			get { return _showDontShowAgainCheckbox; }
			set { SetProperty(ref _showDontShowAgainCheckbox, value); }
		}

		public ICommand MaximizeCommand { get; set; }
		public ICommand MinimizeCommand { get; set; }
		public ICommand CloseCommand { get; set; }
		public ICommand DontShowAgainCommand { get; set; }

		public TutorialVideoViewModel(MainWindowViewModel mainWindowViewModel, IAbLog log)
		{
			_log = log;
			_mainWindowViewModel = mainWindowViewModel;

			MaximizeCommand = new RelayCommand(Maximize);
			MinimizeCommand = new RelayCommand(Minimize);
			CloseCommand = new RelayCommand(Close);

			DontShowAgainCommand = new RelayCommand(DontShowAgainExecute);

			// The "don't show again" checkbox is offered only while the setting still shows the
			// video.
			ShowDontShowAgainCheckbox = App.Settings.ShowTutorialVideo;
		}

		private void DontShowAgainExecute(object obj)
		{
			App.Settings.ShowTutorialVideo = false;
		}

		private void OnLog(object sender, VlcMediaPlayerLogEventArgs e)
		{
			// Warnings and errors go to their matching log levels, debug messages are dropped and
			// every other level is logged as info.
			switch (e.Level)
			{
				case VlcLogLevel.Warning: _log.Warn(e.Message); break;
				case VlcLogLevel.Error: _log.Error(e.Message); break;
				case VlcLogLevel.Debug: break;
				default: _log.Info(e.Message); break;
			}
		}

		private void OnEndReached(object sender, VlcMediaPlayerEndReachedEventArgs e)
		{
			// Runs on a thread-pool thread. Clearing the flag while it is true calls Pause, and
			// SetMedia then reloads the media and refreshes Time, so the video can be started
			// again.
			ThreadPool.QueueUserWorkItem(c =>
			{
				IsCurrentlyPlaying = false;

				SetMedia();

				_log?.Info($"{this}.EndReached - Stopped tutorial video");
			});
		}

		private void SetMediaPositionManual(long value)
		{
			VlcControl.SourceProvider.MediaPlayer.Time = value;
			SetTime();
		}

		private void OnLengthChanged(object? sender, VlcMediaPlayerLengthChangedEventArgs e)
		{
			SetLength(e.NewLength);
		}

		/// <summary>
		/// Handler method for the <see cref="VlcMediaPlayer.TimeChanged"/> event.
		/// </summary>
		/// <param name="sender">The <see cref="VlcMediaPlayer"/></param>
		/// <param name="e">The <see cref="VlcMediaPlayerTimeChangedEventArgs"/> that describes the new time of the player.</param>
		private void OnTimeChanged(object sender, VlcMediaPlayerTimeChangedEventArgs e)
		{
			SetTime(e.NewTime);
		}

		private void Stop()
		{
			// Pause and ResetMedia are queued on a thread-pool thread, while the flag is cleared
			// at once. Clearing it also calls Pause through the IsCurrentlyPlaying setter.
			if(IsCurrentlyPlaying)
			{
				ThreadPool.QueueUserWorkItem(c =>
				{
					VlcControl.SourceProvider.MediaPlayer?.Pause();
					VlcControl.SourceProvider.MediaPlayer.ResetMedia();
				});
				
				IsCurrentlyPlaying = false;
			}
			
			_log?.Info($"{this}.{nameof(Stop)} - Stopped tutorial video");
		}

		private void Play()
		{
			VlcControl.SourceProvider.MediaPlayer?.Play();
			_log?.Info($"{this}.{nameof(Play)} - Started playing tutorial video");
		}

		private void Pause()
		{
			VlcControl.SourceProvider.MediaPlayer?.Pause();
			_log?.Info($"{this}.{nameof(Pause)} - Paused tutorial video");
		}

		private void SetTime()
		{
			// Falls back to 0 when no player exists.
			Time = VlcControl.SourceProvider.MediaPlayer?.Time ?? 0;
		}

		private void SetTime(long time)
		{
			Time = time;
		}

		private void SetLength(long length)
		{
			Length = length;
		}

		private void Minimize(object obj)
		{
			if (obj is TutorialVideoWindow vl)
			{
				vl.WindowState = WindowState.Minimized;
			}
		}

		/// <summary>
		/// Toggles between maximized and normal. The command parameter must be the
		/// TutorialVideoWindow; any other object is ignored.
		/// </summary>
		private void Maximize(object obj)
		{
			if (obj is TutorialVideoWindow vl)
			{
				if (vl.WindowState == WindowState.Maximized)
				{
					vl.WindowState = WindowState.Normal;
					return;
				}

				vl.WindowState = WindowState.Maximized;
			}
		}

		private void Close(object obj)
		{
			// Playback is stopped before the window closes.
			Stop();

			if (obj is TutorialVideoWindow vl)
			{
				vl.Close();
			}
		}

		private void SetMedia()
		{
			var mediaFile = new Uri("https://go.example/fileorganizer_intro");

			// After new media is set, Time, IsMute and Volume are refreshed so the bindings show
			// the reloaded player's state.
			if (VlcControl.SourceProvider.MediaPlayer is { } mediaPlayer)
			{
				mediaPlayer.SetMedia(mediaFile);

				SetTime();
				InvokePropertyChanged(nameof(IsMute));
				InvokePropertyChanged(nameof(Volume));

				_log?.Info($"{this}.{nameof(SetMedia)} - Media set");
			}
		}

		private void CreatePlayer()
		{
			// IntPtr.Size is 4 in a 32-bit process, which selects "libvlc/win-x86" under the
			// application path; any other size selects "win-x64".
			var libVlcDirectory = new DirectoryInfo(Path.Combine(ApplicationPathHelper.GetApplicationPath(), "libvlc", IntPtr.Size == 4 ? "win-x86" : "win-x64"));
			VlcControl.SourceProvider.CreatePlayer(libVlcDirectory);

			_log?.Info($"{this}.{nameof(CreatePlayer)} - Media player created");
		}
	}
}
