/*
 * Despite its interface-style name this is an enum of remote states, 0 to 16 plus 0xFF; its last
 * four members are short aliases of existing states.
 */
namespace App.Remote
{
    public enum IRemoteDevice : int
    {
        StateNone = 0, StateStarting = 1, StateConnecting = 2, StateConnected = 3, StateAuthenticating = 4, StateAuthenticated = 5, StateRequesting = 6, StateReceiving = 7, StateReceived = 8, StateSending = 9, StateSent = 10, StateVerifying = 11, StateSaving = 12,
        StateSaved = 13, StateClosing = 14, StateOk = 15, StateFailed = 16,
        StateUnknown = 0xFF,
        Idle = StateNone,
        Connecting = StateConnecting, Downloading = StateReceiving, Completed = StateOk,
    }
}
