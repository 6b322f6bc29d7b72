/*
 * Lists the actions that can be chosen for a connection, serializable so the chosen value can be
 * stored.
 */
using System;
using FileOrganizer.Helper.Collections;
using FileOrganizer.ViewModel.ViewModels.Rules;
using AlbeLix.Log;
using System.Windows;
using System.Management;

namespace FileOrganizer.ViewModel.ViewModels.Sources
{
	[Serializable]
	public enum ActionWhenConnected
	{
		NoAction,
		Popup,
		Clean,
		CleanWithoutDeleting
	}
}
