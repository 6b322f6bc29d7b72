/*
 * Saves the main window's rules, sources, logs, counters and extension lists to one binary
 * settings file and loads them back. Save takes a snapshot of the model through CreateDataModel.
 * Load deserializes through DeserializationBinder, replaces the model's collections and counters,
 * and rebuilds the view-model container. LoadRule imports only one rule. All three share Lock and
 * fall back to the configured settings path, which they first set to the default location when
 * none is configured yet.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;
using FileOrganizer.ViewModel.ViewModels;
using FileOrganizer.ViewModel.ViewModels.Rules;
using FileOrganizer.ViewModel.ViewModels.Rules.Actions;
using FileOrganizer.ViewModel.ViewModels.Rules.Conditions;
using FileOrganizer.ViewModel.ViewModels.Sources;
using System.Linq;
using System.Threading;
using AlbeLix.Helper;
using MinoDor;

namespace FileOrganizer.Model.Rules
{
    public sealed class Serializer
    {
        /// <summary>
        /// Computed once, when the class is first used.
        /// </summary>
        static  private readonly string _defaultPath = Path.Combine(ApplicationPathHelper.GetApplicationLocalAppDataPath(AbstractApplication.AppInformation), "Einstellungen.data");
        /// <summary>
        /// Held by Save, Load and LoadRule, so only one thread reads or writes the file at a time;
        /// C# locks are reentrant, so Load's retry inside the lock does not deadlock.
        /// </summary>
        protected static readonly Object Lock = new Object();

        public static void Save(MainWindowViewModel m, string filePath = null)
        {
            lock (Lock)
            {
                var settings = VMContainer.Get<SettingsViewModel>();
                if (settings.CustomSettingsPath == null)
                {
                    settings.CustomSettingsPath = _defaultPath;
                }

                // A non-blank filePath overrides the configured path, but a null configured path
                // is still set to the default first.
                if (string.IsNullOrWhiteSpace(filePath))
                {
                    filePath = settings.CustomSettingsPath;
                }

                var dm = CreateDataModel(m);

                // Serialized in memory first, so a failure leaves the file as it was and unlocked.
                var bf = new BinaryFormatter();
                using (var stream = new MemoryStream())
                {
                    bf.Serialize(stream, dm);
                    File.WriteAllBytes(filePath, stream.ToArray());
                }
            }
        }

        /// <summary>
        /// Counts Load attempts across its recursive retries. Trace: the first attempt makes it 1;
        /// a failure sleeps and retries at 2; a second failure sleeps and retries at 3, which shows
        /// the message, shuts down and returns false. A file therefore gets two real tries. The
        /// count goes back to 0 on success, on a missing file and at the limit.
        /// </summary>
        private static int _tries = 0;

        public static bool Load(MainWindowViewModel m, string filePath = null)
        {
            lock (Lock)
            {
                try
                {
                    _tries++;
                    if (_tries >= 3)
                    {
                        _tries = 0;
                        MessageBox.Show("Kann nicht auf die Datei " + filePath + " zugreifen. Bitte beenden Sie zuerst alle noch laufenden Prozesse.", "Fehler");
                        Application.Current.Shutdown();
                        return false;
                    }

                    var settings = VMContainer.Get<SettingsViewModel>();
                    if (settings.CustomSettingsPath == null)
                    {
                        settings.CustomSettingsPath = _defaultPath;
                    }

                    if (string.IsNullOrWhiteSpace(filePath))
                    {
                        filePath = settings.CustomSettingsPath;
                    }

                    // Files of 30 bytes or fewer are treated like a missing file: nothing changes
                    // and false is returned.
                    if (File.Exists(filePath) && new FileInfo(filePath).Length > 30)
                    {
                        //Load rules from file
                        var bf = new BinaryFormatter();
                        bf.Binder = new DeserializationBinder();
                        SerializableRules dm;
                        using (var stream = File.Open(filePath, FileMode.Open))
                        {
                            dm = (SerializableRules)bf.Deserialize(stream);
                        }

                        // The model's collections are emptied only after the whole file has been
                        // read, so a stream that fails to deserialize leaves the current rules,
                        // sources and logs in place.
                        m.Sources.Clear();
                        m.Rules.Clear();
                        m.Logs.Clear();
                        m.Extensions = dm.Extensions;

                        // Null lists are replaced with empty ones so that the loops below don't
                        // throw.
                        if (dm.Sources == null)
                        {
                            dm.Sources = new List<FolderViewModel>();
                        }

                        if (dm.Logs == null)
                        {
                            dm.Logs = new List<FileOperationViewModel>();
                        }

                        foreach (var rd in dm.list)
                        {
                            m.AddRule(rd);
                        }

                        foreach (var folderViewModel in dm.Sources)
                        {
                            // Each USB source is tied to a connected drive it recognizes; when
                            // several drives match, the last one wins, and when none matches,
                            // Drive is left as it was. Commands are set up either way.
                            if (folderViewModel is UsbFolderViewModel)
                            {
                                //this is a new one -> we have to bind USB devices
                                var usb = (folderViewModel as UsbFolderViewModel);
                                var drives = DriveInfo.GetDrives();
                                foreach (var driveInfo in drives)
                                {
                                    if (usb.IsDrive(driveInfo))
                                    {
                                        usb.Drive = driveInfo;
                                    }
                                }
                                usb.InitCommands();
                            }
                            m.Sources.Add(folderViewModel);
                        }

                        // Logs are ordered newest first by Finished; because items go straight
                        // into the collection, the Logs and HasLogs change notices below are
                        // raised by hand.
                        foreach (var fileOperationViewModel in dm.Logs.OrderByDescending(p=>p.Finished).ToList())
                        {
                            m.Logs.Add(fileOperationViewModel);
                        }

                        m.InvokePropertyChanged("Logs");
                        m.InvokePropertyChanged("HasLogs");

                        m.IconLocation = dm.IconLocation;

                        m.NumberFileOperations = dm.NumberFileOperations;
                        m.NumberOperations = dm.NumberOperations;
                        m.NumberFiles = dm.NumberFiles;
                        m.BytesSaved = dm._bytesSaved;
                        m.LastRun = dm.LastRun;
                    }
                    else
                    {
                        _tries = 0;
                        return false;
                    }

                    // Resets the container to hold the main, settings and main window models, a
                    // new tutorial model built on the main window, and the loaded rules; every
                    // other registered model is dropped.
                    var mainViewModel = VMContainer.Get<MainViewModel>();
                    var settingsViewModel = VMContainer.Get<SettingsViewModel>();
                    var mainWindow = VMContainer.Get<MainWindowViewModel>();
                    VMContainer.Clear();

                    if (mainViewModel != null)
                        VMContainer.Add(mainViewModel);

                    if (settingsViewModel != null)
                        VMContainer.Add(settingsViewModel);
                    
                    if(mainWindow != null)
                        VMContainer.Add(new TutorialVideoViewModel(mainWindow, AbstractApplication.Log));  

                    if (mainWindow != null)
                        VMContainer.Add(mainWindow);

                    foreach (RuleViewModel ruleViewModel in m.Rules)
                    {
                        VMContainer.Add(ruleViewModel);
                    }
                }
                catch (Exception e)
                {
                    // Any failure, such as a file that can't be opened, is logged and retried
                    // after five seconds while Lock is still held, so a Save on another thread
                    // waits in the meantime.
                    AbstractApplication.Log?.Error(e);
                    Thread.Sleep(5000);
                    return Load(m, filePath);
                }
                // Reached only on success; a retry returns from inside the catch and skips this
                // line, leaving the reset to the inner call.
                _tries = 0;
                return true;
            }
        }

        /// <summary>
        /// Reads a whole settings file and adds just one of its rules to the model, without
        /// clearing anything that is already there.
        /// </summary>
        public static bool LoadRule(MainWindowViewModel m, string filePath = null)
        {
            lock (Lock)
            {
                _tries = 0;
                try
                {
                    _tries++;
                    if (_tries >= 3)
                    {
                        MessageBox.Show("Kann nicht auf die Datei " + filePath + " zugreifen. Bitte Beenden Sie zuerst alle noch laufenden PC Aufräumer.", "Fehler");
                        Application.Current.Shutdown();
                    }

                    var settings = VMContainer.Get<SettingsViewModel>();
                    if (settings.CustomSettingsPath == null)
                    {
                        settings.CustomSettingsPath = _defaultPath;
                    }

                    if (string.IsNullOrWhiteSpace(filePath))
                    {
                        filePath = settings.CustomSettingsPath;
                    }

                    if (File.Exists(filePath) && new FileInfo(filePath).Length > 30)
                    {
                        //Load rules from file
                        var bf = new BinaryFormatter();
                        bf.Binder = new DeserializationBinder();
                        SerializableRules dm;
                        using (var stream = File.Open(filePath, FileMode.Open))
                        {
                            dm = (SerializableRules)bf.Deserialize(stream);
                        }

                        // Only the last rule in the file's list is taken; an empty list indexes at
                        // -1, which throws and ends in the catch returning false.
                        m.AddRule(dm.list[dm.list.Count - 1]);
                    }
                    else
                    {
                        return false;
                    }
                }
                catch (Exception e)
                {
                    // A rule that can't be read is not imported; the current rules stay.
                    AbstractApplication.Log?.Error(e);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Copies the collections into new lists so the snapshot stays the same if the model's
        /// collections change later; the rule, source and log objects themselves are shared, not
        /// copied.
        /// </summary>
        private static SerializableRules CreateDataModel(MainWindowViewModel m)
        {
            var d = new SerializableRules()
            {
                list = m.Rules.ToList(),
                NumberFileOperations = m.NumberFileOperations,
                NumberOperations = m.NumberOperations,
                NumberFiles = m.NumberFiles,
                _bytesSaved = m.BytesSaved,
                LastRun = m.LastRun
            };
            d.Sources.AddRange(m.Sources);
            d.Logs = m.Logs.ToList();
            d.IconLocation = m.IconLocation;
            d.Extensions = m.Extensions;
            return d;
        }
    }
}
