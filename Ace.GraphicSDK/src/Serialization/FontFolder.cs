/*
 * XML model of a folder tree of fonts: each folder holds its fonts and, recursively, its
 * subfolders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Ace.GraphicSDK.Serialization
{
    [Serializable]
    public class FontFolder
    {
        #region Constructors

        public FontFolder()
        {
            Fonts = new List<Font>();
            FontFolders = new List<FontFolder>();
        }

        /// <summary>
        /// Copying walks the whole tree and converts each font and each subfolder.
        /// </summary>
        public FontFolder(IFontFolder source)
        {
            Id = source.Id;
            Name = source.Name;
            Fonts = source.Fonts.Select(x => new Font(x)).ToList();
            FontFolders = source.Folders.Select(x => new FontFolder(x)).ToList();
        }

        #endregion

        #region XML

        [XmlAttribute("id")]
        public long Id { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlArray("fonts")]
        [XmlArrayItem("font")]
        public List<Font> Fonts { get; set; }

        /// <summary>
        /// There is no setter, so deserialization adds items to the list that the constructor
        /// created.
        /// </summary>
        [XmlArray("fontFolders")]
        [XmlArrayItem("fontFolder")]
        public List<FontFolder> FontFolders { get; }

        #endregion
    }
}
