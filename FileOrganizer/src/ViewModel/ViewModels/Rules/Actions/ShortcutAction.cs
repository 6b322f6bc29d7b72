/*
 * Creates a shortcut named after the owning rule in the folder where the file started. It points
 * at the target folder of each CBFileAction in that rule. By default it only runs for files that
 * started on the desktop. An existing shortcut is left alone, and a new one is registered for
 * deletion on undo. Errors are logged and collected.
 */
using MinoDor;
using FileOrganizer.Helper;
using FileOrganizer.Model;
using System;
using System.IO;

namespace FileOrganizer.ViewModel.ViewModels.Rules.Actions
{
    [Serializable]
    public class ShortcutAction : ActionViewModel
    {
        public ShortcutAction() 
        {
            Priority = -30;
        }

        /// <summary>
        /// This constructor leaves Priority at the base default. MyRule must be set before Execute
        /// or LinkName is used, since both read it.
        /// </summary>
        public ShortcutAction(RuleViewModel myRule)
        {
            MyRule = myRule;
        }

        public override string Description
        {
            get
            {
                return AbstractApplication.Language.GetTranslation("FileOrganizer.Vms.Rules.Actions.LinkFolderDescription");
            }
        }

        private RuleViewModel _myRule;
        public RuleViewModel MyRule
        {
            get
            {
                return _myRule;
            }
            set
            {
                SetProperty(ref _myRule, value, () => MyRule);
            }
        }

        public override bool IsValid
        {
            get
            {
                return true;
            }
        }

        private bool _onlyDesktop = true;
        public bool OnlyDesktop
        {
            get
            {
                return _onlyDesktop;
            }
            set
            {
                SetProperty(ref _onlyDesktop, value, () => OnlyDesktop);
            }
        }


        /// <summary>
        /// The shortcut file name is this name plus ".lnk".
        /// </summary>
        public string LinkName
        {
            get
            {
                return MyRule.Name;
            }
        }

        public override void Execute(FileOperationViewModel operation)
        {
            try
            {

                var myDirectory = Path.GetDirectoryName(operation.StartingPath);
                // Exact, case-sensitive string comparison with the desktop path, so a different
                // case or a trailing separator counts as another folder.
                if(OnlyDesktop && myDirectory != System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop))
                {
                    return;
                }
                

                // One shortcut is attempted per CBFileAction, but all share the same path, so only
                // the first creates a file and the rest find it existing.
                foreach (var ruleAction in MyRule.Actions)
                {
                    if (ruleAction is CBFileAction)
                    {
                        var targetPath = Path.Combine(myDirectory, LinkName + ".lnk");
                        var fi = new FileInfo(targetPath);
                        if (!fi.Exists)
                        {
                            // The shortcut targets the copy or move action's folder.
                            FileHelper.CreateShortcut(targetPath, ruleAction.ActionString);
                            operation.AddUndo(new UndoDeleteTarget(fi));
                        }

                    }
                }
            }
            catch (Exception e)
            {
                AbstractApplication.Log?.Error(e);
                operation.Exceptions.Add(e);
            }
        }
    }
}
