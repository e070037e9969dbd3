/*
 * An internal delegate that takes an object array and returns nothing.
 */
namespace App.Protocol
{
    internal delegate void DataHandler(object[] data);
}
