namespace SelsaRen.Manage.Shared.Enums
{
    /// <summary>
    /// Events a job notification is sent on.
    /// </summary>
    public enum NotifyEvents
    {
        Success,
        Error
    }
}
