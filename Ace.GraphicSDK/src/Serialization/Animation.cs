/*
 * XML model of one animation: id, name, start time, a condition string, and its animated objects.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Ace.GraphicSDK.Serialization
{
    public class Animation
    {
        #region Contructors

        public Animation()
        {
        }

        public Animation(IAnimation initialObj)
        {
            Id = initialObj.Id;
            Name = initialObj.Name;
            StartTime = initialObj.StartTime;
            Condition = initialObj.Condition;

            // An object is kept only if at least one channel has a key frame, and AnimatedObject
            // then drops the empty channels. Example: channels X with two frames and Y with none
            // keep the object with X only; an object with no frames anywhere is omitted.
            var validObjs = initialObj.AnimatedObjects.Where(x => x.Channels.Any(y => y.KeyFrames.Any()));
            AnimatedObjects = validObjs.Select(x => new AnimatedObject(x)).ToList();
        }

        #endregion

        #region XML

        [XmlAttribute("id")]
        public long Id { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("startTime")]
        public double StartTime { get; set; }

        [XmlAttribute("condition")]
        public string Condition { get; set; }

        [XmlArray("animatedObjects")]
        [XmlArrayItem("animatedObject")]
        public List<AnimatedObject> AnimatedObjects { get; set; }

        #endregion
    }
}
