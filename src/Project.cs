using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using log4net;
using System.IO;


namespace TELLENOR
{
    public class Project
    {
        string name;

        ProjectSettings projectSettings;

        string filePath;

        Card[] cards;

        MultiDesignProject multiDesignProject;

        string imagesDirPath;

        string takeImageNameFromColumn;

        /// <summary>
        /// CTOR
        /// </summary>
        /// <param name="filePath"></param>
        public Project(string filePath, ProjectSettings projectSettings, Card[] cards, MultiDesignProject multiDesignProject, string imagesDirPath, string takeImageNameFromColumn)
        {
            this.projectSettings = projectSettings;
            
            // The name is the file name without its extension, so C:\cards\Badge.cdp gives Badge.
            // A null path throws here.
            name = GetCardName(filePath);
            this.filePath = filePath;
           
            this.cards = cards;
            this.multiDesignProject = multiDesignProject;

            this.imagesDirPath = imagesDirPath;
            this.takeImageNameFromColumn = takeImageNameFromColumn;
        }

        /// <summary>
        /// Return the card at the specified index
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public Card GetCard(int index)
        {
            // No range check: an index outside 0 to cards.Length - 1 throws
            // IndexOutOfRangeException.
            return cards[index];
        }

        /// <summary>
        /// Find a card by name
        /// </summary>
        /// <param name="cardName"></param>
        /// <returns></returns>
        public Card FindCard(string cardName)
        {
            // Match ignores case. SingleOrDefault returns null when nothing matches. It throws
            // InvalidOperationException when two cards have names that differ only in case.
            return cards.Where((c) =>
                String.Compare(c.Name, cardName, true) == 0
                ).SingleOrDefault();
        }

        /// <summary>
        /// Determines whether a card with the specified name exists
        /// </summary>
        public bool HasCard(string cardName)
        {
            return FindCard(cardName) != null;
        }

        public string ImagesDirPath
        {
            get { return imagesDirPath; }
        }

        /// <summary>
        /// Get the project file path
        /// </summary>
        /// <returns></returns>
        public string FilePath { get { return filePath; } }

        /// <summary>
        /// Project name
        /// </summary>
        public string Name { get { return name; } }

      
        /// <summary>
        /// Extract the name of a project from its filename
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static string GetCardName(string filePath)
        {
            if (filePath == null)
            {
                // Only null is rejected. An empty path passes and yields an empty name.
                throw new ArgumentException("GetProjectName.filePath must be non empty");
            }

            return Path.GetFileNameWithoutExtension(filePath);
        }

        /// <summary>
        /// Compute the name of the card to use for a given member
        /// </summary>
        /// <param name="member"></param>
        /// <returns></returns>
        public string GetCardName(Dictionary<string, object> member)
        {
            // Multi-design projects map the member to a card name. Single-card projects always use
            // the first card, so cards must not be empty.
            if (multiDesignProject != null)
            {
                return multiDesignProject.FindMappedProject(member);
            }
            else
            {
                return cards[0].Name;
            }
        }  

        /// <summary>
        /// Find the name of the tagret card by birthday (MappingMode.Age mode only)
        /// </summary>
        public string FindCardNameByBirthday(DateTime birthday)
        {
            // Valid only for .mds projects, because multiDesignProject is null for .cdp projects.
            if (multiDesignProject.Mode != MappingMode.Age)
            {
                throw new Exception("Cannot retrieve card name when project mode is not MappingMode.Age");
            }

            return multiDesignProject.FindProjectByBirthday(birthday).Name;
        }

       

        /// <summary>
        /// Get the image name to save from member data
        /// </summary> 
        public string GetImageNameToSave(Dictionary<string, object> memberData)
        {
            object val = null;
            // takeImageNameFromColumn stays null when no image column was checked in the project.
            // TryGetValue then throws ArgumentNullException.
            if (!memberData.TryGetValue(takeImageNameFromColumn, out val))
            {
                throw new Exception("Cannot retrieve image name since field " + takeImageNameFromColumn + " does not exist on specified member");
            }

            // A null field value is treated the same as an empty one.
            string imageName = val == null ? null : val.ToString();
            if (String.IsNullOrEmpty(imageName))
            {
                throw new Exception("Image name is empty since field " + takeImageNameFromColumn + " is empty");
            }

            // The extension is always .jpg, so a field value 12345 gives 12345.jpg.
            imageName = imageName + ".jpg";

            return imageName;
        }

    }
}
