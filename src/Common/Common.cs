using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using log4net;

namespace Common
{
    /// <summary>
    /// A getter that a ProjectProperty can be given in place of its stored value
    /// </summary>
    public delegate T Func<T>();

    /// <summary>
    /// The library's log
    /// </summary>
    public static class Logger
    {
        public static readonly ILog Instance = LogManager.GetLogger(typeof(Logger));
    }

    public static class Helpers
    {
        public static void EnsureParentDirectoryExists(string filePath)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath)));
        }

        /// <summary>
        /// The sequence itself, or an empty one for null
        /// </summary>
        public static IEnumerable<T> Wrap<T>(this IEnumerable<T> source)
        {
            return source ?? Enumerable.Empty<T>();
        }
    }

    public static class Enums
    {
        public enum PrintImageOptions
        {
            PrintFromSource
        }

        /// <summary>
        /// Reads back an object of a project file from the base64 text of its BinaryFormatter bytes
        /// </summary>
        public static object DesirializeObject(string base64)
        {
            using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(base64)))
            {
                return new BinaryFormatter { Binder = new ProjectFileBinder() }.Deserialize(ms);
            }
        }

        /// <summary>
        /// .cdp files keep a control's base64 properties text mixed by reversing its characters;
        /// reversing them again gives the base64 text back.
        /// </summary>
        public static string UnmixValue(string mixed)
        {
            char[] chars = mixed.ToCharArray();
            Array.Reverse(chars);
            return new string(chars);
        }
    }

    /// <summary>
    /// Lets BinaryFormatter build only what project files hold: the library's and System.Drawing's types,
    /// enums, mscorlib's strings and values, and the lists and dictionaries that carry them
    /// </summary>
    public sealed class ProjectFileBinder : SerializationBinder
    {
        static readonly Type[] Collections = { typeof(List<>), typeof(Dictionary<,>), EqualityComparer<string>.Default.GetType().GetGenericTypeDefinition() };

        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = Type.GetType(typeName + ", " + assemblyName, true);
            if (!Allowed(type))
            {
                throw new SerializationException("A project file may not hold a " + type.FullName);
            }
            return type;
        }

        static bool Allowed(Type type)
        {
            if (type.IsArray)
            {
                return Allowed(type.GetElementType());
            }
            if (type.IsGenericType && !type.GetGenericArguments().All(Allowed))
            {
                return false;
            }
            bool mscorlib = type.Assembly == typeof(object).Assembly;
            return type.IsEnum || type == typeof(string) || type == typeof(object)
                || (mscorlib && (type.IsValueType || (type.IsGenericType && Collections.Contains(type.GetGenericTypeDefinition()))))
                || type.Assembly == typeof(ProjectFileBinder).Assembly || type.Assembly == typeof(System.Drawing.Point).Assembly;
        }
    }

    /// <summary>
    /// How a project reaches its data source
    /// </summary>
    [Serializable]
    public class ProjectConnectionSettings
    {
        public string ConnectionString { get; set; }
        public string ProviderName { get; set; }
        public string[] QueryStrings { get; set; }
    }

    /// <summary>
    /// A project's data source metadata: where its images are and which column names them
    /// </summary>
    [Serializable]
    public class DataSourceProperties
    {
        public List<ImagePropertiesRow> TBL_ImageProperties = new List<ImagePropertiesRow>();
        public List<ImageColumnNamesRow> ImageColumnNames = new List<ImageColumnNamesRow>();

        [Serializable]
        public class ImagePropertiesRow
        {
            public string DS_INIT_PATH;
        }

        [Serializable]
        public class ImageColumnNamesRow
        {
            public bool IS_CHECKED;
            public string COLUMN_NAME;
        }
    }

    /// <summary>
    /// A control's properties by name
    /// </summary>
    [Serializable]
    public class PropertiesCollection
    {
        Dictionary<string, object> values = new Dictionary<string, object>();

        public string[] AllKeys { get { return values.Keys.ToArray(); } }

        public object this[string key]
        {
            get { return values[key]; }
            set { values[key] = value; }
        }
    }
}
