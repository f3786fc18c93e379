/*
 * XML model of a face setting: enabled flag and colour string.
 */
using System;
using System.Xml.Serialization;

namespace Ace.GraphicSDK.Serialization
{
    [Serializable]
    public class Face
    {
        /// <summary>
        /// A new face starts enabled and opaque black, while Edge and Shadow start disabled.
        /// </summary>
        public Face()
        {
            Enabled = true;
            Color = "#FF000000";
        }

        public Face(IFace initialObj)
        {
            Enabled = initialObj.Enabled;
            Color = Tools.ColorToString(initialObj.Color);
        }

        [XmlAttribute("enabled")]
        public bool Enabled { get; set; }

        [XmlAttribute("color")]
        public string Color { get; set; }
    }
}
