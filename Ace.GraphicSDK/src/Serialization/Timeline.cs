/*
 * XML model of a timeline: id, name, duration, time scale, and its animations, each copied through
 * Animation.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Ace.GraphicSDK.Serialization
{
    public class Timeline
    {
        #region Constructors

        public Timeline()
        {
            TimeScale = 1; //Default to the normal play speed.
        }

        public Timeline(ITimeline initialObj)
        {
            Id = initialObj.Id;
            Name = initialObj.Name;
            TimeScale = initialObj.TimeScale;
            // A null duration is stored as -1, because the attribute holds a plain double.
            Duration = initialObj.Duration ?? -1;
            // A null animation list becomes an empty one and null entries are skipped, so each
            // written animation comes from a real source.
            Animations = initialObj.Animations?.Where(x => x != null).Select(x => new Animation(x)).ToList() ?? new List<Animation>();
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

        [XmlAttribute("timeScale")]
        public double TimeScale { get; set; }

        [XmlArray("animations")]
        [XmlArrayItem("animation")]
        public List<Animation> Animations { get; set; }

        #endregion
    }
}
