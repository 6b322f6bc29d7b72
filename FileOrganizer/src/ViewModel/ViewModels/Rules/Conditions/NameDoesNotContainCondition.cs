/*
 * Condition that matches files whose name does not contain ConditionString, ignoring case. A blank
 * ConditionString makes it invalid and selects the general description; otherwise the text is
 * formatted into the description. Setting ConditionString through this type also saves the main
 * window state.
 */
using MinoDor;
using System;
using System.IO;

namespace FileOrganizer.ViewModel.ViewModels.Rules.Conditions
{
    [Serializable]
    public class NameDoesNotContainCondition : ConditionViewModel
    {
        public override string Description
        {
            get
            {
                if (string.IsNullOrWhiteSpace(ConditionString))
                {
                    return AbstractApplication.Language.GetTranslation("FileOrganizer.Vms.Rules.Conditions.NameNotContainsDescription");
                }
                else
                {
                    return string.Format(AbstractApplication.Language.GetTranslation("FileOrganizer.Vms.Rules.Conditions.NameNotContainsDescriptionFormat"), ConditionString);
                }
            }
        }

        public override bool IsValid
        {
            get
            {
                if (string.IsNullOrWhiteSpace(ConditionString))
                {
                    ValidationIssuesText = AbstractApplication.Language.GetTranslation("FileOrganizer.Vms.Rules.Conditions.NameNotContainsValidation");
                    return false;
                }
                return true;
            }
        }

        public override string ValidationIssuesText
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
        public string _validationIssuesText;

        public override bool Matches(string filepath)
        {
            // A blank path never matches.
            if (string.IsNullOrWhiteSpace(filepath))
            {
                return false;
            }
            // Only the file name is tested, not its folders. Example: with "draft",
            // "My_Draft.docx" contains it and does not match, while "C:\draft\x.log" matches
            // because "x.log" does not contain it.
            if (Path.GetFileName(filepath).ToLowerInvariant().Contains(ConditionString.ToLowerInvariant()))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The `new` modifier hides the base property, so only assignments made through this type
        /// trigger SaveState; code using the base type sets the value without saving.
        /// </summary>
        new public string ConditionString
        {
            get { return base.ConditionString; }
            set
            {
                base.ConditionString = value;
                VMContainer.Get<MainWindowViewModel>().SaveState();
            }
        }
    }
}
