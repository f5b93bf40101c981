/*
 * Writes an object to a file with BinaryFormatter and reads it back. Failures are logged through
 * ErrorLog and reported as false or default(T) rather than thrown. Serialize first writes into a
 * hidden "Temp/" subfolder of path, then copies over the target and removes the temporary file.
 * DeSerialize reads the target directly, through a binder that limits which types may be created.
 * Paths are joined by plain concatenation, so path must end with a separator.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using LogHandler;

namespace BinaryHandler
{
    #region Binary Serializer

    /// <summary>
    /// Handles Serialization of Prefs
    /// </summary>
    public sealed class BinarySerializer
    {
        /// <summary>
        /// Marked volatile so a thread passing the unlocked null check sees a fully constructed
        /// instance.
        /// </summary>
        private static volatile BinarySerializer instance = null;
        private static object lockInstance = new object();

        /// <summary>
        /// The second null check inside the lock stops two threads that both saw null from each
        /// creating an instance.
        /// </summary>
        public static BinarySerializer Instance { get { if (instance == null) { lock (lockInstance) { if (instance == null) instance = new BinarySerializer(); } } return instance; } }

        /// <summary>
        /// Creates a Hidden Temp dir in a directory for saving files
        /// </summary>
        private void HandleDir(string Path)
        {
            try
            {
                // With "C:/Data/" this yields "C:/Data/Temp/", but with "C:/Data" it yields
                // "C:/DataTemp/".
                if (!Directory.Exists(Path + "Temp/"))
                {
                    DirectoryInfo di = Directory.CreateDirectory(Path + "Temp/");
                    // The hidden attribute is set only when the folder is created, so an existing
                    // folder keeps its attributes.
                    di.Attributes = FileAttributes.Hidden | FileAttributes.Directory;
                }
            }
            catch (Exception e)
            {
                // The error is not rethrown, so Serialize continues, and its File.Open fails if
                // the folder is missing.
                ErrorLog.Instance.Log("BinSerializer HandleDir: " + e, false);
            }
        }

        private BinarySerializer() { }

        public bool Serialize<T>(string path, string filename, T objectToSerialize)
        {
            FileStream stream = null;
            try
            {
                HandleDir(path);

                // FileMode.Create truncates any leftover temp file from an earlier failed save.
                stream = File.Open(path + "Temp/" + filename, FileMode.Create);
                BinaryFormatter bf = new BinaryFormatter();
                bf.Serialize(stream, objectToSerialize);
                // Closing before the copy flushes every byte and releases the file.
                stream.Close();

                // The target is overwritten only after the temp file was fully written, so a
                // failed write leaves the previous target intact.
                if (File.Exists(path + "Temp/" + filename))
                    File.Copy(path + "Temp/" + filename, path + filename, true);

                if (File.Exists(path + "Temp/" + filename) && File.Exists(path + filename))
                    File.Delete(path + "Temp/" + filename);

                return true;
            }
            catch (Exception e) { ErrorLog.Instance.Log("BinSerializer Save (" + typeof(T) + "): " + e, false); }
            // Reached only after an exception, where the stream may still be open.
            if (stream != null) { stream.Close(); }
            return false;
        }

        public T DeSerialize<T>(string path, string filename)
        {
            FileStream stream = null;

            try
            {
                // A missing file returns default(T) without logging anything.
                if (File.Exists(path + filename))
                {
                    stream = File.Open(path + filename, FileMode.Open);
                    BinaryFormatter bf = new BinaryFormatter() { Binder = new SetupBinder(typeof(T).Assembly) };
                    T deserialized = (T)bf.Deserialize(stream);
                    stream.Close();
                    return deserialized;
                }
            }
            catch (Exception e) { ErrorLog.Instance.Log("BinSerializer Load (" + typeof(T) + "): " + e, false); }
            if (stream != null) { stream.Close(); }
            return default(T);
        }

        /// <summary>
        /// Lets a file bring only the types of the assembly of what it is loaded as, and the framework types that those hold
        /// </summary>
        private sealed class SetupBinder : SerializationBinder
        {
            private static readonly Type[] frameworkTypes = { typeof(string), typeof(Guid), typeof(DateTime), typeof(TimeSpan), typeof(System.Collections.Generic.List<>), typeof(System.Collections.ObjectModel.ObservableCollection<>), typeof(System.Net.IPAddress), typeof(System.Windows.Point) };
            private readonly Assembly setupAssembly;

            public SetupBinder(Assembly setupAssembly) { this.setupAssembly = setupAssembly; }

            public override Type BindToType(string assemblyName, string typeName)
            {
                // Passing true makes an unresolvable name throw, and the outer catch logs it.
                Type type = Type.GetType(typeName + ", " + assemblyName, true);
                if (!Allowed(type))
                    throw new SerializationException("Type not allowed in a setup: " + type);
                return type;
            }

            private bool Allowed(Type type)
            {
                // Arrays are checked by element type, so int[][] reduces to int[] and then to int.
                if (type.IsArray)
                    return Allowed(type.GetElementType());
                // For List<Guid>, both List<> and Guid must pass.
                if (type.IsGenericType && !type.IsGenericTypeDefinition)
                    return Allowed(type.GetGenericTypeDefinition()) && type.GetGenericArguments().All(Allowed);
                // A nested type is accepted when the type that declares it is accepted.
                return type.Assembly == setupAssembly || type.IsPrimitive || type.IsEnum || frameworkTypes.Contains(type)
                    || (type.DeclaringType != null && Allowed(type.DeclaringType));
            }
        }
    }

    #endregion
}
