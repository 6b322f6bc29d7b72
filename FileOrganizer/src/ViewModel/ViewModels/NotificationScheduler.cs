/*
 * Taskbar icon kept as one shared instance. Instance builds it lazily from the application's
 * "Title" property. Each constructor overwrites the stored instance, so the most recently
 * constructed icon is the one Instance returns.
 */
using Hardcodet.Wpf.TaskbarNotification;
using System;
using System.Windows;

namespace FileOrganizer.ViewModel.ViewModels
{
	public class NotificationScheduler : TaskbarIcon, IDisposable
	{
		private static NotificationScheduler _instance;

		public static NotificationScheduler Instance
		{
			get
			{
				return _instance ?? (_instance = new NotificationScheduler(Application.Current.Properties["Title"].ToString()));
			}
		}

		public string AppName = "";

		public NotificationScheduler()
		{
			_instance = this;
		}

		public NotificationScheduler(string appName)
		{
			AppName = appName;
			_instance = this;
		}

		public new void Dispose()
		{
			base.Dispose();
		}
	}
}
