/*
 * Holds one shared routed command that views refer to statically.
 */
using System.Windows.Input;

namespace FileOrganizer.ViewModel.Commands
{
    public class Commands
    {
        public static readonly RoutedCommand DetailPageCommand = new RoutedCommand();
    }
}
