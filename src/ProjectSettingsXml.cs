/*
 * A plain data object that XmlSerializer reads and writes as the on-disk form of one settings
 * object. Its nested Projects list holds the per-project entries of a multi-project file. The
 * constructor gives new and deserialized instances a non-null ImportSettings and Projects. Clone
 * copies a tree of these objects so that the copy's nested list and import settings can be changed
 * independently.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Xml.Serialization;

namespace TELLENOR
{
    [XmlTypeAttribute(TypeName = "ProjectUserSettingsXml")] // beware! We cannot change the entity name since .xml files are using it
    public class ProjectSettingsXml
    {

        public string Name { get; set; }
        public string[] ColumnsOrder { get; set; }

        public bool PreviewWindowIsVisible { get; set; }
        public Point PreviewWindowLocation { get; set; }
        
        /// <summary>
        /// Nullable members let a missing value be told apart from false or zero. Plain bool, Point
        /// and similar members always carry a value, their default when never set.
        /// </summary>
        public double? PreviewWindowZoom { get; set; }
        public string PreviewWindowOrientation { get; set; }
        public string PreviewWindowMode { get; set; }
        public bool PreviewWindowMagneticStripeIsVisible { set; get; }

        public bool ViewImageWindowIsVisible { get; set; }
        public Point ViewImageWindowLocation { get; set; }
        public Size ViewImageWindowSize { get; set; }
        public double ViewImageWindowCropRatio { get; set;}
        public Rectangle ViewImageWindowCropRectangle { get; set; }
        public bool ViewImageWindowSaveSize { get; set; }
        public bool ViewImageWindowIsImageAdjustingDetailsVisible { get; set; }

        public bool DefaultPrintActionIsFastPrint { get; set; }
        public bool DefaultExportActionIsQuickExport { get; set; }
        public bool DefaultTwainActionIsFastTwain { get; set; }

        public bool? EnableMSAccessOptimization { get; set; }

        public bool? ExportPictures { get; set; }
        public bool? UpdateExportField { get; set; }

        public ImportSettingsXml ImportSettings { get; set; }

        /// <summary>
        /// Each entry is the xml of one child ProjectSettings that MultiProjectSettings builds or
        /// adds.
        /// </summary>
        public List<ProjectSettingsXml> Projects { get; set; }

        public string WorkspaceDirectory { get; set; }

        public bool? AutoOpenLastProject { get; set; }

        public LogonWays? LoginMode { get; set; }
        public bool? AutoLogin { get; set; }

        public string ImportDirectory { get; set; }
        public string ExportDirectory { get; set; }
        public string ExportFileName { get; set; }
        public string ImagesDirectory { get; set; }

        public string F6CameraDefaultAction { get; set; }

        public bool? AllowTwain { get; set; }
        public bool? AllowWebCam { get; set; }

        public string DefaultPrinter { get; set; }

        public Common.Enums.PrintImageOptions NoImagePrintAction { get; set; }

        public PrintJobMode PrintJobMode { get; set; }
        public int? SpoolEmptyTimeout { get; set; }

        public bool EnableImageCompression { get; set; }
        public int? ImageCompressionRatio { get; set; }

        public bool? ShowPrintStatusWindowOnPrinting { get; set; }
        public Point PrintStatusWindowLocation { get; set; }
        public bool PrintStatusWindowIsVisible { get; set; }
        public bool PrintSummaryWindowIsVisible { get; set; }

        public bool? AllowChangeImportSettings { get; set; }
        public bool? AllowChangeColumnOrder { get; set; }

        public int? DesignerToolboxSize { get; set; }
        public int? DesignerPropertiesWindowSize { get; set; }

        public string FieldConfirmationErrorMessage { get; set; }

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor and runs it before reading
        /// elements, so a file lacking ImportSettings or Projects still yields non-null values.
        /// </summary>
        public ProjectSettingsXml()
        {
            this.ImportSettings = new ImportSettingsXml();
            this.Projects = new List<ProjectSettingsXml>();
        }

        public ProjectSettingsXml Clone()
        {

            // MemberwiseClone copies value members and shares references, so arrays such as
            // ColumnsOrder remain shared with the original; only the two members below are
            // replaced.
            var xml = (ProjectSettingsXml)this.MemberwiseClone();

            xml.ImportSettings = this.ImportSettings.Clone();

            // Each child entry is cloned recursively, so the clone shares no Projects entry with
            // the original.
            xml.Projects = new List<ProjectSettingsXml>();

            foreach (var p in this.Projects)
            {

                xml.Projects.Add(p.Clone());
            }

            return xml;
        }

        /// <summary>
        /// Created once and reused because building an XmlSerializer for a type is costly; Load and
        /// Save both use this instance.
        /// </summary>
        public static XmlSerializer Serializer = new XmlSerializer(typeof(ProjectSettingsXml));
    }
}
