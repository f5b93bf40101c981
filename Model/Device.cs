using System;
using GalaSoft.MvvmLight;
using System.Runtime.Serialization;
using GalaSoft.MvvmLight.Command;
using System.Reflection;

namespace Model
{
    /// <summary>
    /// Declaration of a Device. A device contains common settings.
    /// </summary>
    [Serializable]
    public class Device : ObservableObject, ISerializable
    {
        /// <summary>
        /// Constructor depending on selected Device Type
        /// </summary>
        /// <param name="_type"></param>
        public Device(DeviceType _type)
        {
            // This constructor and deserialization are the only places the type is set. Type has
            // no setter, so a device's type is fixed once it is created.
            type = _type;
        }
        /// <summary>
        /// Constructor depending on serialization
        /// </summary>
        /// <param name="info"></param>
        /// <param name="ctxt"></param>
        public Device(SerializationInfo info, StreamingContext ctxt)
        {
            // Field initialisers apply first, so a missing Type entry leaves DeviceType.White, a
            // missing Universe leaves 1 and a missing DmxAddress leaves -1.
            foreach (SerializationEntry entry in info)
            {
                switch (entry.Name)
                {
                    case "ID":
                        id = (Guid)entry.Value;
                        break;
                    case "Name":
                        name = (string)entry.Value;
                        break;
                    case "DmxAddress":
                        dmxAddress = (int)entry.Value;
                        break;
                    case "Universe":
                        // Read straight into the field, so the Universe setter's coercion of zero
                        // is not applied here.
                        universe = (byte)entry.Value;
                        break;
                    case "Type":
                        type = (DeviceType)entry.Value;
                        break;
                    case "Serial":
                        serial = (string)entry.Value;
                        break;
                    case "Enabled":
                        enabled = (bool)entry.Value;
                        break;
                }
            }
        }

        private Guid id = Guid.NewGuid();

        private bool enabled = true;

        private string name = "New Device";
        private DeviceType type = DeviceType.White;

        private byte universe = 1;
        /// <summary>
        /// -1 marks a device without a DMX address. The setter accepts any int unchanged.
        /// </summary>
        private int dmxAddress = -1;

        private string serial = string.Empty;
        /// <summary>
        /// Identifying is runtime state only. GetObjectData does not store it, so a loaded device
        /// starts with false.
        /// </summary>
        private bool identifying = false;

        /// <summary>
        /// Unique GUID of this device. It's fixed and will be created on initialization.
        /// </summary>
        public Guid ID { get { return id; } }

        /// <summary>
        /// Defaults to true and is saved and restored with the device.
        /// </summary>
        public bool Enabled
        { 
            get { return enabled; }
            set
            {
                enabled = value;
                RaisePropertyChanged("Enabled");
            }
        }

