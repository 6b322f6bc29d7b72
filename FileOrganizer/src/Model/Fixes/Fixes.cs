/*
 * Repairs saved rules and extension lists after an upgrade, choosing the repairs from the version
 * number given to FixVersion and then saving the state once. Each repair walks the main window's
 * rules and their conditions or actions and edits them in place. Some repairs return early when a
 * marker string is already in FixesApplied. FixNewExtensions hands off to FixMiscCategory, which
 * also saves the state itself.
 */
using System.Collections.Generic;
using FileOrganizer.Helper;
using FileOrganizer.Model.Enums;
using FileOrganizer.ViewModel.ViewModels;
using FileOrganizer.ViewModel.ViewModels.Rules;
using FileOrganizer.ViewModel.ViewModels.Rules.Actions;
using FileOrganizer.ViewModel.ViewModels.Rules.Conditions;
using FileOrganizer.ViewModel.ViewModels.Rules.Helper;

namespace FileOrganizer.Model.Fixes
{
    public static class Fixes
    {
        /// <summary>
        /// The two ranges overlap: for 1.03 both blocks run, FixExtensions first; for 2.4 only the
        /// second block runs; above 2.4, say 2.5, nothing is repaired and the state is only saved.
        /// </summary>
        public static void FixVersion(MainWindowViewModel vm, double version)
        {
            if (version > 1.01 & version < 1.05)
            {
                FixExtensions(vm);
            }
            if (version <= 2.4)
            {
                FixNewExtensions(vm);
                FixOnlyFromDesktopShortcuts(vm);
            }
            vm.SaveState();
        }

        /// <summary>
        /// Sets OnlyDesktop on every shortcut action of the predefined rules and leaves user-made
        /// rules alone; it does nothing when the "SaveFixNewExtensions" marker is present.
        /// </summary>
        private static void FixOnlyFromDesktopShortcuts(MainWindowViewModel vm)
        {
            if (vm.FixesApplied.Contains("SaveFixNewExtensions"))
            {
                return;
            }

            foreach (var rule in vm.Rules)
            {
                if (rule.PredefinedLanvenexRule)
                {
                    foreach (var action in rule.Actions)
                    {
                        if (action is ShortcutAction)
                        {
                            (action as ShortcutAction).OnlyDesktop = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns at once when the "SaveFixNewExtensions" marker exists; otherwise it empties both
        /// the new and the ignored extension lists.
        /// </summary>
        private static void FixNewExtensions(MainWindowViewModel vm)
        {
            if (vm.FixesApplied.Contains("SaveFixNewExtensions"))
            {
                return;
            }

            vm.Extensions.NewExtensions.Clear();
            vm.Extensions.IgnoredExtensions.Clear();

            // After the clear, so the misc extensions it adds are offered.
            FixMiscCategory(vm);
        }

        /// <summary>
        /// Replaces each file-kind condition set to Misc with a file-type condition over the same
        /// extension names, then offers every built-in misc extension as new.
        /// </summary>
        private static void FixMiscCategory(MainWindowViewModel vm)
        {
            foreach (var rule in vm.Rules)
            {
                // Matches are collected first and removed in a second loop, because removing from
                // rule.Conditions while enumerating it would throw.
                List<CBFileKindCondition> conditionsToRemove = new List<CBFileKindCondition>();
                foreach (var condition in rule.Conditions)
                {
                    if (condition is CBFileKindCondition)
                    {
                        var con = condition as CBFileKindCondition;
                        if (con.SelectedIndex == (int) FileKind.Misc)
                        {
                            conditionsToRemove.Add(con);
                        }
                    }
                }

                foreach (CBFileKindCondition condition in conditionsToRemove)
                {
                    rule.Conditions.Remove(condition);
                    List<string> fileTypes = new List<string>();

                    foreach (var type in condition.SelectedFileExtensions)
                    {
                        fileTypes.Add(type.ExtensionName);
                    }

                    // Example: a Misc condition holding zip and iso becomes a FileTypeCondition
                    // over ["zip", "iso"], with "" and true as its other two arguments.
                    rule.Conditions.Add(new FileTypeCondition(fileTypes, "", true));
                }

            }

            foreach (var extension in FileExtensionHelper.MISCS)
            {
                vm.Extensions.NewExtensions.Add(new FileExtensionViewModel(extension));
            }

            vm.SaveState();
        }

        /// <summary>
        /// For each file-kind condition in a predefined rule, sets the kind from the rule's icon
        /// and reloads its file types, then records "SaveFixExtensionsExtended" so that later calls
        /// return at once.
        /// </summary>
        private static void FixExtensions(MainWindowViewModel vm)
        {
            if (vm.FixesApplied.Contains("SaveFixExtensionsExtended"))
            {
                return;
            }

            foreach (var rule in vm.Rules)
            {
                foreach (var condition in rule.Conditions)
                {
                    if (condition is CBFileKindCondition && rule.PredefinedLanvenexRule)
                    {
                        var con = condition as CBFileKindCondition;
                        // An icon outside these five leaves the index unchanged, but
                        // ResetFileTypes still runs.
                        switch (rule.Icon)
                        {
                            case IconType.Document:
                                con.SelectedIndex = (int) FileKind.Document;
                                break;
                            case IconType.Image:
                                con.SelectedIndex = (int) FileKind.Image;
                                break;
                            case IconType.Music:
                                con.SelectedIndex = (int) FileKind.Audio;
                                break;
                            case IconType.Video:
                                con.SelectedIndex = (int) FileKind.Video;
                                break;
                            case IconType.Misc:
                                con.SelectedIndex = (int) FileKind.Misc;
                                break;
                        }
                        con.ResetFileTypes();
                    }
                }
            }
            vm.FixesApplied.Add("SaveFixExtensionsExtended");
        }
    }
}
