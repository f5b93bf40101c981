/*
 * Lists the device descriptions and types whose Description attribute strings ProxController
 * matches against attached FTDI devices.
 */
using System.ComponentModel;

namespace ProximityHandler
{
    public enum FTDI_DESCRIPTIONS
    {
        [Description("IR Proximity Sensor")]
        IR_Prox_Sensor
    }

    public enum FTDI_TYPES
    {
        [Description("FT_DEVICE_232R")]
        FT_DEVICE_232R
    }
}
