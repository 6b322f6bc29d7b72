/*
 * Holds one shared instance of each window command as a static read-only field, so every binding
 * that refers to these fields reuses the same command objects.
 */
using MinoDor.ViewModel.Commands;

using FileOrganizer.ViewModel.Commands;

namespace FileOrganizer.Helper
{
    public static class CommandHelper
    {
        public static readonly CloseApplicationCommand CloseApplication = new CloseApplicationCommand();
        public static readonly ShowApplicationCommand ShowApplication = new ShowApplicationCommand();
        public static readonly MinimizeApplicationCommand MinimzeApplication = new MinimizeApplicationCommand();
        public static readonly ToggleApplicationSizeCommand ToggleApplication = new ToggleApplicationSizeCommand();
    }


}
