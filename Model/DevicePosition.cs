using GalaSoft.MvvmLight;
using System;
using System.Windows;
using System.Runtime.Serialization;
using GalaSoft.MvvmLight.Command;

namespace Model
{
    /// <summary>
    /// Declaration of the device Position on canvas.
    /// </summary>
    [Serializable]
    public class DevicePosition : ObservableObject, ISerializable
    {
        /// <summary>
        /// Constructor based on current Device and x,y Coordinates
        /// </summary>
        /// <param name="_ref"></param>
        /// <param name="_point"></param>
        public DevicePosition(Guid _ref, Point _point)
        {
            // Writes the fields directly, so construction raises no PropertyChanged.
            deviceRef = _ref;
            position = _point;
        }

        /// <summary>
        /// Constructor depending on Serialization
        /// </summary>
        /// <param name="info"></param>
        /// <param name="ctxt"></param>
        public DevicePosition(SerializationInfo info, StreamingContext ctxt)
        {
            // A missing "DeviceRef" leaves Guid.Empty, and a missing "Position" leaves the Point
            // default (0,0). Unknown names are ignored.
            foreach (SerializationEntry entry in info)
            {
                switch (entry.Name)
                {
                    case "DeviceRef":
                        deviceRef = (Guid)entry.Value;
                        break;
                    case "Position":
                        // Point is a value type stored boxed, so this cast unboxes a copy.
                        position = (Point)entry.Value;
                        break;
                }
            }
        }
        
        private Guid deviceRef;

        private Point position;

        /// <summary>
        /// Specifies the device Guid of this position.
        /// </summary>
        public Guid DeviceRef
        {
            get
            {
                return deviceRef;
            }
            set
            {
                deviceRef = value;
                RaisePropertyChanged("DeviceRef");
            }
        }

        /// <summary>
        /// Specifies the Position on 2-Dimensional surface. 
        /// </summary>
        public Point Position
        {
            get
            {
                return position;
            }
            set
            {
                position = value;
                RaisePropertyChanged("Position");
            }
        }

        /// <summary>
        /// Serializes this object
        /// </summary>
        /// <param name="info"></param>
        /// <param name="ctxt"></param>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            // These keys must match the names the deserialization constructor switches on. Their
            // order does not matter.
            info.AddValue("DeviceRef", DeviceRef);
            info.AddValue("Position", Position);
        }
    }
}
