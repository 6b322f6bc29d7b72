/*
 * Condition that can never be valid or match. Reading IsValid sets a fixed notice as the
 * validation text and returns false, and Matches returns false for every path, so a rule using it
 * selects no files. Its description is fixed text rather than a translation lookup.
 */
using MinoDor;
using System;

namespace FileOrganizer.ViewModel.ViewModels.Rules.Conditions
{
    [Serializable]
    public class CreatedBeforeCondition : ConditionViewModel
    {
        public override string Description
        {
            get
            {
                return "Bedingung wann die Datei spätestens erstellt worden sein darf";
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

        public override bool IsValid
        {
            get
            {
                // Each read of IsValid sets the notice through SetProperty, so the bound
                // validation text always shows it.
                ValidationIssuesText = "Diese Dateibedingung ist ungültig. Dies ist ein Relikt aus früheren Beta-Versionen. Bitte setzten Sie Einstellungen zurück."; 
                return false;
            }
        }

        public override bool Matches(string filepath)
        {
            return false;
        }
    }
}
