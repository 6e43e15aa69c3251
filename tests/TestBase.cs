using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Common;
using ComputerGuard.Common;
using TELLENOR;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TELLENOR.Tests
{
    /// <summary>
    /// The caller's part: an IHostingApp that keeps Globals.xml in a folder of this run
    /// </summary>
    class TestHost : IHostingApp
    {
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "tellenor-" + Guid.NewGuid().ToString("N"));

        public string MapPath(string path) { return Path.Combine(Folder, path); }
    }

    /// <summary>
    /// Each test gets its own folder and project names, and leaves no production settings behind
    /// </summary>
    public abstract class TestBase : IDisposable
    {
        static TestBase() { DIContainer.Instance.Register<IHostingApp>(new TestHost()); }

        protected readonly string Dir = Path.Combine(TestHost.Folder, Guid.NewGuid().ToString("N"));
        readonly List<string> projects = new List<string>();

        protected TestBase() { Directory.CreateDirectory(Dir); }

        /// <summary>
        /// A path for a new project file in this test's folder, named uniquely
        /// </summary>
        protected string NewProject(string extension, string name = "P")
        {
            string path = Path.Combine(Dir, name + Guid.NewGuid().ToString("N") + extension);
            projects.Add(path);
            return path;
        }

        public void Dispose()
        {
            foreach (string p in projects) File.Delete(ProjectSettings.GetProductionSettingsFilePath(p));
            Directory.Delete(Dir, true);
        }

        /// <summary>
        /// Removes one of the application's registry keys from the machine's and the user's hive
        /// </summary>
        protected static void DeleteRegistryKey(string key)
        {
            foreach (var root in new[] { Microsoft.Win32.Registry.LocalMachine, Microsoft.Win32.Registry.CurrentUser })
            {
                root.DeleteSubKeyTree(RegistrySettingsProvider.APPLICATION_KEY + "\\" + key, false);
            }
        }

        protected static string Base64(object value)
        {
            using (var ms = new MemoryStream())
            {
                new BinaryFormatter().Serialize(ms, value);
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        /// <summary>
        /// Writes a .cdp: images folder "images" and image column "ID", a DataSource, and a front
        /// panel with a WorkPanel and a Label (or a control of the given type), holding the given Tag
        /// </summary>
        protected static string WriteCdp(string path, string labelType = "DesignerControls.LabelControl", object tag = null)
        {
            var dsp = new DataSourceProperties();
            dsp.TBL_ImageProperties.Add(new DataSourceProperties.ImagePropertiesRow { DS_INIT_PATH = "images" });
            dsp.ImageColumnNames.Add(new DataSourceProperties.ImageColumnNamesRow { IS_CHECKED = false, COLUMN_NAME = "Name" });
            dsp.ImageColumnNames.Add(new DataSourceProperties.ImageColumnNamesRow { IS_CHECKED = true, COLUMN_NAME = "ID" });
            var conn = new ProjectConnectionSettings { ConnectionString = "cs-" + Path.GetFileName(path), ProviderName = "p", QueryStrings = new[] { "q" } };
            var panel = new PropertiesCollection();
            panel["SizeInPoints"] = new Size(243, 153);
            panel["LocationInPoints"] = new Point(0, 0);
            var label = new PropertiesCollection();
            label["SizeInPoints"] = new SizeF(100.5f, 20);
            label["LocationInPoints"] = new PointF(12, 10);
            if (tag != null) label["Tag"] = tag;
            File.WriteAllText(path, "<Project><Settings><DataSourceProperties>" + Base64(dsp) + "</DataSourceProperties></Settings>"
                + "<DataSource>" + Base64(conn) + "</DataSource><FrontPanel>"
                + "<Control type=\"DesignerControls.WorkPanel\"><Properties>" + Mix(Base64(panel)) + "</Properties></Control>"
                + "<Control type=\"" + labelType + "\"><Properties>" + Mix(Base64(label)) + "</Properties></Control>"
                + "</FrontPanel></Project>");
            return path;
        }

        static string Mix(string base64) { return new string(base64.Reverse().ToArray()); }
    }
}
