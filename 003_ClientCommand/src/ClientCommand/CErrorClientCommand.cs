/*
 * Holds the error code constant NoError, set to zero, for the client command namespace.
 */
namespace ClientCommand
{
    class CErrorClientCommand
    {
        public const int NoError = 0;              
    }
}
