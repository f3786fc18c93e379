/*
 * XML model of an embedded object, extending BaseObject with width, height, a location string and
 * a mute flag.
 */
using System;
using System.Xml.Serialization;

namespace Ace.GraphicSDK.Serialization
{
    [Serializable][XmlInclude(typeof(EmbeddedObject))]
    public class EmbeddedObject : BaseObject
    {
        #region Constructors

        public EmbeddedObject()
        {
        }

        /// <summary>
        /// The source is handed to BaseObject's constructor first, and then the four settings of
        /// its own are copied.
        /// </summary>
        public EmbeddedObject(IEmbeddedObject initialObj)
            : base(initialObj)
        {
            Width = initialObj.Width;
            Height = initialObj.Height;
            Location = initialObj.Location;
            Mute = initialObj.Mute;
        }

        #endregion

        #region XML

        [XmlAttribute("width")]
        public double Width { get; set; }

        [XmlAttribute("height")]
        public double Height { get; set; }

        [XmlAttribute("location")]
        public string Location { get; set; }

        [XmlAttribute("mute")]
        public bool Mute { get; set; }

        #endregion
    }
}
