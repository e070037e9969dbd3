namespace App.Usb
{
    public enum SessionState
    {
        /// <summary>
        /// Idle comes first, so it has the value 0 and is the default of any unset SessionState.
        /// </summary>
        Idle, Running, Completed, Failed, Stopped
    }
}
