/*
 * Lets subscribers learn whether slider updates are blocked; raising with no subscribers does
 * nothing, and the sender is this helper.
 */
namespace FileOrganizer.Helper
{
    public class SmoothSliderHelper
    {
        public delegate void SliderUpdateEvent(object sender, bool isBlocked);
        public event SliderUpdateEvent updateEvent;

        public void OnRaiseUpdateEvent(bool isBlocked)
        {
            if (updateEvent != null)
            {
                updateEvent(this, isBlocked);
            }
        }
    }
}
