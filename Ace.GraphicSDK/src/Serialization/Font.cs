/*
 * XML model of a font: id, family, spacing, weight and style settings as attributes, with face,
 * edge and shadow as child elements. The copy constructor takes each setting from a live IFont and
 * wraps its face, edge and shadow in their serialization models, which store colours as strings.
 */
using System;
using System.Xml.Serialization;

namespace Ace.GraphicSDK.Serialization
{
    [Serializable]
    public class Font
    {
        #region Constructors

        public Font()
        {
            // -1 means no id yet; Project.Deserialize assigns one from the project counter.
            Id = -1;
        }

        public Font(IFont initialObj)
        {
            // The source id is kept as it is, in contrast to the -1 that the parameterless
            // constructor sets.
            Id = initialObj.Id;
            FontFamily = initialObj.FontFamily;
            Kerning = initialObj.Kerning;
            Leading = initialObj.Leading;
            MonoSpace = initialObj.MonoSpace;
            MonoSpaceNumbers = initialObj.MonoSpaceNumbers;
            Name = initialObj.Name;
            Size = initialObj.Size;
            Slant = initialObj.Slant;
            SmallCaps = initialObj.SmallCaps;
            Spacing = initialObj.Spacing;
            Weight = initialObj.Weight;
            Style = initialObj.Style;
            Width = initialObj.Width;

            Face = new Face(initialObj.Face);
            Edge = new Edge(initialObj.Edge);
            Shadow = new Shadow(initialObj.Shadow);
        }

        #endregion

        #region XML

        [XmlAttribute("id")]
        public long Id { get; set; }

        [XmlAttribute("fontFamily")]
        public string FontFamily { get; set; }
        
        [XmlAttribute("kerning")]
        public int Kerning { get; set; }

        [XmlAttribute("leading")]
        public double Leading { get; set; }

        [XmlAttribute("monoSpace")]
        public bool MonoSpace { get; set; }

        [XmlAttribute("monoSpaceNumbers")]
        public bool MonoSpaceNumbers { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        /// <summary>
        /// Size, kerning, slant, small caps and width are whole numbers, while leading and spacing
        /// keep fractions.
        /// </summary>
        [XmlAttribute("size")]
        public int Size { get; set; }
        
        [XmlAttribute("slant")]
        public int Slant { get; set; }

        [XmlAttribute("smallCaps")]
        public int SmallCaps { get; set; }

        [XmlAttribute("spacing")]
        public double Spacing { get; set; }

        [XmlAttribute("weight")]
        public FontWeight Weight { get; set; }

        [XmlAttribute("style")]
        public FontStyle Style { get; set; }

        [XmlAttribute("width")]
        public int Width { get; set; }

        /// <summary>
        /// When the XML has no face, edge or shadow element, that property stays null, because the
        /// parameterless constructor creates none.
        /// </summary>
        [XmlElement("face")]
        public Face Face { get; set; }

        [XmlElement("edge")]
        public Edge Edge { get; set; }

        [XmlElement("shadow")]
        public Shadow Shadow { get; set; }

        #endregion
    }
}
