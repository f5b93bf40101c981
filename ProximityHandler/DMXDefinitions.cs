/*
 * Holds one static integer, default zero, that ProxController compares device handles against.
 */
namespace ProximityHandler
{
    class DMXDefinitions
    {
        public static int HANDLE_READY;

        public DMXDefinitions()
        {
        }
    }
}
