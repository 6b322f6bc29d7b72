/*
 * Represents one file-sorting rule for a WPF UI: a list of conditions that a file path must all
 * match and a list of actions run on each matching file. A rule is built from a stored RuleModel,
 * by duplicating another rule, or by a preset command that adds a CBFileKindCondition and a
 * CBFileAction aimed at a user special folder. Every step depends on the MainWindowViewModel
 * fetched from VMContainer, which supplies saving, navigation, popups, the progress counter, the
 * rules list and the source folders. Several setters and most edits call SaveState, which runs the
 * main window's SaveCommand. ExecuteActionsOn drives a run in three phases, and CreateModel copies
 * part of the state back into a RuleModel for storage.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.WindowsAPICodePack.Dialogs;
using FileOrganizer.Helper;
using FileOrganizer.Model;
using FileOrganizer.View.Controls;
using AlbeLix.Commands;
using System.IO;
using System.Collections.ObjectModel;
using FileOrganizer.ViewModel.ViewModels.Rules;
using MinoDor;
using System.Windows;
using FileOrganizer.ViewModels;
using AbGui.Controls.Dialogs.AbMessageBox;
using AbGui.Controls.Dialogs.AbMessageBox.Interfaces;
using FileOrganizer.ViewModel.ViewModels.Rules.Actions;
using FileOrganizer.ViewModel.ViewModels.Rules.Conditions;
using FileOrganizer.ViewModel.ViewModels.Sources;
using Application = System.Windows.Application;
using FileOrganizer.Model.Rules;
using FileOrganizer.Model.Enums;
using FileOrganizer.Helper.Collections;
using System.Text;

namespace FileOrganizer.ViewModel.ViewModels.Rules
{
    [Serializable]
    public class RuleViewModel : SerializableBaseViewModel, IAbMessageBoxResultCommand
    {
        #region Attributes

        /// <summary>
        /// Starts true and is set false only by the preset commands; PredefinedCobiRule returns its
        /// negation, and it is not carried through RuleModel.
        /// </summary>
        private bool _freeRule = true;
        private string _name;
        private DateTime _lastRun;
        private IconType _icon;
        private bool _active = true;
        private bool _useOnDesktopIcon = true;
        /// <summary>
        /// Written only by CheckIsValid, and only when it finds an issue, so once the rule becomes
        /// valid it still holds the last issue list.
        /// </summary>
        public String _validationIssuesText;
        private bool _useOnDefaultFolders = true;
        /// <summary>
        /// Overwritten on every read of IsValid, so a value stored through the setter lasts only
        /// until the next get.
        /// </summary>
        private bool _isValid = true;
        private int _orderIndex;
        /// <summary>
        /// All three collections start empty and non-null, so the constructors and presets can Add
        /// to them without creating them first.
        /// </summary>
        private SerializableThreadSafeObservableCollection<ConditionViewModel> _conditions = new SerializableThreadSafeObservableCollection<ConditionViewModel>();
        private SerializableThreadSafeObservableCollection<ActionViewModel> _actions = new SerializableThreadSafeObservableCollection<ActionViewModel>();
        private SerializableThreadSafeObservableCollection<ConditionViewModel> _extensions = new SerializableThreadSafeObservableCollection<ConditionViewModel>();


        #endregion

        #region Constructor

        public RuleViewModel()
        {

        }

        /// <summary>
        /// Scans the main window's rules in order and returns the first whose Conditions contain
        /// this condition under Contains equality, or null when no rule holds it.
        /// </summary>
        internal static RuleViewModel FindRuleViewModel(CBFileKindCondition cBFileKindCondition)
        {
            foreach(RuleViewModel rule in VMContainer.Get<MainWindowViewModel>().Rules)
            {
                if(rule.Conditions.Contains(cBFileKindCondition))
                {
                    return rule;
                }
            }

            return null;
        }

        /// <summary>
        /// Takes name, icon, Active and the desktop-icon flag from the model, and adds the model's
        /// condition and action objects themselves, without Clone. UseOnDefaultFolders, FreeRule,
        /// OrderIndex and LastRun keep their field defaults. The Name, Active and UseOnDesktopIcon
        /// setters each call SaveState, so constructing a rule runs the main window's SaveCommand
        /// three times.
        /// </summary>
        public RuleViewModel(RuleModel vm)
        {
            this.Name = vm._name;
            this.Icon = vm._icon;
            this.Active = vm._active;
            this.UseOnDesktopIcon = vm._useOnDesktopIcon;

            foreach (ConditionViewModel condition in vm._conditions)
            {
                this.Conditions.Add(condition);
            }

            foreach (ActionViewModel action in vm._actions)
            {
                this.Actions.Add(action);
            }
           
        }

        /// <summary>
        /// With a rule to duplicate, each condition and action passes through Clone instead of
        /// being shared, and the name gets a numeric suffix until it is unique in existingRules.
        /// With null, a new rule is named from the "New" resource string, de-duplicated the same
        /// way, and given the Document icon.
        /// </summary>
        public RuleViewModel(object vMtoDuplicate, ObservableCollection<RuleViewModel> existingRules)
        {
            if (vMtoDuplicate != null)
            {
                // The as cast yields null for any non-null object that is not a RuleViewModel, and
                // the next line then dereferences it.
                RuleViewModel vm = vMtoDuplicate as RuleViewModel;

                this.Name = CopiedName(vm.Name, existingRules);

                this.Icon = vm.Icon;
                this.Active = vm.Active;
                this.UseOnDesktopIcon = vm.UseOnDesktopIcon;

                foreach (ConditionViewModel condition in vm.Conditions)
                {
                    this.Conditions.Add(condition.Clone());
                }

                foreach (ActionViewModel action in vm.Actions)
                {
                    this.Actions.Add(action.Clone());
                }
            }
            else
            {             
                String newName = @Application.Current.FindResource("FileOrganizer.Backgroundcode.New") as string;
                this.Name = CopiedName(newName, existingRules);
                this.Icon = IconType.Document;
                this.UseOnDefaultFolders = true;
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// A fixed value returned to the binding that stacks the message box panel.
        /// </summary>
        public int ZIndexMessageBoxPanel
        {
            get { return 101; }
        }

        /// <summary>
        /// Raised by Close and CloseandStay; NonSerialized on the backing field keeps subscribed
        /// handlers out of binary serialization of the rule.
        /// </summary>
        [field: NonSerialized]
        public event ButtonClicked ButtonClicked;

        /// <summary>
        /// Subscriptions made through the interface go to the main window's ButtonClicked, not to
        /// this rule's public event, so those handlers are not reached when Close or CloseandStay
        /// raise the public event.
        /// </summary>
        event ButtonClicked IAbMessageBoxResultCommand.ButtonClicked
        {
            add { VMContainer.Get<MainWindowViewModel>().ButtonClicked += value; }
            remove { VMContainer.Get<MainWindowViewModel>().ButtonClicked -= value; }
        }

        /// <summary>
        /// The setter calls SaveState after every assignment, including during construction and
        /// inside the preset commands.
        /// </summary>
        public String Name
        {
            get
            {
                return _name;
            }
            set
            {
                SetProperty(ref _name, value, () => Name);
                SaveState();
            }
        }

        public bool PredefinedCobiRule
        {
            get
            {
                return !_freeRule;
            }
        }

        public bool FreeRule
        {
            get
            {
                return _freeRule;
            }
            set
            {
                SetProperty(ref _freeRule, value, () => FreeRule);
            }
        }

        /// <summary>
        /// Visible only for a predefined rule whose icon is Document; every other combination
        /// collapses it.
        /// </summary>
        public System.Windows.Visibility ShowSeperator
        {
            get
            {
                if (!FreeRule && Icon == IconType.Document)
                {
                    return System.Windows.Visibility.Visible; 
                }
                return System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Unlike Name and Active, LastRun and Icon do not save when set.
        /// </summary>
        public DateTime LastRun
        {
            get
            {
                return _lastRun;
            }
            set
            {
                SetProperty(ref _lastRun, value, () => LastRun);
            }
        }     

        public IconType Icon
        {
            get
            {
                return _icon;
            }
            set
            {
                SetProperty(ref _icon, value, () => Icon);
            }
        }

        public bool Active
        {
            get
            {
                return _active;
            }
            set
            {
                SetProperty(ref _active, value, () => Active);
                SaveState();
            }
        }

        public bool UseOnDesktopIcon
        {
            get
            {
                return _useOnDesktopIcon;
            }
            set
            {
                SetProperty(ref _useOnDesktopIcon, value, () => UseOnDesktopIcon);
                SaveState();
            }
        }

        public bool UseOnDefaultFolders
        {
            get
            {
                return _useOnDefaultFolders;
            }
            set
            {
                SetProperty(ref _useOnDefaultFolders, value, () => UseOnDefaultFolders);
                SaveState();
            }
        }

        /// <summary>
        /// Always false for this class.
        /// </summary>
        public bool IsCoBi
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Each read reruns CheckIsValid over all conditions and actions and may rewrite
        /// ValidationIssuesText as a side effect.
        /// </summary>
        public bool IsValid
        {
            get
            {
                _isValid = CheckIsValid();
                return _isValid;
            }
            set
            {
                SetProperty(ref _isValid, value, () => IsValid);
            }
        }

        public String ValidationIssuesText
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

        /// <summary>
        /// Replacing Conditions or Actions raises change notification but does not save; adding to
        /// or removing from them goes through the command handlers, which do save.
        /// </summary>
        public SerializableThreadSafeObservableCollection< ConditionViewModel> Conditions 
        {
            get
            {
                return _conditions;
            }
            set
            {
                SetProperty(ref _conditions, value, () => Conditions);   
            }
        }

        public SerializableThreadSafeObservableCollection<ActionViewModel> Actions
        {
            get
            {
                return _actions;
            }
            set
            {
                SetProperty(ref _actions, value, () => Actions);               
            }
        }
        /// <summary>
        /// Not written to RuleModel by CreateModel and not read from it, so the order index does
        /// not survive that round trip.
        /// </summary>
        public int OrderIndex
        {
            get
            {
                return _orderIndex;
            }

            set
            {
                SetProperty(ref _orderIndex, value, () => OrderIndex);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Builds the issue text as the translated heading plus ":", a blank line, then one block
        /// per invalid condition and then per invalid action. Example: one invalid action with
        /// Description "Copy" and issues "No folder" gives heading, ":", a blank line, "Copy: ",
        /// "No folder" and a blank line. It reads each child's IsValid and does not ask children to
        /// recheck themselves.
        /// </summary>
        private bool CheckIsValid()
        {
            StringBuilder issues = new StringBuilder(AbstractApplication.Language.GetTranslation("FileOrganizer.RuleView.TooltipValidationIssues")+":");
            issues.AppendLine();
            issues.AppendLine();
            bool valid = true;
            foreach (ConditionViewModel condition in Conditions)
            {
                if (!condition.IsValid)
                {
                    valid = false;
                    issues.Append(condition.Description);
                    issues.AppendLine(": ");
                    issues.AppendLine(condition.ValidationIssuesText);
                    issues.AppendLine();
                }
            }

            foreach (ActionViewModel action in Actions)
            {
                if (!action.IsValid)
                {
                    valid = false;
                    issues.Append(action.Description);
                    issues.AppendLine(": ");
                    issues.AppendLine(action.ValidationIssuesText);
                    issues.AppendLine();
                }
            }

            // When everything is valid, the previous issue text is left as it was.
            if (!valid)
            {
                ValidationIssuesText = issues.ToString();
            }

            return valid;
        }

        /// <summary>
        /// Collects distinct, non-blank ConditionString values of FileInFolderCondition entries in
        /// condition order, then, if UseOnDefaultFolders is set, appends each main window source
        /// path not already present. Example: conditions "C:\A", "C:\A" and "" plus sources "C:\A"
        /// and "C:\B" give ["C:\A", "C:\B"]. List.Contains compares strings case-sensitively, so
        /// "c:\a" and "C:\A" would both be kept.
        /// </summary>
        public List<String> TargetFolders
        {
            get
            {
                List<String> targetFolders = new List<String>();

                foreach (ConditionViewModel condition in Conditions)
                {
                    if (condition is FileInFolderCondition && !String.IsNullOrWhiteSpace(condition.ConditionString) && !targetFolders.Contains(condition.ConditionString))
                    {
                        targetFolders.Add(condition.ConditionString);                      
                    }
                }

                if (UseOnDefaultFolders)
                {
                    foreach (FolderViewModel source in VMContainer.Get<MainWindowViewModel>().Sources)
                    {
                        if (!targetFolders.Contains(source.Path))
                        {
                            targetFolders.Add(source.Path);
                        }
                    }

                }

                return targetFolders;
            }
        }

        /// <summary>
        /// Runs in three phases. Unless the call comes from the desktop icon, each condition may
        /// contribute extra operations, which are run and then merged into additionalOperations so
        /// later conditions and callers see them. Then the source-folder operations run if
        /// UseOnDefaultFolders is set, and finally fileOperations always run. allowDeletes is
        /// passed only to conditions that add operations.
        /// </summary>
        internal void ExecuteActionsOn(List<FileOperationViewModel> fileOperations, List<FileOperationViewModel> sourcesOperations, List<FileOperationViewModel> additionalOperations, bool allowDeletes = true, bool fromDesktopIcon = false, bool oneSourceUsed = false)
        {
            if (!fromDesktopIcon)
            {
                foreach (ConditionViewModel condition in Conditions)
                {
                    List<FileOperationViewModel> fileSpecificOperations = new List<FileOperationViewModel>();

                    // When oneSourceUsed is true, or the condition does not implement
                    // IAddsFileOperations, the list stays empty and the rest of this iteration
                    // does nothing.
                    if (!oneSourceUsed && condition is IAddsFileOperations)
                    {
                        fileSpecificOperations.AddRange((condition as IAddsFileOperations).GetAdditionalFileOperations(allowDeletes));
                    }

                    FileHelper.FilterBlacklist(fileSpecificOperations);
                    // An operation already present in additionalOperations is removed and
                    // re-added, which moves it to the end of the list and replaces the entry with
                    // the instance from additionalOperations.
                    foreach (FileOperationViewModel operation in additionalOperations)
                    {
                        if (fileSpecificOperations.Contains(operation))
                        {
                            fileSpecificOperations.Remove(operation);
                            fileSpecificOperations.Add(operation);
                        }
                    }

                    CheckConditionsAndExecuteActions(fileSpecificOperations);

                    // Appends only operations not already in additionalOperations, so the shared
                    // list grows without duplicates across conditions.
                    foreach (FileOperationViewModel operation in fileSpecificOperations)
                    {
                        if (!additionalOperations.Contains(operation))
                        {
                            additionalOperations.Add(operation);
                        }
                    }
                }
            }

            if (UseOnDefaultFolders)
            {
                CheckConditionsAndExecuteActions(sourcesOperations);
            }

            CheckConditionsAndExecuteActions(fileOperations);
        }

        /// <summary>
        /// A file matches only when every condition matches its path; after the first failure,
        /// later conditions are not called because match is already false. With no conditions every
        /// file matches. ProgressCurrent rises by one per file either way, so three files with one
        /// match add three. Actions run in list order between setting Started and Finished.
        /// </summary>
        private void CheckConditionsAndExecuteActions(List<FileOperationViewModel> files)
        {
            MainWindowViewModel vm = VMContainer.Get<MainWindowViewModel>();

            foreach (FileOperationViewModel file in files)
            {
                bool match = true;
                foreach (ConditionViewModel condition in Conditions)
                {
                    if (match && !condition.Matches(file.Path))
                    {
                        match = false;
                    }
                }

                if (!match)
                {
                    vm.ProgressCurrent++;
                    continue;
                }

                file.Started = DateTime.Now;
                foreach (ActionViewModel action in Actions)
                {
                    action.Execute(file);
                }
                vm.ProgressCurrent++;
                file.Finished = DateTime.Now;
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Each command getter builds a new RelayCommandGeneric whose CanExecute always returns
        /// true and which passes the command parameter to the matching handler below.
        /// </summary>
        public RelayCommandGeneric<Object> ShowPreferencesCommand
        {
            get
            {
                return new RelayCommandGeneric<Object>(
                    c => ShowPreferences(c),
                    (c) => { return true;  });
            }
        }

        public RelayCommandGeneric<Object> AddConditionCommand
        {
            get
            {
                return new RelayCommandGeneric<Object>(
                    c => AddCondition(c),
                    (c) => { return true; });
            }
        }

        public RelayCommandGeneric<Object> AddActionCommand
        {
            get
            {
                return new RelayCommandGeneric<Object>(
                    c => AddAction(c),
                    (c) => { return true; });
            }
        }

        public RelayCommandGeneric<Object> CloseCommand
        {
            get
            {
                return new RelayCommandGeneric<Object>(
                    c => Close(c),
                    (c) => { return true; });
            }
        }
        public RelayCommandGeneric<Object> CloseandStayCommand
        {
            get
            {
                return new RelayCommandGeneric<Object>(
                    c => CloseandStay(c),
                    (c) => { return true; });
            }
        }
        public RelayCommandGeneric<Object> DeleteCommand
        {
            get
            {
                return new RelayCommandGeneric<Object>(
                    c => Delete(c),
                    (c) => { return true; });
            }
        }

        public RelayCommandGeneric<Object> MissingFeatureCommand
        {
            get
            {
                return new RelayCommandGeneric<Object>(
                    c => MissingFeature(c),
                    (c) => { return true; });
            }
        }

        public RelayCommandGeneric<Object> OpenNewActionPanelCommand
        {
            get
            {
                return new RelayCommandGeneric<Object>(
                    c => OpenNewActionPanel(c),
                    (c) => { return true; });
            }
        }

        public RelayCommandGeneric<Object> OpenNewConditionPanelCommand
        {
            get
            {
                return new RelayCommandGeneric<Object>(
                    c => OpenNewConditionPanel(c),
                    (c) => { return true; });
            }
        }

        public RelayCommandGeneric<Object> SetFolderCommand
        {
            get
            {
                return new RelayCommandGeneric<Object>(
                    c => SetFolder(c),
                    (c) => { return true; });
            }
        }

        public RelayCommandGeneric<Object> PictureRuleCommand
        {
            get
            {
                return new RelayCommandGeneric<Object>(
                    c => PictureRule(c),
                    (c) => { return true; });
            }
        }

        public RelayCommandGeneric<Object> VideoRuleCommand
        {
            get
            {
                return new RelayCommandGeneric<Object>(
                    c => VideoRule(c),
                    (c) => { return true; });
            }
        }

        public RelayCommandGeneric<Object> MusicRuleCommand
        {
            get
            {
                return new RelayCommandGeneric<Object>(
                    c => MusicRule(c),
                    (c) => { return true; });
            }
        }

        public RelayCommandGeneric<Object> DocumentRuleCommand
        {
            get
            {
                return new RelayCommandGeneric<Object>(
                    c => DocumentRule(c),
                    (c) => { return true; });
            }
        }

        public RelayCommandGeneric<Object> CustomRuleCommand
        {
            get
            {
                return new RelayCommandGeneric<Object>(
                    c => CustomRule(c),
                    (c) => { return true; });
            }
        }

        public RelayCommandGeneric<Object> ImportRuleCommand
        {
            get
            {
                return new RelayCommandGeneric<Object>(
                    c => ImportRule(c),
                    (c) => { return true; });
            }
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Shows the main window's buy screen whatever parameter is passed.
        /// </summary>
        private void MissingFeature(object obj)
        {
            VMContainer.Get<MainWindowViewModel>().ShowBuyscreen();
        }

        /// <summary>
        /// Lists only the files directly inside the source folder, not subfolders, and turns them
        /// into operations with allowDeletes. Both branches read Path, the first through a
        /// UsbFolderViewModel cast. A folder that does not exist makes Directory.GetFiles throw.
        /// </summary>
        internal List<FileOperationViewModel> CreateOperations(bool allowDeletes, SourceViewModel source, RuleViewModel rule)
        {
            String path = null;
            if (source is UsbFolderViewModel)
            {
                path = (source as UsbFolderViewModel).Path;
            }
            else
            {               
                path = source.Path;
            }
         
            return FileOperationViewModel.CreateFileOperations(Directory.GetFiles(path, "*", SearchOption.TopDirectoryOnly).ToList(), allowDeletes);   
        }

        /// <summary>
        /// Raises PropertyChanged for these two names so their bindings re-read them.
        /// </summary>
        public void updateUi()
        {
            InvokePropertyChanged("ExpertSettingsOpen");
            InvokePropertyChanged("ExpertSettingsClosed");
        }

        /// <summary>
        /// Lets the user pick a folder for a condition's ConditionString or an action's
        /// ActionString and creates that folder if it does not exist. Other parameter types change
        /// nothing, but the method still saves and revalidates. The CheckIsValid result is
        /// discarded; only its update of ValidationIssuesText matters here.
        /// </summary>
        private void SetFolder(object obj)
        {
            if (obj is ConditionViewModel)
            {
                ConditionViewModel condition = obj as ConditionViewModel;

                // The picker falls back to the Downloads folder when the current value is blank or
                // missing. Cancelling then returns that fallback, so a condition pointing at a
                // deleted folder ends up pointing at Downloads.
                condition.ConditionString = ShowFolderPickerDialog(condition.ConditionString, AbstractApplication.Language.GetTranslation("FileOrganizer.Vms.Rules.ChooseFolderForFile"));

                if (condition.ConditionString != null && !Directory.Exists(condition.ConditionString))
                {
                    Directory.CreateDirectory(condition.ConditionString);
                }
            }
            else if (obj is ActionViewModel)
            {
                ActionViewModel action = obj as ActionViewModel;

                action.ActionString = ShowFolderPickerDialog(action.ActionString, AbstractApplication.Language.GetTranslation("FileOrganizer.Vms.Rules.ChooseTargetFolderForAction"));

                if (action.ActionString != null && !Directory.Exists(action.ActionString))
                {
                    Directory.CreateDirectory(action.ActionString);
                }
            }

            SaveState();
            CheckIsValid();
        }

        /// <summary>
        /// Links a new ShortcutAction back to this rule through MyRule; other objects are left
        /// untouched before saving and revalidating.
        /// </summary>
        private void SetReferencingRule(object obj)
        {           
            if (obj is ShortcutAction)
            {
                (obj as ShortcutAction).MyRule = this;
            }
            SaveState();
            CheckIsValid();
        }

        /// <summary>
        /// Opens a folder picker at name, or at the Downloads folder when name is blank or not an
        /// existing directory, and returns the chosen folder or, on cancel, that starting folder.
        /// Example: name "X:\gone" that does not exist becomes the Downloads path, and cancelling
        /// returns the Downloads path, not "X:\gone".
        /// </summary>
        private string ShowFolderPickerDialog(String name, String title)
        {
            CommonOpenFileDialog dialog = new CommonOpenFileDialog();
            dialog.IsFolderPicker = true;
            dialog.Title = title;

            if (String.IsNullOrWhiteSpace(name))
            {
                name = FileHelper.GetDownloadFolderPath();
            }   

            if (!Directory.Exists(name))
            {
                name = FileHelper.GetDownloadFolderPath();
            } 
                
          

            dialog.DefaultDirectory = name;

            var result = dialog.ShowDialog();

            if (result == CommonFileDialogResult.Ok)
            {
                return dialog.FileName;
            }
            else
                return name;
        }

        /// <summary>
        /// Builds a new RulePreferences control bound to this rule and shows it through
        /// AbMessageBox with an OK button and the "MessageBoxRuleView" style key.
        /// </summary>
        private void ShowPreferences(Object showableVM)
        {
            Console.WriteLine("ShowPreferences");

            System.Windows.Controls.UserControl rulePreferences = new RulePreferences();
            rulePreferences.DataContext = this;

            AbGui.Controls.Dialogs.AbMessageBox.AbMessageBox.ShowInternal(rulePreferences, null, MessageBoxButton.OK, null, null, null, null, false, "MessageBoxRuleView", null, true, null);
        }

        /// <summary>
        /// Same popup pattern as ShowPreferences, with a NewActionPanel bound to this rule.
        /// </summary>
        private void OpenNewActionPanel(Object showableVM)
        {
            Console.WriteLine("OpenNewActionPanel");

            System.Windows.Controls.UserControl newActionPanel = new NewActionPanel();
            newActionPanel.DataContext = this;

            AbGui.Controls.Dialogs.AbMessageBox.AbMessageBox.ShowInternal(newActionPanel, null, MessageBoxButton.OK, null, null, null, null, false, "MessageBoxRuleView", null, true, null);
        }

        /// <summary>
        /// Same popup pattern again, with a NewConditionPanel bound to this rule.
        /// </summary>
        private void OpenNewConditionPanel(Object showableVM)
        {
            Console.WriteLine("OpenNewConditionPanel");

            System.Windows.Controls.UserControl newConditionPanel = new NewConditionPanel();
            newConditionPanel.DataContext = this;

            AbGui.Controls.Dialogs.AbMessageBox.AbMessageBox.ShowInternal(newConditionPanel, null, MessageBoxButton.OK, null, null, null, null, false, "MessageBoxRuleView", null, true, null);
        }

        /// <summary>
        /// Accepts either a ready ConditionViewModel, which is added without closing the popup, or
        /// a Type. A Type that subclasses ConditionViewModel is instantiated through its
        /// parameterless constructor and added. A Type that does not subclass it adds nothing, but
        /// the popup is still closed. Any other argument leaves t null, and IsSubclassOf is then
        /// called on null.
        /// </summary>
        private void AddCondition(object typ)
        {
            Console.WriteLine("AddCondition");


            if (typ is ConditionViewModel)
            {
                this.Conditions.Add(typ as ConditionViewModel);
            }
            else
            {
                Type t = typ as Type;
                if (t.IsSubclassOf(typeof(ConditionViewModel)))
                {
                    object c = Activator.CreateInstance(t);
                    ConditionViewModel cvm = c as ConditionViewModel;
                    this.Conditions.Add(cvm);

                    // The condition is already in Conditions here, so the save inside SetFolder
                    // stores it together with the chosen folder.
                    if (t == typeof(FileInFolderCondition))
                    {
                       
                        SetFolder(c);
                    }
                    // A new file-kind condition starts on the translated "Document" kind at index
                    // 0 before Initialize runs.
                    if (t == typeof(CBFileKindCondition))
                    {
                        (c as CBFileKindCondition).ConditionString = AbstractApplication.Language.GetTranslation("FileOrganizer.DocumentTypes.Document");
                        (c as CBFileKindCondition).SelectedIndex = 0;
                        (c as CBFileKindCondition).Initialize(true, true);
                    }


                }

                CloseandStay(this);
                           
            }
            SaveState();
        }

        /// <summary>
        /// A third collection with change notification that neither CreateModel nor either copying
        /// constructor carries over.
        /// </summary>
        public SerializableThreadSafeObservableCollection<ConditionViewModel> Extensions
        {
            get
            {
                return _extensions;
            }
            set
            {
                SetProperty(ref _extensions, value, () => Extensions);
            }
        }
        /// <summary>
        /// Expects a Type; a non-Type argument makes t null, and IsSubclassOf is then called on
        /// null. A matching subclass is instantiated and added, and a CBFileAction then asks for
        /// its target folder and a ShortcutAction is linked to this rule. The popup is closed and
        /// the rule saved even when the Type did not match.
        /// </summary>
        private void AddAction(object typ)
        {
            Console.WriteLine("AddAction");
            
            Type t = typ as Type;

            if (t.IsSubclassOf(typeof(ActionViewModel)))
            {
                object c = Activator.CreateInstance(t);
                this.Actions.Add(c as ActionViewModel);

                if (t == typeof(CBFileAction))
                {
                    SetFolder(c);
                }
                if (t == typeof(ShortcutAction))
                {
                    SetReferencingRule(c);
                }
            }

            // Raises change notification for the Actions property itself, not just for the
            // collection.
            InvokePropertyChanged(() => this.Actions);

            CloseandStay(this);
            SaveState();
        }

        /// <summary>
        /// Static, so it saves the whole main window state rather than this rule alone; every
        /// automatic save in this class goes through here or calls SaveCommand directly.
        /// </summary>
        private static void SaveState()
        {
            VMContainer.Get<MainWindowViewModel>().SaveCommand.Execute(null);
        }

        /// <summary>
        /// The parameter picks what is deleted: a condition or an action is removed from this rule,
        /// and anything else deletes the rule itself by closing the popup, navigating with a null
        /// target and removing the rule from the main list. Every branch ends with a save.
        /// </summary>
        private void Delete(Object showableVM)
        {
            Console.WriteLine("Delete");
            MainWindowViewModel mainWindowViewModel = VMContainer.Get<MainWindowViewModel>();
            if (showableVM is ConditionViewModel)
            {
                this.Conditions.Remove(showableVM as ConditionViewModel);
            }
            else if (showableVM is ActionViewModel)
            {
                this.Actions.Remove(showableVM as ActionViewModel);
            }
            else
            {
                Close(showableVM);
                mainWindowViewModel.NavigateCommand.Execute(null);
                mainWindowViewModel.Rules.Remove(this);
            }
            mainWindowViewModel.SaveCommand.Execute(null);
        }

        /// <summary>
        /// Reports OK to subscribers, closes the popup and navigates with a null target;
        /// CloseandStay does the same but keeps the current view.
        /// </summary>
        private void Close(Object obj)
        {
            Console.WriteLine("Close");
            ButtonClicked?.Invoke(MessageBoxResult.OK, new MessageBoxResultArgs(MessageBoxResult.OK));


            MainWindowViewModel mainWindowViewModel = VMContainer.Get<MainWindowViewModel>();
            mainWindowViewModel.ClosePopup();
            mainWindowViewModel.NavigateCommand.Execute(null);
        }

        private void CloseandStay(Object obj)
        {
            Console.WriteLine("Close");
            ButtonClicked?.Invoke(MessageBoxResult.OK, new MessageBoxResultArgs(MessageBoxResult.OK));


            MainWindowViewModel mainWindowViewModel = VMContainer.Get<MainWindowViewModel>();
            mainWindowViewModel.ClosePopup();
        }

        /// <summary>
        /// Keeps the rule's existing name, conditions and actions, marks it a free Document rule
        /// and hands it to AddRule before closing the popup.
        /// </summary>
        private void CustomRule(Object showableVM)
        {
            this.Icon = IconType.Document;
            this.FreeRule = true;

            VMContainer.Get<MainWindowViewModel>().AddRule(this);

            CloseandStay(this);
        }

        /// <summary>
        /// The preset commands share one order: mark the rule predefined, set a translated name and
        /// icon, append a CBFileKindCondition for one FileKind, append a CBFileAction whose
        /// ActionString is a user special folder, register the rule, close the popup. Conditions
        /// and actions are appended, so anything already in the lists is kept. The Name setter
        /// saves before the condition and action are added.
        /// </summary>
        private void PictureRule(Object showableVM)
        {
            this.Name = AbstractApplication.Language.GetTranslation("FileOrganizer.DocumentTypes.Pictures");
            this.Icon = IconType.Image;
            this.FreeRule = false;
            CBFileKindCondition category = new CBFileKindCondition(FileKind.Image, false, true);
            Conditions.Add(category);
            CBFileAction cbFileAction = new CBFileAction();
            cbFileAction.ActionString = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures);

            Actions.Add(cbFileAction);
            VMContainer.Get<MainWindowViewModel>().AddRule(this);

            CloseandStay(this);
        }

        /// <summary>
        /// Audio preset; its action targets SpecialFolder.MyMusic.
        /// </summary>
        private void MusicRule(Object showableVM)
        {
            this.FreeRule = false;
            this.Name = AbstractApplication.Language.GetTranslation("FileOrganizer.DocumentTypes.Audios");
            this.Icon = IconType.Music;
            CBFileKindCondition category = new CBFileKindCondition(FileKind.Audio, false, true);
            Conditions.Add(category);
            CBFileAction cbFileAction = new CBFileAction();
            cbFileAction.ActionString = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyMusic);

            Actions.Add(cbFileAction);
            VMContainer.Get<MainWindowViewModel>().AddRule(this);


            CloseandStay(this);
        }

        /// <summary>
        /// Video preset; its action targets SpecialFolder.MyVideos.
        /// </summary>
        private void VideoRule(Object showableVM)
        {
            this.FreeRule = false;
            this.Name = AbstractApplication.Language.GetTranslation("FileOrganizer.DocumentTypes.Videos");
            this.Icon = IconType.Video;
            CBFileKindCondition category = new CBFileKindCondition(FileKind.Video, false, true);
            Conditions.Add(category);
            CBFileAction cbFileAction = new CBFileAction();
            cbFileAction.ActionString = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyVideos);

            Actions.Add(cbFileAction);
            VMContainer.Get<MainWindowViewModel>().AddRule(this);


            CloseandStay(this);
        }

        /// <summary>
        /// Document preset; SpecialFolder.Personal is the user's documents folder.
        /// </summary>
        private void DocumentRule(Object showableVM)
        {
            this.FreeRule = false;
            this.Name = AbstractApplication.Language.GetTranslation("FileOrganizer.DocumentTypes.Documents");
            this.Icon = IconType.Document;
            CBFileKindCondition category = new CBFileKindCondition(FileKind.Document, false, true);
            Conditions.Add(category);
            CBFileAction cbFileAction = new CBFileAction();
            cbFileAction.ActionString = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            Actions.Add(cbFileAction);
            VMContainer.Get<MainWindowViewModel>().AddRule(this);

            CloseandStay(this);
        }

        /// <summary>
        /// Returns without change when the file picker yields null. Otherwise the file is loaded
        /// into the main view model, the Rules binding is refreshed, state is saved, and the view
        /// navigates to whichever rule is last in Rules afterwards. An empty Rules list would make
        /// that index -1.
        /// </summary>
        private void ImportRule(Object importRule)
        {
            string path = FileHelper.ShowFilePickerDialog(null, AbstractApplication.Language.GetTranslation("FileOrganizer.MainWindow.Menu.ImportRule"), null);

            if (path == null)
            {
                return;
            }

            MainWindowViewModel mainViewModel = VMContainer.Get<MainWindowViewModel>();

            Serializer.LoadRule(mainViewModel, path);

            mainViewModel.InvokePropertyChanged(() => mainViewModel.Rules);
            mainViewModel.SaveState(null);

            RuleViewModel ruleViewModel = mainViewModel.Rules[mainViewModel.Rules.Count - 1];
            mainViewModel.NavigateCommand.Execute(ruleViewModel);
        }
        /// <summary>
        /// Asks every condition and action to run its own CheckIsValid, whereas the rule's
        /// CheckIsValid only reads each child's IsValid.
        /// </summary>
        public void TriggerConditionAndActionsValidation()
        {
            foreach (ConditionViewModel condition in Conditions)
            {
                condition.CheckIsValid();
            }

            foreach (ActionViewModel action in Actions)
            {
                action.CheckIsValid();
            }
        }
        #endregion

        #region Copy
        /// <summary>
        /// Adds or raises a bracketed number until the name is unused. Example: with "Rule" and
        /// "Rule (2)" taken, "Rule" becomes "Rule (2)", which ends with ")", so the number 2 is
        /// read, raised to 3, and the text from the last "(" on is replaced, giving "Rule (3)",
        /// which is returned if free. Each step recurses.
        /// </summary>
        private String CopiedName(String name, ObservableCollection<RuleViewModel> existingRules)
        {
            try
            {
                if (NameExists(name, existingRules))
                {
                    if (name.EndsWith(")"))
                    {
                        int lastBracket = GetLastNumberInBracketsFromString(name) + 1;
                        name = name.Remove(name.LastIndexOf("(")) + "(" + lastBracket + ")";
                        return CopiedName(name, existingRules);
                    }
                    else
                    {
                        name = name + " (2)";
                        return CopiedName(name, existingRules);
                    }
                }
                else
                {
                    return name;
                }
            }
            catch (Exception ex)
            {
                // A name ending in ")" whose last brackets do not hold an integer, such as "Plan
                // (draft)", makes Int32.Parse throw. The warning is logged and the name at that
                // step is returned, even though it matches an existing rule.
                MinoDor.AbstractApplication.Log.Warn(ex);
            }
            return name;
        }

        /// <summary>
        /// Parses the text between the last "(" and the last ")". Example: "Rule (12)" has "(" at 5
        /// and ")" at 8, so Substring(6, 2) gives "12" and the result is 12.
        /// </summary>
        private static int GetLastNumberInBracketsFromString(String name)
        {
            int start = name.LastIndexOf("(");
            int end = name.LastIndexOf(")");

            return Int32.Parse(name.Substring(start + 1, end - (start + 1)));
        }

        /// <summary>
        /// Uses string ==, so the match is exact and case-sensitive, and a null list counts as no
        /// clash.
        /// </summary>
        private bool NameExists(String name, ObservableCollection<RuleViewModel> existingRules)
        {
            if (existingRules != null)
            {
                foreach (RuleViewModel rule in existingRules)
                {
                    if (name == rule.Name)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion

        #region Serialization Helper

        /// <summary>
        /// Copies name, icon, Active, the desktop-icon flag and the same condition and action
        /// objects. UseOnDefaultFolders, FreeRule, OrderIndex, LastRun and Extensions are left out,
        /// so a rule rebuilt from this model gets the field defaults for them, such as
        /// UseOnDefaultFolders and FreeRule both true.
        /// </summary>
        public RuleModel CreateModel()
        {
            RuleModel m = new RuleModel();
            m._name = Name;
            m._icon = Icon;

            m._active = Active;
            m._useOnDesktopIcon = UseOnDesktopIcon;

            m._conditions.AddRange(Conditions);
            m._actions.AddRange(Actions);

            return m;
        }
        #endregion
    }
}
