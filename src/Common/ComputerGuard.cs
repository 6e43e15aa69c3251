using System;
using System.Collections.Generic;
using System.IO;

namespace ComputerGuard.Common
{
    /// <summary>
    /// Implemented by the application that hosts the library
    /// </summary>
    public interface IHostingApp
    {
        /// <summary>
        /// The full path of an application file, such as Globals.xml
        /// </summary>
        string MapPath(string path);
    }

    /// <summary>
    /// Holds the services that the library's caller hands in
    /// </summary>
    public class DIContainer
    {
        public static readonly DIContainer Instance = new DIContainer();

        Dictionary<Type, object> services = new Dictionary<Type, object>();

        public void Register<T>(T service)
        {
            services[typeof(T)] = service;
        }

        public T Resolve<T>()
        {
            object service;
            if (!services.TryGetValue(typeof(T), out service))
            {
                throw new InvalidOperationException("No " + typeof(T).Name + " was registered");
            }
            return (T)service;
        }
    }

    public static class ObjectHelpers
    {
        public static object Deserialize(string base64)
        {
            return global::Common.Enums.DesirializeObject(base64);
        }
    }

    public static class FileHelpers
    {
        /// <summary>
        /// The program's folder, with a trailing separator
        /// </summary>
        public static string GetExeDirectory()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            return dir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? dir : dir + Path.DirectorySeparatorChar;
        }
    }
}
