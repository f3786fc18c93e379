/*
 * XML model of an edge setting: enabled flag, integer size and a colour string.
 */
using System;
using System.Xml.Serialization;

namespace Ace.GraphicSDK.Serialization
{
    [Serializable]
    public class Edge
    {
        #region Constructors

        /// <summary>
        /// Defaults are disabled, size 10 and opaque black, in the #AARRGGBB form that
        /// Color.ToString produces.
        /// </summary>
        public Edge()
        {
            Enabled = false;
            Size = 10;
            Color = "#FF000000";
        }

        public Edge(IEdge initialObj)
        {
            Enabled = initialObj.Enabled;
            Size = initialObj.Size;
            // Tools.ColorToString converts the colour into that same string form.
            Color = Tools.ColorToString(initialObj.Color);
        }

        #endregion

        #region XML

        [XmlAttribute("enabled")]
        public bool Enabled { get; set; }

        [XmlAttribute("size")]
        public int Size { get; set; }

        [XmlAttribute("color")]
        public string Color { get; set; }

        #endregion
    }
}
