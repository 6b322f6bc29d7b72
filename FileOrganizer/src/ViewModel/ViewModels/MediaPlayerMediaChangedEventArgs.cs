/*
 * Declares a class with only an empty constructor, so instances carry no data.
 */
using FileOrganizer.Model;

namespace FileOrganizer.ViewModel.ViewModels
{
    class MediaPlayerMediaChangedEventArgs
    {
        public MediaPlayerMediaChangedEventArgs()
        {
        }
    }
}
