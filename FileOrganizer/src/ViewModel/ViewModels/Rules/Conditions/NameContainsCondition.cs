/*
 * Matches files whose name contains a given text, ignoring case. The directory part of the path is
 * not searched. The text lives in ConditionString. This class hides the base property so that a
 * change made through this type also calls SaveState on the main window view model. The condition
 * is valid only when the text is not blank. Description shows the text inside a translated format
 * once one is set.
 */
using System;
using System.IO;
using System.Linq.Expressions;
using AlbeLix.Observables;
using MinoDor;

namespace FileOrganizer.ViewModel.ViewModels.Rules.Conditions
{
    [Serializable]
    public class NameContainsCondition : ConditionViewModel
    {
        public string _validationIssuesText;

        public override string Description
        {
            get
            {
                // With no text yet, the plain translated description is shown instead of the
                // formatted one.
                if (string.IsNullOrWhiteSpace(ConditionString))
                {
                    return AbstractApplication.Language.GetTranslation("FileOrganizer.Vms.Rules.Conditions.NameContainsDescription");
                }
                return string.Format(AbstractApplication.Language.GetTranslation("FileOrganizer.Vms.Rules.Conditions.NameContainsDescriptionFormat"), ConditionString);
            }
        }

        public override bool IsValid
        {
            get
            {
                // A blank text makes the condition invalid and sets the translated notice.
                if (string.IsNullOrWhiteSpace(ConditionString))
                {
                    ValidationIssuesText = AbstractApplication.Language.GetTranslation("FileOrganizer.Vms.Rules.Conditions.NameContainsValidation");
                    return false;
                }
                return true;
            }
        }

        public override string ValidationIssuesText
        {
            get { return _validationIssuesText; }
            set { SetProperty(ref _validationIssuesText, value, "ValidationIssuesText"); }
        }

        public override bool Matches(string filepath)
        {
            // Only the file name is searched. Example: "Invoice" matches
            // "C:\Docs\2020_invoice.pdf" but not "C:\Invoice\a.pdf".
            if (!string.IsNullOrWhiteSpace(filepath) &&  Path.GetFileName(filepath).ToLowerInvariant().Contains(ConditionString.ToLowerInvariant()))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// This hides the base property rather than overriding it. The SaveState call only runs
        /// when the value is set through a NameContainsCondition reference, not through a
        /// ConditionViewModel reference.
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