        /// <summary>
        /// Name of this device.
        /// </summary>
        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                RaisePropertyChanged("Name");
            }
        }

        /// <summary>
        /// A device typ will be defined in the constructor.
        /// </summary>
        public DeviceType Type { get { return type; } }

        /// <summary>
        /// Specifies the universe on the device network
        /// </summary>
        public byte Universe
        {
            get { return universe; }
            set
            {
                // A universe of 0 is coerced to 1, so values set through this property stay in
                // 1..255.
                if(value > 0)
                {
                    universe = value;
                }
                else
                {
                    universe = 1;
                }
                RaisePropertyChanged("Universe"); 
            }
        }

        /// <summary>
        /// The Starting DMX address of this device. -1 equals no DMX device!
        /// </summary>
        public int DmxAddress 
        {
            get { return dmxAddress; }
            set
            {
                dmxAddress = value;
                RaisePropertyChanged("DmxAddress");
            }
        }

        /// <summary>
        /// The number of DMX channels. 0 equals no DMX devicw!
        /// </summary>
        public int Channels
        {
            get
            {
                try
                {
                    // Type.GetType() is the DeviceType enum type. GetMember finds the enum member
                    // named by the current value so its DeviceAttributes can be read. A value with
                    // no named member, or a member without the attribute, falls through to 0. Any
                    // reflection exception is swallowed and also yields 0.
                    MemberInfo[] memInfo = Type.GetType().GetMember(Type.ToString());
                    if (memInfo != null && memInfo.Length > 0) { 
                        object[] attrs = memInfo[0].GetCustomAttributes(typeof(DeviceAttributes), false);
                        if (attrs != null && attrs.Length > 0)
                        {
                            return ((DeviceAttributes)attrs[0]).Channels;
                        }
                    }
                }
                catch (Exception) { }
                return 0;
            }
        }
        
        /// <summary>
        /// Name of this device (depnding on the device type).
        /// </summary>
        public string DeviceName
        {
            get
            {
                try
                {
                    // Same attribute lookup as Channels; returns an empty string when no attribute
                    // is found or the lookup throws.
                    MemberInfo[] memInfo = Type.GetType().GetMember(Type.ToString());
                    if (memInfo != null && memInfo.Length > 0)
                    {
                        object[] attrs = memInfo[0].GetCustomAttributes(typeof(DeviceAttributes), false);
                        if (attrs != null && attrs.Length > 0)
                        {
                            return ((DeviceAttributes)attrs[0]).Name;
                        }
                    }
                }
                catch (Exception) { }
                return string.Empty;
            }
        }
        
        /// <summary>
        /// True if device supports DMX.
        /// </summary>
        public bool HasDMX
        {
            get
            {
                try
                {
                    // Same attribute lookup as Channels; returns false when no attribute is found
                    // or the lookup throws.
                    MemberInfo[] memInfo = Type.GetType().GetMember(Type.ToString());
                    if (memInfo != null && memInfo.Length > 0)
                    {
                        object[] attrs = memInfo[0].GetCustomAttributes(typeof(DeviceAttributes), false);
                        if (attrs != null && attrs.Length > 0)
                        {
                            return ((DeviceAttributes)attrs[0]).HasDMX;
                        }
                    }
                }
                catch (Exception) { }
                return false;
            }
        }

        /// <summary>
        /// True if Hardware is indentifying itself by blinking led on hardware.
        /// </summary>
        public bool Identifying
        {
            get { return identifying; }
            set
            {
                identifying = value;
                RaisePropertyChanged("Identifying"); 
            }
        }

        /// <summary>
        /// Serial number of this Device
        /// </summary>
        public string Serial
        {
            get { return serial; }
            set
            {
                serial = value;
                RaisePropertyChanged("Serial");
            }
        }
        
        /// <summary>
        /// Defines the serialization
        /// </summary>
        /// <param name="info"></param>
        /// <param name="ctxt"></param>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("ID", ID);
            info.AddValue("Name", Name);
            info.AddValue("Universe", Universe);
            info.AddValue("DmxAddress", DmxAddress);
            info.AddValue("Type", Type);
            info.AddValue("Serial", Serial);
            info.AddValue("Enabled", Enabled);
        }
    }

    /// <summary>
    /// Device Attribute for each device.
    /// </summary>
    public class DeviceAttributes : System.Attribute
    {
        /// <summary>
        /// Constructor of an attribute.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="channels"></param>
        /// <param name="dmx"></param>
        public DeviceAttributes(string name, int channels, bool dmx)
        {
            // These values sit on DeviceType members and are read back through Device's Channels,
            // DeviceName and HasDMX properties.
            Channels = channels;
            Name = name;
            HasDMX = dmx;
        }
        /// <summary>
        /// Count of channels.
        /// </summary>
        public int Channels { get; set; }
        /// <summary>
        /// True of device supports DMX.
        /// </summary>
        public bool HasDMX { get; set; }
        /// <summary>
        /// Name of device.
        /// </summary>
        public string Name { get; set; }
    }
}
