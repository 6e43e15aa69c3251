/*
 * Stores user and project settings as typed properties backed by a ProjectSettingsXml object that
 * is read from and written to an XML file with XmlSerializer. Each settings object has a type
 * string and an optional parent. The static Open methods build these chains, such as Production
 * over Designer over the application-wide settings, or a multi-project parent over Designer
 * settings with one child per stored project. Load sets the file path and xml, Save and SaveAs
 * write them back, and Reset deletes the file and reloads it only for production types. A
 * hasChanges flag is raised by SetDirty and SavePermissions and cleared by Load and Save.
 */
using System;
using System.Linq;
using System.IO;
using System.Drawing;

using Common;

namespace TELLENOR
{
    public class ProjectSettings
    {

        /// <summary>
        /// One of the strings matched in Open, or "Global". It decides productionMode and therefore
        /// whether Reset has any effect.
        /// </summary>
        private string type;
        /// <summary>
        /// Null for the global settings and for a child opened through OpenSingleProject; exposed
        /// through Parent.
        /// </summary>
        private ProjectSettings parent;
        /// <summary>
        /// Null until Load or SaveAs sets it; Save refuses to run while it is null or empty.
        /// </summary>
        private string filePath;

        private bool productionMode; // true if type is "Production" or one of the multi-project production types ("Production_MultiProject_Parent", "Production_MultiProject_Child")
        
        // Xml serializer will recreate this class
        private ProjectSettingsXml xml;

        /// <summary>
        /// Load replaces this object as a whole, so anyone holding an earlier reference keeps the
        /// old data.
        /// </summary>
        public ProjectSettingsXml Xml { get { return this.xml; } }

        // properties with initial values (values that will be used if nothing provided in the .xml file)
        public ProjectProperty<string[]> ColumnsOrder;
        public ProjectProperty<bool> AllowChangeColumnOrder;

        public ProjectProperty<bool> AllowWebCam;
        public ProjectProperty<bool> AllowTwain;

        public ProjectProperty<string> F6CameraDefaultAction;
        
        public ProjectProperty<bool> AllowChangeImportSettings;

        public ProjectProperty<Point> PreviewWindowLocation;
        public ProjectProperty<bool> PreviewWindowIsVisible;
        public ProjectProperty<double> PreviewWindowZoom;
        public ProjectProperty<string> PreviewWindowOrientation;
        public ProjectProperty<string> PreviewWindowMode;
        public ProjectProperty<bool> PreviewWindowMagneticStripeIsVisible;

        public ProjectProperty<bool> ViewImageWindowIsVisible;
        public ProjectProperty<Point> ViewImageWindowLocation;
        public ProjectProperty<Size> ViewImageWindowSize;
        public ProjectProperty<double> ViewImageWindowCropRatio; 
        public ProjectProperty<Rectangle> ViewImageWindowCropRectangle;
        public ProjectProperty<bool> ViewImageWindowSaveSize;
        public ProjectProperty<bool> ViewImageWindowIsImageAdjustingDetailsVisible;

        public ProjectProperty<bool> DefaultPrintActionIsFastPrint;
        public ProjectProperty<bool> DefaultTwainActionIsFastTwain;
        public ProjectProperty<bool> DefaultExportActionIsQuickExport;
        public ProjectProperty<bool?> EnableMSAccessOptimization;
        public ProjectProperty<bool?> ExportPictures; // for MDS
        public ProjectProperty<bool?> UpdateExportField; // for MDS

        public ProjectProperty<string> WorkspaceDirectory;

        public ProjectProperty<bool?> AutoOpenLastProject;

        public ProjectProperty<LogonWays?> LoginMode;
        public ProjectProperty<bool> AutoLogin;

        public ProjectProperty<string> ImportDirectory;
        public ProjectProperty<string> ExportDirectory;
        public ProjectProperty<string> ImagesDirectory;

        public ProjectProperty<string> ExportFileName;

        public ProjectProperty<string> DefaultPrinter;
        public ProjectProperty<int> SpoolEmptyTimeout;

        public ProjectProperty<bool> EnableImageCompression;
        public ProjectProperty<int> ImageCompressionRatio;

        public ProjectProperty<Common.Enums.PrintImageOptions> NoImagePrintAction;

        public ProjectProperty<PrintJobMode> PrintJobMode;
        public ProjectProperty<bool> ShowPrintStatusWindowOnPrinting;

        public ProjectProperty<Point> PrintStatusWindowLocation;
        public ProjectProperty<bool> PrintStatusWindowIsVisible;
        public ProjectProperty<bool> PrintSummaryWindowIsVisible;

