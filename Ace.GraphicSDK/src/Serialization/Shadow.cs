/*
 * XML model of a shadow setting: enabled flag, integer angle and offset, and a colour string.
 */
using System;
using System.Xml.Serialization;

namespace Ace.GraphicSDK.Serialization
{
    [Serializable]
    public class Shadow
    {
        #region Constructors

        /// <summary>
        /// Defaults are disabled, an angle of 45, an offset of 10, and opaque black.
        /// </summary>
        public Shadow()
        {
            Enabled = false;
            Angle = 45;
            Offset = 10;
            Color = "#FF000000";
        }

        public Shadow(IShadow initialObj)
        {
            Enabled = initialObj.Enabled;
            Angle = initialObj.Angle;
            Offset = initialObj.Offset;
            // The colour goes through Tools.ColorToString, as in Edge and Face.
            Color = Tools.ColorToString(initialObj.Color);
        }

        #endregion

        #region XML

        [XmlAttribute("enabled")]
        public bool Enabled { get; set; }

        [XmlAttribute("angle")]
        public int Angle { get; set; }

        [XmlAttribute("offset")]
        public int Offset { get; set; }

        [XmlAttribute("color")]
        public string Color { get; set; }

        #endregion
    }
}
