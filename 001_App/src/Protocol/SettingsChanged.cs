/*
 * A delegate for a settings change that passes the sender and a W.
 */
namespace App.Protocol
{
    public delegate void SettingsChanged(object sender, W stream);
}