        public ProjectProperty<int?> DesignerToolboxSize;
        public ProjectProperty<int?> DesignerPropertiesWindowSize;

        public ProjectProperty<string> FieldConfirmationErrorMessage;

        /// <summary>
        /// Only sets up initial values and an empty xml; no file is read until Load is called,
        /// which the static Open methods do right after construction.
        /// </summary>
        protected ProjectSettings(string type, ProjectSettings parent)
        {

            this.type = type;
            this.parent = parent;
            this.filePath = null;
            // Only these three types let Reset delete and reload the file; Designer, Global and
            // Production_ServerMode settings are left untouched by Reset.
            this.productionMode = type == "Production" || type == "Production_MultiProject_Parent" || type == "Production_MultiProject_Child";

            // Starts with an empty xml so the properties have backing data even when Load is never
            // called, as with NewDesigner.
            this.xml = new ProjectSettingsXml();

            this.hasChanges = false;

            // set initial values
            this.ColumnsOrder = new ProjectProperty<string[]>(this, "ColumnsOrder", null);
            // Every name string in this constructor is spelled exactly like a ProjectSettingsXml
            // property, for example AllowChangeColumnOrder, so the two are kept in step when
            // renaming.
            this.AllowChangeColumnOrder = new ProjectProperty<bool>(this, "AllowChangeColumnOrder", true, null, null, false, true);

            this.AllowChangeImportSettings = new ProjectProperty<bool>(this, "AllowChangeImportSettings", false);

            this.PreviewWindowLocation = new ProjectProperty<Point>(this, "PreviewWindowLocation");
            this.PreviewWindowIsVisible = new ProjectProperty<bool>(this, "PreviewWindowIsVisible", false);
            this.PreviewWindowZoom = new ProjectProperty<double>(this, "PreviewWindowZoom", 1);
            this.PreviewWindowOrientation = new ProjectProperty<string>(this, "PreviewWindowOrientation", "Horizontal");
            this.PreviewWindowMode = new ProjectProperty<string>(this, "PreviewWindowMode", "ShowFront");
            this.PreviewWindowMagneticStripeIsVisible = new ProjectProperty<bool>(this, "PreviewWindowMagneticStripeIsVisible", false);

            this.ViewImageWindowIsVisible = new ProjectProperty<bool>(this, "ViewImageWindowIsVisible", false);
            this.ViewImageWindowLocation = new ProjectProperty<Point>(this, "ViewImageWindowLocation");
            this.ViewImageWindowSize = new ProjectProperty<Size>(this, "ViewImageWindowSize");
            this.ViewImageWindowCropRatio = new ProjectProperty<double>(this, "ViewImageWindowCropRatio", 0.0);
            this.ViewImageWindowCropRectangle = new ProjectProperty<Rectangle>(this, "ViewImageWindowCropRectangle");
            this.ViewImageWindowSaveSize = new ProjectProperty<bool>(this, "ViewImageWindowSaveSize", false);
            this.ViewImageWindowIsImageAdjustingDetailsVisible = new ProjectProperty<bool>(this, "ViewImageWindowIsImageAdjustingDetailsVisible", false);

            this.DefaultPrintActionIsFastPrint = new ProjectProperty<bool>(this, "DefaultPrintActionIsFastPrint", false);
            this.DefaultTwainActionIsFastTwain = new ProjectProperty<bool>(this, "DefaultTwainActionIsFastTwain", false);
            this.DefaultExportActionIsQuickExport = new ProjectProperty<bool>(this, "DefaultExportActionIsQuickExport", false);
            this.EnableMSAccessOptimization = new ProjectProperty<bool?>(this, "EnableMSAccessOptimization", null, null, null, true, true);
            this.ExportPictures = new ProjectProperty<bool?>(this, "ExportPictures", false, null, null, false, true);
            this.UpdateExportField = new ProjectProperty<bool?>(this, "UpdateExportField", false, null, null, false, true);

            this.WorkspaceDirectory = new ProjectProperty<string>(this, "WorkspaceDirectory", null);

            this.AutoOpenLastProject = new ProjectProperty<bool?>(this, "AutoOpenLastProject", null);

            this.LoginMode = new ProjectProperty<LogonWays?>(this, "LoginMode", null);
            this.AutoLogin = new ProjectProperty<bool>(this, "AutoLogin", false);

            this.ImportDirectory = new ProjectProperty<string>(this, "ImportDirectory", null, null, null, false, true);
            this.ExportDirectory = new ProjectProperty<string>(this, "ExportDirectory", null, null, null, false, true);
            this.ImagesDirectory = new ProjectProperty<string>(this, "ImagesDirectory", null, null, null, false, true);

            this.ExportFileName = new ProjectProperty<string>(this, "ExportFileName", null, null, null, false, true);

            this.DefaultPrinter = new ProjectProperty<string>(this, "DefaultPrinter", null);
            this.SpoolEmptyTimeout = new ProjectProperty<int>(this, "SpoolEmptyTimeout", 60);

            this.EnableImageCompression = new ProjectProperty<bool>(this, "EnableImageCompression", false);
            this.ImageCompressionRatio = new ProjectProperty<int>(this, "ImageCompressionRatio", 1);

            this.NoImagePrintAction = new ProjectProperty<Common.Enums.PrintImageOptions>(this, "NoImagePrintAction", Common.Enums.PrintImageOptions.PrintFromSource);
            
            this.PrintJobMode = new ProjectProperty<PrintJobMode>(this, "PrintJobMode", TELLENOR.PrintJobMode.ByOperatingSystem);
            this.ShowPrintStatusWindowOnPrinting = new ProjectProperty<bool>(this, "ShowPrintStatusWindowOnPrinting", true);
            this.PrintStatusWindowLocation = new ProjectProperty<Point>(this, "PrintStatusWindowLocation");
            this.PrintStatusWindowIsVisible = new ProjectProperty<bool>(this, "PrintStatusWindowIsVisible", false);
            this.PrintSummaryWindowIsVisible = new ProjectProperty<bool>(this, "PrintSummaryWindowIsVisible", false);

            this.AllowTwain = new ProjectProperty<bool>(this, "AllowTwain", true);
            this.AllowWebCam = new ProjectProperty<bool>(this, "AllowWebCam", true);
            this.F6CameraDefaultAction = new ProjectProperty<string>(this, "F6CameraDefaultAction", "Twain");

            this.DesignerToolboxSize = new ProjectProperty<int?>(this, "DesignerToolboxSize");
            this.DesignerPropertiesWindowSize = new ProjectProperty<int?>(this, "DesignerPropertiesWindowSize");

            this.FieldConfirmationErrorMessage = new ProjectProperty<string>(this, "FieldConfirmationErrorMessage");
        }

