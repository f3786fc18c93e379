/*
 * XML model of an animation template in a graphic: id, name, duration, a property given as text,
 * and a KeyFrames list of KeyFrame items.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ace.GraphicSDK.Serialization
{
    public class AnimationTemplate
    {
        #region Constructors

        public AnimationTemplate()
        {
        }

        public AnimationTemplate(IAnimationTemplate initialObj)
        {
        }

        #endregion

        #region XML

        /// <summary>
        /// Unique identifier in this graphic.
        /// </summary>
        [XmlAttribute("id")]
        public long Id { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("duration")]
        public double Duration { get; set; }

        /// <summary>
        /// The same "property" attribute name that AnimatedChannel maps to an AnimationChannel
        /// value holds plain text here.
        /// </summary>
        [XmlAttribute("property")]
        public string Property { get; set; }

        [XmlArray("KeyFrames")]
        [XmlArrayItem("KeyFrame")]
        public List<KeyFrame> KeyFrames { get; set; }

        #endregion
    }
}
