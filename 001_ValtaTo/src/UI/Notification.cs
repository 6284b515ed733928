namespace ValtaTo.UI
{
    /// <summary>
    /// One error or warning line shown by WarningCtrl.
    /// </summary>
    public sealed class Notification
    {
        public Notification(Enums.NotificationStatus status, string message)
        {
            Status = status;
            Message = message;
        }

        public Enums.NotificationStatus Status { get; private set; }
        public string Message { get; private set; }
    }
}
