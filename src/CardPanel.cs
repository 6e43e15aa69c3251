using System;
using System.Collections.Generic;


namespace TELLENOR
{
    /// <summary>
    /// Represents a  card Panel
    /// </summary>
    public class CardPanel
    {
        CardPanelType type;

        List<CardControl> controls;

        /// <summary>
        /// CTOR
        /// </summary>
        /// <param name="type"></param>
        public CardPanel(CardPanelType type)
        {
            this.type = type;

            controls = new List<CardControl>();
        }

       
        public CardPanelType Type { get { return type; } }

        /// <summary>
        /// Add a control to the panel
        /// </summary>
        /// <param name="widget"></param>
        public void AddControl(CardControl widget)
        {
            // Addition order is kept, and it is the order in which Controls yields the controls.
            controls.Add(widget);
        }

        /// <summary>
        /// Retrun all controls on this panel
        /// </summary>
        public IEnumerable<CardControl> Controls { get { return controls;} }

        /// <summary>
        /// Get a control by type
        /// </summary>
        /// <param name="controlType"></param>
        /// <returns></returns>
        public CardControl GetControl(CardControlType controlType)
        {
            // Returns the first control of the type in load order. Throws, rather than returning
            // null, when none matches.
            foreach (CardControl c in controls)
            {
                if (c.Type == controlType)
                {
                    return c;
                }
            }
            throw new Exception("Control type: " + controlType + " was not found");
        }


    }
}
