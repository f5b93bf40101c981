/*
 * Kinds of device, each tagged with DeviceAttributes; Shop.InitData chooses which output object to
 * create from this value.
 */
namespace Model
{
    public enum DeviceType
    {
        [DeviceAttributes("RGB", 3, true)]
        RGB = 0,
        [DeviceAttributes("White", 1, true)]
        White = 1,
        [DeviceAttributes("Proximity Sensor", 0, false)]
        ProxSensor = 2,
        [DeviceAttributes("QR Sensor", 0, false)]
        QRSensor = 3
    }
}
