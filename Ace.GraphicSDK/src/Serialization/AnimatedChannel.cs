/*
 * XML model of one animated property channel: a property attribute, an enabled flag and a
 * KeyFrames list of KeyFrame items. XmlSerializer uses the parameterless constructor, and the
 * other copies a live IAnimatedChannel.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Ace.GraphicSDK.Serialization
{
    public class AnimatedChannel
    {
        #region Constructors

        public AnimatedChannel()
        {
        }

        public AnimatedChannel(IAnimatedChannel initialObj)
        {
            IsEnabled = initialObj.IsEnabled;
            Channel = initialObj.Channel;
            // Each key frame is rebuilt from its time and value, and a null source list becomes an
            // empty one, so KeyFrames is never null after copying.
            KeyFrames = initialObj.KeyFrames == null ?
                new List<KeyFrame>() :
                new List<KeyFrame>(initialObj.KeyFrames.Select(x => new KeyFrame(x.Time, x.Value)));
        }

        #endregion

        #region XML

        [XmlAttribute("property")]
        public AnimationChannel Channel { get; set; }

        [XmlAttribute("enabled")]
        public bool IsEnabled { get; set; }

        [XmlArray("KeyFrames")]
        [XmlArrayItem("KeyFrame")]
        public List<KeyFrame> KeyFrames { get; set; }

        #endregion
    }
}
