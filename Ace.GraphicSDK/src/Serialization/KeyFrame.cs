/*
 * XML model of one key frame, a value at a point in time, with both written as attributes.
 */
using System.Xml.Serialization;

namespace Ace.GraphicSDK.Serialization
{
    public class KeyFrame
    {
        #region Constructors

        /// <summary>
        /// XmlSerializer uses this constructor, and both fields start at 0.
        /// </summary>
        public KeyFrame()
        {
        }

        public KeyFrame(double time, double value)
        {
            Time = time;
            Value = value;
        }

        #endregion

        #region XML

        [XmlAttribute("time")]
        public double Time { get; set; }

        [XmlAttribute("value")]
        public double Value { get; set; }

        #endregion
    }
}