        public ProjectSettings(string type, ProjectSettings parent, ProjectSettingsXml xml)
            : this(type, parent)
        {

            // The chained constructor has already set initial values; its empty xml is now
            // replaced by the caller's object. Load is not called, so filePath stays null and Save
            // throws unless SaveAs is used first.
            this.xml = xml; // beware! if we support ReRead the parent will no longer have a reference to xml
        }

        public static string GetGlobalSettingsFilePath()
        {

            // Resolves the hosting application from the dependency container on every call and
            // lets it map the bare file name to a full path.
            var hostingApp = ComputerGuard.Common.DIContainer.Instance.Resolve<ComputerGuard.Common.IHostingApp>();

            return hostingApp.MapPath("Globals.xml");
        }

        /// <summary>
        /// Places the settings beside the project with the extension swapped, e.g.
        /// D:\Jobs\Badge.prj gives D:\Jobs\Badge.xml.
        /// </summary>
        public static string GetDesingerSettingsFilePath(string projectFilePath)
        {

            string filename = System.IO.Path.GetFileNameWithoutExtension(projectFilePath);

            string dir = System.IO.Path.GetDirectoryName(projectFilePath);

            return System.IO.Path.Combine(dir, filename + ".xml");
        }

        /// <summary>
        /// Example: project D:\Jobs\Badge.prj gives
        /// &lt;ApplicationData&gt;\ComputerGuard\CardProduction\Badge.xml, so production settings
        /// live in the user's profile rather than beside the project.
        /// </summary>
        public static string GetProductionSettingsFilePath(string projectFilePath)
        {

            string filename = System.IO.Path.GetFileNameWithoutExtension(projectFilePath);

            // Combining with an empty first part returns the second part unchanged, so filename
            // stays e.g. Badge.xml.
            filename = System.IO.Path.Combine("", filename + ".xml");

            string dir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\ComputerGuard\\CardProduction";

            return System.IO.Path.Combine(dir, filename);
        }

