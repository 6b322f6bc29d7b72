/*
 * Shows a brief notification for the processed file, using the operation's current Path as text
 * and ActionString as title. The notification has no title bar or close button and is handed to
 * the main window's notification manager with the value 3000. Errors are logged and added to the
 * operation.
 */
using MinoDor;
using AbNotification.ViewModel.ViewModels;
using System;

namespace FileOrganizer.ViewModel.ViewModels.Rules.Actions
{
    [Serializable]
    public class ShowMessageAction : ActionViewModel
    {
        public ShowMessageAction()
        {
            Priority = -100;
        }

        public override string Description
        {
            get
            {
                return AbstractApplication.Language.GetTranslation("FileOrganizer.Vms.Rules.Actions.ShowMessageDescription");
            }
        }

        public override bool IsValid
        {
            get
            {
                return true;
            }
        }

        public override void Execute(FileOperationViewModel operation)
        {
            try
            {
                var notificationViewModel = new NotificationViewModel();
                // Path can be null or the recycle bin folder constant after a delete action, and
                // the text then shows that.
                notificationViewModel.Text = operation.Path;
                notificationViewModel.Title = ActionString;
                notificationViewModel.IsTitlebarVisible = false;
                notificationViewModel.IsCloseButtonVisible = false;
                // Failures in the notification manager are caught below and recorded on the
                // operation.
                VMContainer.Get<MainWindowViewModel>().Manager.AddNotification(notificationViewModel, 3000);

            }
            catch (Exception e)
            {
                AbstractApplication.Log?.Error(e);
                operation.Exceptions.Add(e);
            }
        }

    }
}
