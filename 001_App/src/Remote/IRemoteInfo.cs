/*
 * Exposes one untyped Current value as a get-only object.
 */
namespace App.Remote
{
    public interface IRemoteInfo
    {
        object Current { get; }
    }
}
