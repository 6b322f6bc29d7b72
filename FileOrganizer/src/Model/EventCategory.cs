/*
 * Holds string constants that name event categories.
 */
namespace FileOrganizer.Model
{
	public static class EventCategory
	{
		public const string Application = "application";
		public const string USBDevice = "usbDevice";
	}
}
