/*
 * XML model tying an animation to its target object by id, together with the object's animated
 * channels.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Ace.GraphicSDK.Serialization
{
    public class AnimatedObject
    {
        #region Constructors

        public AnimatedObject()
        {
        }

        public AnimatedObject(IAnimatedObject initialObj)
        {
            // With no target object, ObjectId keeps its default of 0.
            if (initialObj.Object != null)
            {
                ObjectId = initialObj.Object.Id;
            }

            // Channels without any key frame are left out, so only channels that hold frames are
            // written.
            AnimatedChannels = initialObj.Channels.Where(x => x.KeyFrames.Any()).Select(x => new AnimatedChannel(x)).ToList();
        }

        #endregion

        #region XML

        [XmlAttribute("objectId")]
        public long ObjectId { get; set; }

        [XmlArray("animatedChannels")]
        [XmlArrayItem("animatedChannel")]
        public List<AnimatedChannel> AnimatedChannels { get; set; }

        #endregion
    }
}