        /// <summary>
        /// Loads the user settings. If the file exists, the values will be loaded from it, otherwise initial (default) values will be taken.
        /// </summary>
        /// <param name="filePath"></param>
        protected virtual void Load(string filePath)
        {

            // The path is stored even when the file is missing, so a later Save creates the file
            // at this location.
            this.filePath = filePath;

            if (File.Exists(this.filePath))
            {

                using (FileStream fs = new FileStream(this.filePath, FileMode.Open, FileAccess.Read))
                {

                    // Deserialization builds a new xml object; elements absent from the file keep
                    // what the ProjectSettingsXml constructor gave them.
                    this.xml = (ProjectSettingsXml)ProjectSettingsXml.Serializer.Deserialize(fs);
                }
            }
            else
            {

                // Any previous xml is discarded here too, so a Reset that deleted the file ends
                // with an empty one.
                this.xml = new ProjectSettingsXml();
            }

            // Name always follows the settings file name, e.g. ...\Badge.xml gives Badge, and
            // overwrites any Name stored in the file.
            this.xml.Name = GetProjectName(filePath);

            this.hasChanges = false;
        }

        public virtual void Save()
        {

            if (string.IsNullOrEmpty(this.filePath)) throw new Exception("Cannot save ProjectSettings since filePath is empty");

            // FileMode.Create below needs the directory to exist; it then replaces any existing
            // file's contents.
            Helpers.EnsureParentDirectoryExists(this.filePath);

            using (FileStream fs = new FileStream(this.filePath, FileMode.Create, FileAccess.Write))
            {

                ProjectSettingsXml.Serializer.Serialize(fs, this.xml);
            }

            this.hasChanges = false;
        }

        bool hasChanges;

        /// <summary>
        /// Reports edits since the last Load or Save; the flag is raised by SetDirty and
        /// SavePermissions.
        /// </summary>
        public bool HasChanges() { return hasChanges; }


        // this method will return -1 when column is not found
        public int GetColumnIndex(string columnName)
        {

            // Reads the stored array directly rather than through the ColumnsOrder property;
            // Array.IndexOf throws ArgumentNullException while no order has been stored.
            return Array.IndexOf(this.xml.ColumnsOrder, columnName);
        }

        public static string GetProjectName(string projectFilePath)
        {

            // Example: C:\Jobs\Badge.prj gives Badge; the directory and the last extension are
            // dropped.
            return Path.GetFileNameWithoutExtension(projectFilePath);
        }

        /// <summary>
        /// Resets all the user settings.
        /// </summary>
        public virtual void Reset(bool initPermissions)
        {

            // Only production types with a known path are reset. The file is deleted and the
            // virtual Load rebuilds an empty xml, which for a multi-project parent also clears its
            // children.
            if (this.productionMode && !string.IsNullOrEmpty(this.filePath))
            {

                if (File.Exists(this.filePath))
                {

                    File.Delete(this.filePath);
                }

                this.Load(this.filePath);
            }
        }

        /// <summary>
        /// Always reads the current xml, so after Load replaces it this returns the new import
        /// settings.
        /// </summary>
        public ImportSettingsXml ImportSettingsXml { get { return this.xml.ImportSettings; } }

        public void SavePermissions(Permission[] permissions)
        {
            // Each permission writes itself into these settings. The whole set is then marked
            // changed, whatever the permissions wrote.
            foreach (var p in permissions)
            {
                p.Save(this);
            }

            this.hasChanges = true;
        }

        public void InitPermissions(Permission[] permissions)
        {
            // Unlike SavePermissions, this leaves hasChanges as it was.
            foreach (var p in permissions)
            {
                p.Init(this);
            }
        }

        public static string GetImagesDirectory(ProjectSettings settings)
        {

            // The stored path is used only when it is non-empty and the directory exists at this
            // moment. Otherwise the directory part of the value returned by GetExeDirectory is
            // used.
            string dir = settings.ImagesDirectory.Get();

            // it is important to check if directory exists as we might list currently loaded project value in MRU list, if the user selected image directory in a different folder and then closed the project, the we would have corrupted image folder path here
            if (!string.IsNullOrEmpty(dir) && Directory.Exists(dir)) return dir;

            dir = Path.GetDirectoryName(ComputerGuard.Common.FileHelpers.GetExeDirectory());

            return dir;
        }

        public static string GetImportDirectory(ProjectSettings settings)
        {

            // Same rule as GetImagesDirectory, applied to the import path.
            string dir = settings.ImportDirectory.Get();

            // it is important to check if directory exists as we might list currently loaded project value in MRU list, if the user selected import directory in a different folder and then closed the project, the we would have corrupted import folder path here
            if (!string.IsNullOrEmpty(dir) && Directory.Exists(dir)) return dir;

            dir = Path.GetDirectoryName(ComputerGuard.Common.FileHelpers.GetExeDirectory());

            return dir;
        }

