using Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using System.IO;






namespace TELLENOR
{
    /// <summary>
    /// A class that reads FargoUI Projects (.CDP / .MDS files) 
    /// </summary>
    public class ProjectReader
    {
       
        string filePath;

        bool loadCardsContent;

      
        Project project;
        ProjectSettings projectSettings;

        MultiDesignProject multiDesignProject;

        
        List<Card> cards;

        bool metadataLoaded;

        string imagesDirPath;

        string takeImageNameFromColumn;

        bool ignoreCardsFullPath;

        /// <summary>
        /// CTOR 
        /// </summary>
        public ProjectReader()
        {
            metadataLoaded = false;
        }

        /// <summary>
        /// Reads a project projects (.cdp, .mds) from file
        /// </summary>
        public Project Read(string filePath, bool loadCardsContent,bool ignoreCardsFullPath)
        {
            this.filePath = filePath;
   
            this.loadCardsContent = loadCardsContent;
        
            this.ignoreCardsFullPath = ignoreCardsFullPath;

            // Reset here so image metadata from the previous file read by this instance is not
            // carried over.
            metadataLoaded = false;
            imagesDirPath = null;
            takeImageNameFromColumn = null;

            string extension = System.IO.Path.GetExtension(filePath);
            // The comparison ignores case, so .CDP is accepted. A path with no extension gives an
            // empty string and throws below.
            if (extension.ToLower() == ".cdp")
            {
                ReadCDP();
            }
            else if (extension.ToLower() == ".mds")
            {
                ReadMDS();
            }
            else
            {
                throw new Exception("Unsupported project format: " + filePath);
            }

            // cards was filled by ReadCDP or ReadMDS, because the unsupported branch throws before
            // reaching this point.
            project = new Project(filePath, projectSettings, cards.ToArray(), multiDesignProject,imagesDirPath,takeImageNameFromColumn);
            return project;
        }



        /// <summary>
        /// Read project in MDS format (multi dedicated-cards project)
        /// </summary>
        private void ReadMDS()
        {
            projectSettings = ProjectSettings.Open(filePath, ProjectSettingsTypes.Production_MultiProject_Parent);

            

            multiDesignProject = new MultiDesignProject();
            multiDesignProject.Open(filePath);

            cards = new List<Card>();
            // Cards keep the order of multiDesignProject.Projects, so GetCard(0) is the first
            // mapped project.
            foreach (MappedProject mp in multiDesignProject.Projects)
            {
                
                Card card = new Card(mp.Name, mp.FilePath);
                cards.Add(card);

                string cardFile;
                // When set, only the card's file name is kept and looked up beside the .mds file.
                // For example, D:\prod\x.mds with card path C:\old\a.cdp reads D:\prod\a.cdp.
                if (ignoreCardsFullPath)
                {
                    //avoid LoadXml error "The path is not of a legal form"
                    cardFile = Path.Combine(Path.GetDirectoryName(filePath), Path.GetFileName(mp.FilePath));
                }
                else
                {
                    cardFile = mp.FilePath;
                }


                // Only the first card file supplies the image directory and image column. Later
                // cards find the metadata already loaded.
                ReadCDPContent(cardFile, card,loadCardsContent);

            }
        }
          
        /// <summary>
        /// Read a project in CDP format (single-card project)
        /// </summary>
        private void ReadCDP()
        {
            projectSettings = ProjectSettings.Open(filePath, ProjectSettingsTypes.Production);

            cards = new List<Card>();
            // The single card is named after the project file and reads from that same file.
            Card card = new Card(Project.GetCardName(filePath), filePath);
            cards.Add(card);
            ReadCDPContent(filePath, card, loadCardsContent);
        }

        /// <summary>
        /// Read content of CDP project file
        /// </summary>
        /// <param name="filePath">Path to the CDP project file</param>
        /// <param name="card">The card to read into</param>
        /// <param name="loadCardsContent">Whether to load card content (used to reduce load time when there are many CDP files)</param>
        private void ReadCDPContent(string filePath, Card card, bool loadCardsContent)
        {
            XmlDocument doc = new XmlDocument();
            // Throws on a missing file or malformed XML, because no exception is caught here.
            doc.Load(filePath);

            XmlElement root = doc.DocumentElement;
            if (root == null)
            {
                throw new Exception("Invalid project format: root element is missing");
            }

            //this method does nothing if metadata was loaded already
            LoadMetadata(root);

            //load the widgets on the front panel
            if (loadCardsContent)
            {
                // The leading // searches the whole document, so FrontPanel/Control elements at
                // any depth are loaded.
                CardPanel frontPanel = LoadCardPanel(root, "//FrontPanel/Control", CardPanelType.Front);

                card.AddPanel(frontPanel);
            }


        }

