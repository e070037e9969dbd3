/*
 * A delegate that takes only the sender, with no other data and no result.
 */
namespace App.Protocol
{
    public delegate void StatusCallback(object sender);
}
