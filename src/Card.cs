/*
 * Holds a named card, its file path and the panels added to it, and finds a panel by type with a
 * linear scan. The panel list starts empty and only grows through AddPanel.
 */
using System;
using System.Collections.Generic;
using Common;


namespace TELLENOR
{
    /// <summary>
    /// Represents a card behind a FargoUI Project
    /// </summary>
    public class Card
    {


        string name;

        string filePath;


        List<CardPanel> panels;

        public Card(string name, string filePath)
        {
            this.name = name;
            this.filePath = filePath;


            panels = new List<CardPanel>();
        }

        public string Name { get { return name; } }
        public string FilePath { get { return filePath; } }

        public void AddPanel(CardPanel panel)
        {
            panels.Add(panel);
        }


        /// <summary>
        /// This throws instead of returning null when no front panel was added, so reading it on a
        /// card that ProjectReader loaded without content fails.
        /// </summary>
        public CardPanel FrontPanel { get { return GetPanelByType(CardPanelType.Front); } }

       

        /// <summary>
        /// retrieve a panel given its type
        /// </summary>
        /// <param name="cardPanelType"></param>
        /// <returns></returns>
        private CardPanel GetPanelByType(CardPanelType cardPanelType)
        {
            // The scan returns the first match in insertion order, so a later panel of a duplicate
            // type is never reached.
            foreach (CardPanel panel in panels)
            {
                if (panel.Type == cardPanelType)
                {
                    return panel;
                }
            }
            throw new Exception("Panel type: " + cardPanelType + " was not found");
        }


    }
}
