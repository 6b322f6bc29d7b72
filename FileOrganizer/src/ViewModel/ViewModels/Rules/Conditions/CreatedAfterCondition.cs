using System;
using MinoDor;

namespace FileOrganizer.ViewModel.ViewModels.Rules.Conditions
{
    /// <summary>
    /// Wird aktuell nicht unterstützt, da dies nicht von NTFS bereitgestellt wird.
    /// Runner müsste sich für jede Datei die Information von dieser holen, dies wäre sehr CPU/Festplatten intensiv.
    /// </summary>
    [Serializable]
    public class CreatedAfterCondition : ConditionViewModel
    {
        public string _validationIssuesText;

        public override string Description
        {
            get { return AbstractApplication.Language.GetTranslation("FileOrganizer.RuleView.Conditions.CreatedAfter.Description"); }
        }

        public override string ValidationIssuesText
        {
            get { return _validationIssuesText; }
            set { SetProperty(ref _validationIssuesText, value, "ValidationIssuesText"); }
        }

        /// <summary>
        /// Always invalid. Every read also sets the tooltip text as the validation message, which
        /// raises a property change.
        /// </summary>
        public override bool IsValid
        {
            get
            {
                ValidationIssuesText = AbstractApplication.Language.GetTranslation("FileOrganizer.RuleView.Conditions.CreatedAfter.Tooltip");
                return false;
            }
        }

        /// <summary>
        /// Never matches, so a rule that uses this condition never fires because of it.
        /// </summary>
        public override bool Matches(string filepath)
        {
            return false;
        }
    }
}
