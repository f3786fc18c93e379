/*
 * XML model of a folder tree of materials: each folder holds its materials and, recursively, its
 * subfolders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Ace.GraphicSDK.Serialization
{
    [Serializable]
    public class MaterialFolder
    {
        #region Constructors

        /// <summary>
        /// Both lists start empty, so a folder read without those elements has no null list.
        /// </summary>
        public MaterialFolder()
        {
            Materials = new List<Material>();
            MaterialFolders = new List<MaterialFolder>();
        }

        public MaterialFolder(IMaterialFolder source)
        {
            Id = source.Id;
            Name = source.Name;
            Materials = source.Materials.Select(x => new Material(x)).ToList();
            // Copying walks the whole tree and converts each material and each subfolder.
            MaterialFolders = source.Folders.Select(x => new MaterialFolder(x)).ToList();
        }

        #endregion

        #region XML

        [XmlAttribute("id")]
        public long Id { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlArray("materials")]
        [XmlArrayItem("material")]
        public List<Material> Materials { get; set; }

        /// <summary>
        /// There is no setter, so deserialization adds items to the list that the constructor
        /// created.
        /// </summary>
        [XmlArray("materialFolders")]
        [XmlArrayItem("materialFolder")]
        public List<MaterialFolder> MaterialFolders { get; }

        #endregion
    }
}