        public ProjectSettings Parent { get { return this.parent; } }

        public string Type { get { return this.type; } }

        internal void SetDirty()
        {

            // Internal, so only this assembly can mark the settings changed; Load and Save clear
            // the flag again.
            this.hasChanges = true;
        }

        public static ProjectSettings OpenGlobal()
        {

            string settingsFilePath = GetGlobalSettingsFilePath();

            // Global settings are created with no parent and read from the path the hosting
            // application maps.
            ProjectSettings s = new ProjectSettings("Global", null);

            s.Load(settingsFilePath);

            return s;
        }

        public static ProjectSettings Open(string filePath, string type)
        {

            // Dispatches on the type string, and each branch builds its own parent chain. Any
            // other string, including "Global", falls through to the exception.
            switch (type)
            {
                case "Designer":
                    return OpenDesigner(filePath);
                case "Production":
                    return OpenProduction(filePath);
                case "Production_MultiProject_Parent":
                    return OpenProductionMDS(filePath);
                case "Production_MultiProject_Child":
                    return OpenSingleProject(filePath);
                case "Production_ServerMode":
                    return OpenProductionServerMode(filePath);
            }

            throw new Exception("Unknown project settings type: " + type);
        }

        public static ProjectSettings OpenDesigner(string projectFilePath)
        {

            string settingsFilePath = GetDesingerSettingsFilePath(projectFilePath);

            // The parent is the application-wide settings from GlobalConfiguration, so designer
            // settings sit directly below them.
            ProjectSettings s = new ProjectSettings("Designer", GlobalConfiguration.Instance.Settings);

            s.Load(settingsFilePath);

            return s;
        }

        public static ProjectSettings OpenProduction(string projectFilePath)
        {

            string settingsFilePath = GetProductionSettingsFilePath(projectFilePath);

            // Opens and loads the designer settings first and uses them as parent, giving a
            // Production, Designer, global chain.
            ProjectSettings s = new ProjectSettings("Production", OpenDesigner(projectFilePath));

            s.Load(settingsFilePath);

            return s;
        }

        /// <summary>
        /// Builds the same designer settings as OpenDesigner; here they serve as parent of the
        /// multi-project settings.
        /// </summary>
        public static ProjectSettings OpenDesignerMDS(string projectFilePath)
        {

            string settingsFilePath = GetDesingerSettingsFilePath(projectFilePath);

            ProjectSettings s = new ProjectSettings("Designer", GlobalConfiguration.Instance.Settings);

            s.Load(settingsFilePath);

            return s;
        }

        public static MultiProjectSettings OpenProductionMDS(string projectFilePath)
        {

            string settingsFilePath = GetProductionSettingsFilePath(projectFilePath);

            // The subclass is constructed before Load, so the virtual call below runs
            // MultiProjectSettings.Load and fills its child list.
            MultiProjectSettings s = new MultiProjectSettings(OpenDesignerMDS(projectFilePath));

            s.Load(settingsFilePath);

            return s;
        }

        public static ProjectSettings OpenSingleProject(string projectFilePath)
        {

            string settingsFilePath = GetProductionSettingsFilePath(projectFilePath);

            // Opened as a standalone child with no parent and its own per-user production file,
            // unlike the children MultiProjectSettings builds, which hold the parent's xml
            // elements.
            ProjectSettings s = new ProjectSettings("Production_MultiProject_Child", null);

            s.Load(settingsFilePath);

            return s;
        }

        public static ProjectSettings OpenProductionServerMode(string projectFilePath)
        {

            var s = new ProjectSettings("Production_ServerMode", GlobalConfiguration.Instance.Settings);

            // Server mode reads Project.xml from the project's directory instead of a derived
            // name, e.g. D:\Jobs\Badge.prj gives D:\Jobs\Project.xml.
            string settingsFilePath = Path.Combine(Path.GetDirectoryName(projectFilePath), "Project.xml");

            s.Load(settingsFilePath);

            return s;
        }

        public static ProjectSettings NewDesigner()
        {

            // Not loaded, so filePath is null and the settings must go through SaveAs before Save
            // works.
            ProjectSettings s = new ProjectSettings("Designer", GlobalConfiguration.Instance.Settings);

            return s;
        }

        public void SaveAs(string filePath)
        {
            // The new path stays in effect, so later Save calls also write here.
            this.filePath = filePath;

            this.Save();
        }

        public string FilePath { get { return this.filePath; } }
    }

}