        /// <summary>
        /// Load the project metadata
        /// </summary>
        /// <param name="root">The root element of the project file</param>
        private void LoadMetadata(XmlElement root)
        {

            if (metadataLoaded)
            {
                //metadata loaded already
                return;
            }

            //will load metatda only once


            XmlNode settingsNode = root.SelectSingleNode("//Settings/DataSourceProperties");
            // Without a DataSourceProperties node, the image directory and column stay null, and
            // the metadata still counts as loaded.
            if (settingsNode != null)
            {
                Common.DataSourceProperties dsp = (Common.DataSourceProperties)ComputerGuard.Common.ObjectHelpers.Deserialize(settingsNode.InnerText);

                // Only the first image-properties row supplies the directory.
                if (dsp.TBL_ImageProperties.Count > 0)
                {
                    imagesDirPath = dsp.TBL_ImageProperties[0].DS_INIT_PATH;
                }



                foreach (var imageColumnNamesRow in dsp.ImageColumnNames)
                {
                    // The first checked column wins, and later checked columns are ignored.
                    if (imageColumnNamesRow.IS_CHECKED)
                    {
                        takeImageNameFromColumn = imageColumnNamesRow.COLUMN_NAME;
                        break;
                    }
                }
            }

            metadataLoaded = true;
           
        }

  


        /// <summary>
        /// Load a panel from project file, using specified xpath
        /// </summary>
        /// <param name="root">The project file root element</param>
        /// <param name="path">Xpath to the panel</param>
        /// <param name="panelType">The panel type</param>
        /// <returns></returns>
        private CardPanel LoadCardPanel(XmlElement root, string path, CardPanelType panelType)
        {
            CardPanel panel = new CardPanel(panelType);

            XmlNodeList nodes = root.SelectNodes(path);
            foreach (XmlNode node in nodes)
            {
                CardControl control = LoadControl(node);
                panel.AddControl(control);
            }

            return panel;
        }

        /// <summary>
        /// Load a control from project file
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private CardControl LoadControl(XmlNode node)
        {
            // A control node without a type attribute throws NullReferenceException here.
            string typeAttrValue = node.Attributes["type"].InnerText;

            CardControlType type = ParseControlType(typeAttrValue);
            CardControl control = new CardControl(type);

            XmlNode propsNode = node.SelectSingleNode("Properties");
            if (propsNode != null)
            {
                // Whitespace around the encoded text in the element is trimmed before unmixing and
                // decoding.
                PropertiesCollection propsCollection = DeserializePropertiesCollection(propsNode.InnerText.Trim());
                foreach (string key in propsCollection.AllKeys)
                {
                    object value = propsCollection[key];
                    // SetProperty overwrites, so a key written twice keeps the value set last.
                    control.SetProperty(key, value);
                }
            }

            return control;
        }





        /// <summary>
        /// Parse a control type from a string
        /// </summary>
        /// <param name="controlTypeName"></param>
        /// <returns></returns>
        private CardControlType ParseControlType(string controlTypeName)
        {
            // Only these two control types are recognised. Any other type in the file aborts the
            // whole read.
            switch (controlTypeName)
            {
                case "DesignerControls.WorkPanel":
                    return CardControlType.CardPanel;
                case "DesignerControls.LabelControl":
                    return CardControlType.Label;
                default:
                    throw new Exception("Unknown control type: " + controlTypeName);
            }
        }


        /// <summary>
        /// Deserialize a properties collection stored in the project file
        /// </summary>
        /// <param name="props"></param>
        /// <returns></returns>
        private PropertiesCollection DeserializePropertiesCollection(string props)
        {
            // Unmixing comes first because the Base64 decode works on its output.
            string unmixed = Enums.UnmixValue(props);


            byte[] buff = Convert.FromBase64String(unmixed);
            using (MemoryStream ms = new MemoryStream(buff))
            {
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                // Type resolution during deserialization goes through ProjectFileBinder.
                bf.Binder = new ProjectFileBinder();
                // The cast throws InvalidCastException if the stream's root object is another
                // type.
                return (PropertiesCollection)bf.Deserialize(ms);
            }
        }




    }
}
