/*
 * A fixed identity plus DeviceRef, which Shop matches against Device.ID to keep or drop outputs.
 */
using System;

namespace Model
{
    public interface Output
    {
        Guid ID { get; }
        Guid DeviceRef { get; set; }
    }
}
