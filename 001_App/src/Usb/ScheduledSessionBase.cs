namespace App.Usb
{
    /// <summary>
    /// Base of the sessions a SessionHost runs, each on a thread of its own.
    /// </summary>
    public abstract class ScheduledSessionBase
    {
    }
}
