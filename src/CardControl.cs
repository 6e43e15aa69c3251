using Common;
using System;
using System.Collections.Generic;
using System.Drawing;



namespace TELLENOR
{
    /// <summary>
    /// Represents a single (optional) control on a card panel
    /// </summary>
    public class CardControl
    {
        /// <summary>
        /// The control type
        /// </summary>
        CardControlType type;


        /// <summary>
        /// Name value collection
        /// </summary>
        Dictionary<string, object> props;

        /// <summary>
        /// CTOR
        /// </summary>
        public CardControl(CardControlType type)
        {
            this.type = type;

            props = new Dictionary<string, object>();
        }

        /// <summary>
        /// Card control type
        /// </summary>
        public CardControlType Type
        {
            get
            {
                return type;
            }
        }

        /// <summary>
        /// Set control property
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public void SetProperty(string name, object value)
        {
            // Indexer assignment, so setting a name that already exists replaces its value instead
            // of throwing.
            props[name] = value;
        }

        /// <summary>
        /// Try getting a control property
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool TryGetProperty(string name, out object obj)
        {
            return props.TryGetValue(name, out obj);
        }


        /// <summary>
        /// Get strongly typed property
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name"></param>
        /// <param name="defValue"></param>
        /// <returns></returns>
        public T GetProperty<T>(string name, T defValue)
        {
            object val;
            if (!props.TryGetValue(name, out val))
            {
                val = defValue;
            }
            // The cast must match the stored type exactly for value types. For example, a boxed
            // int read as long throws InvalidCastException. A missing name returns defValue
            // instead.
            return (T)val;
        }

        /// <summary>
        /// Get control property value
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public object GetProperty(string name)
        {
            // Throws KeyNotFoundException when the name was never set. TryGetProperty and the
            // defaulted overload avoid that.
            return props[name];
        }

        /// <summary>
        /// Get size in points
        /// </summary>
        public SizeF Size
        {
            get
            {
                Object val = GetProperty("SizeInPoints");
                // The stored size may be an integer Size or a SizeF, and both come back as SizeF.
                // For example, Size(10, 20) becomes SizeF(10, 20). Any other stored type throws
                // InvalidCastException below.
                if (val is Size)
                {
                    Size size = (Size)val;
                    return new SizeF { Height = size.Height, Width = size.Width };
                }
                return (SizeF)val;
            }
        }




        public PointF Location
        {
            get
            {
                Object val = GetProperty("LocationInPoints");
                // The stored location may be an integer Point or a PointF, and both come back as
                // PointF. For example, Point(3, 7) becomes PointF(3, 7). Any other stored type
                // throws InvalidCastException.
                if (val is Point)
                {
                    Point point = (Point)val;
                    return new PointF { X = point.X, Y = point.Y };
                }
                return (PointF)val;

            }
        }
    }
}
