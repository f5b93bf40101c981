/*
 * Holds the last used shop path and name as two strings and saves them through custom
 * ISerializable code that reads entries back by name.
 */
using GalaSoft.MvvmLight;
using System;
using System.Runtime.Serialization;

namespace Model
{
    [Serializable()]
    public class LastShopPath : ObservableObject, ISerializable
    {
        public LastShopPath()
        {

        }
        private string lastPath = string.Empty;
        /// <summary>
        /// The setters store the value without raising PropertyChanged.
        /// </summary>
        public string LastPath
        {
            get { return lastPath; }
            set { lastPath = value; }
        }

        private string lastName = string.Empty;
        public string LastName
        {
            get { return lastName; }
            set { lastName = value; }
        }

        /// <summary>
        /// Walks the stored entries by name and ignores unknown ones; a missing entry leaves its
        /// field at the initialiser value, an empty string, because initialisers run before this
        /// body.
        /// </summary>
        public LastShopPath(SerializationInfo info, StreamingContext ctxt)
        {
            SerializationInfoEnumerator enumerator = info.GetEnumerator();
            while (enumerator.MoveNext())
            {
                SerializationEntry entry = enumerator.Current;
                switch (entry.Name)
                {
                    case "LastPath":
                        this.lastPath = (string)entry.Value;
                        break;
                    case "LastName":
                        this.lastName = (string)entry.Value;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Writes the same two names that the deserialising constructor matches.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("LastPath", this.LastPath);
            info.AddValue("LastName", this.LastName);
        }
    }
}
