/*
 * Holds everything one settings file stores: rules, run counters, last run time, icon location,
 * extension lists, sources and logs; Serializer fills it from the main window model and reads it
 * back.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using FileOrganizer.ViewModel.ViewModels;
using FileOrganizer.ViewModel.ViewModels.Rules;
using FileOrganizer.ViewModel.ViewModels.Sources;

namespace FileOrganizer.Model.Rules
{    
    [Serializable]
    public class SerializableRules
    {
        public List<RuleViewModel> list = new List<RuleViewModel>();
        public int NumberFileOperations;
        public int NumberFiles;
        public int NumberOperations;
        public long _bytesSaved;
        public DateTime LastRun;
        /// <summary>
        /// The binary formatter writes these internal fields just like the public ones.
        /// </summary>
        internal Point IconLocation;
        internal NewExtensionsViewModel Extensions;
        public List<FolderViewModel> Sources = new List<FolderViewModel>() ;
        public List<FileOperationViewModel> Logs = new List<FileOperationViewModel>();
    }
}
