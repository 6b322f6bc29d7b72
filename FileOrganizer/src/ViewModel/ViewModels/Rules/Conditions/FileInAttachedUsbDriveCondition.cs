/*
 * Keeps a condition type that can still be loaded but never takes effect. IsValid always reports
 * false and writes a fixed German notice into ValidationIssuesText. Matches always returns false.
 */
using System;
using System.Management;
using MinoDor;

namespace FileOrganizer.ViewModel.ViewModels.Rules.Conditions
{
    /// <summary>
    /// Will be obsolete
    /// </summary>
    [Serializable]
    public class FileInAttachedUsbDriveCondition : ConditionViewModel
    {
        /// <summary>
        /// Only stored and exposed for binding. Matching does not read it.
        /// </summary>
        private bool _includeSubdirectories;
        public string _validationIssuesText;

        public override string Description
        {
            get { return "Bedingung, dass sich die Datei in einem USB-Laufwerk befindet"; }
        }

        public bool IncludeSubdirectories
        {
            get { return _includeSubdirectories; }
            set { SetProperty(ref _includeSubdirectories, value, "IncludeSubdirectories"); }
        }

        public override string ValidationIssuesText
        {
            get { return _validationIssuesText; }
            set { SetProperty(ref _validationIssuesText, value, "ValidationIssuesText"); }
        }

        public override bool IsValid
        {
            get
            {
                // Each read of IsValid sets the notice again, which raises a change notice for
                // ValidationIssuesText on every call.
                ValidationIssuesText = "Diese Dateibedingung ist ungültig. Dies ist ein Relikt aus früheren Beta-Versionen. Bitte setzten Sie Einstellungen zurück.";
                return false;
            }
        }

        /// <summary>
        /// Always false, whatever the path or settings, so a rule using this condition matches no
        /// file through it.
        /// </summary>
        public override bool Matches(string filepath)
        {
            return false;
        }
    }
}
