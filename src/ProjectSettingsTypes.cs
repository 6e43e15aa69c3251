/*
 * Holds the string keys that name settings kinds, such as the ones ProjectReader passes to
 * ProjectSettings.Open.
 */
using log4net;
using System.Xml.Serialization;
using Common;

namespace TELLENOR
{
    public class ProjectSettingsTypes
    {
        public ProjectSettingsTypes()
        {
        }
        public const string Global = "Global";
        public const string Designer = "Designer";
        public const string Production = "Production";
        /// <summary>
        /// This holds the same string as Designer, so the two cannot be told apart by value.
        /// </summary>
        public const string Designer_MultiProject = "Designer";
        public const string Production_MultiProject_Parent = "Production_MultiProject_Parent";
        public const string Production_MultiProject_Child = "Production_MultiProject_Child";
        public const string Production_ServerMode = "Production_ServerMode";
    }
}
