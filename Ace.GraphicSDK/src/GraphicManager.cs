/*
 * Loads IGraphicManager plugins, reads and writes whole projects through Serialization.Project,
 * turns one graphic into an XML string, and imports text and quad objects from a simpler XML
 * layout into a new graphic of a project. Import and export both handle materials: on import a
 * material is found by its exact name among project.Materials or else added, and on export its
 * file is copied into a "resources" subfolder. Every default-name helper ends in BruteForceNamer,
 * which counts upward from a start index until the formatted name is absent from a list of names
 * already in use.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Ace.GraphicSDK.Serialization;
using BLSoft;
using NormeVex.Reflection;
using NormeVex.Xml;

namespace Ace.GraphicSDK
{
    public static class GraphicManager
    {
        /// <summary>
        /// Loads and initializes the graphic manager plugins.
        /// </summary>
        /// <param name="fileLocation"></param>
        /// <returns></returns>
        public static List<IGraphicManager> LoadGraphics(string fileLocation = null)
        {
            // Searches the folder holding this assembly, not the working folder, for files
            // matching Ace.*.dll and collects the IGraphicManager implementations that
            // Reflection.LoadPlugins returns from them.
            var graphics = Reflection.LoadPlugins<IGraphicManager>(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Ace.*.dll");
            // Each plugin is initialized before the list is returned, so callers get ready
            // instances; an exception from one Initialize stops the loop and propagates, and no
            // list is returned.
            graphics.ForEach(x => x.Initialize());
            return graphics;
        }

        /// <summary>
        /// Loads a serialized Graphic Editor Project from a file.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static Serialization.Project LoadProject(string filename)
        {
            // Reading is left entirely to Serialization.Project.Deserialize; its result and any
            // exception pass straight through.
            return Serialization.Project.Deserialize(filename);
        }

        /// <summary>
        /// Saves the project to the given filename.
        /// </summary>
        /// <param name="project"></param>
        /// <param name="filename"></param>
        public static bool SaveProject(IProject project, string filename)
        {
            // Returns false without writing when no directory can be taken from the path;
            // otherwise the folder tree is created first so a new location can be saved to. A
            // bare file name is saved to the working folder.
            var dir = Path.GetDirectoryName(filename);
            if (dir == null) return false;
            if (dir.Length > 0) Directory.CreateDirectory(dir);
            var serialize = new Serialization.Project(project);
            return serialize.Serialize(filename);
        }

        /// <summary>
        /// Serialize the individual graphic as a graphic policy item
        /// </summary>
        /// <param name="graphic"></param>
        /// <returns></returns>
        public static string SerializeGraphic(IGraphic graphic)
        {
            // Wraps the graphic in its serialization model, writes it as XML into memory and
            // returns the text; an empty string comes back when XmlHelper.SerializeToStream
            // reports false.
            var serialize = new Serialization.Graphic(graphic);
            using (var stream = new MemoryStream())
            {
                if (XmlHelper.SerializeToStream(serialize, stream, true))
                {
                    // A fresh stream over the written bytes starts at position zero, so the first
                    // stream needs no rewind; StreamReader takes the encoding from a byte order
                    // mark and otherwise reads UTF-8.
                    using (var reader = new StreamReader(new MemoryStream(stream.ToArray())))
                        return reader.ReadToEnd();
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Appends a material element under obj holding the material's name and colour string; a
        /// null material adds nothing. Every exception inside is swallowed, so callers see no
        /// failure and the element keeps whatever attributes were added before it.
        /// </summary>
        private static void ExportMaterial(string folder, XElement obj, IMaterial material)
        {
            try
            {
                if (material == null)
                    return;

                var materialElem = obj.AddElement("material");
                materialElem.AddAttribute("name", material.Name);
                materialElem.AddAttribute("color", Tools.ColorToString(material.Color));

                // Only a source file that exists is copied. Its recorded filename is relative,
                // while the copy goes into that subfolder of folder, created first: folder out and
                // material img\a.png give the attribute resources\a.png and the copy
                // out\resources\a.png.
                if (!string.IsNullOrEmpty(material.Filename) && File.Exists(material.Filename))
                {
                    var filename = Path.Combine( "resources", Path.GetFileName(material.Filename));
                    materialElem.AddAttribute("filename", filename);
                    filename = Path.Combine( folder, filename);
                    Directory.CreateDirectory(Path.GetDirectoryName(filename));
                    // A copy already present under the same name is overwritten.
                    File.Copy(material.Filename, filename, true);
                }
            }
            catch { }
        }

        /// <summary>
        /// Calls project.AddGraphic before reading any object, then fills that graphic from object
        /// elements under the graphic root; only the types text and quad create objects, and every
        /// other element is skipped.
        /// </summary>
        public static IGraphic ImportGraphic(IProject project, string filename)
        {
            XDocument doc;
            // DTD processing is prohibited, so a file with a DOCTYPE throws, and with no resolver
            // set no external resource is loaded.
            using (var reader = XmlReader.Create(filename, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                doc = XDocument.Load(reader);
            var root = doc.Element("graphic");
            var graphic = project.AddGraphic();

            foreach (var objElem in root.Elements("object"))
            {
                IBaseObject obj = null;

                var objType = objElem.ReadAttribute("type", (string) null);
                // Type names are compared case-sensitively, so an element typed "Text" or "QUAD"
                // is skipped.
                if (string.Equals(objType, "text"))
                {
                    var txt = graphic.CreateText();
                    txt.Text = objElem.ReadAttribute("text", string.Empty);
                    obj = txt;

                    var fontElem = objElem.Element("font");
                    if (fontElem != null)
                    {
                        var fontName = fontElem.ReadAttribute("name", (string) null);
                        if (!string.IsNullOrEmpty(fontName))
                        {
                            // Fonts are matched by exact, case-sensitive name; a match is reused
                            // unchanged, and size and family are read only when a new font has to
                            // be added.
                            var font = project.Fonts.FirstOrDefault(x => string.Equals(x.Name, fontName));
                            if (font == null)
                            {
                                font = project.AddFont();
                                font.Name = fontName;
                                // The new font's current size and family are passed to
                                // ReadAttribute as the defaults.
                                font.Size = fontElem.ReadAttribute("size", font.Size);
                                font.FontFamily = fontElem.ReadAttribute("family", font.FontFamily);
                            }
                        }
                    }
                }
                else if (string.Equals(objType, "quad"))
                {
                    IQuadObject quad = graphic.CreateQuad();
                    // 10.0 is passed as the default for width and height.
                    quad.Width = objElem.ReadAttribute("width", 10.0);
                    quad.Height = objElem.ReadAttribute("height", 10.0);
                    obj = quad;
                }

                // Settings shared by both kinds: the object's current name is passed as the
                // default name, and 0 as the default for x, y and z.
                if (obj != null)
                {
                    obj.Name = objElem.ReadAttribute("name", obj.Name.ToString());
                    obj.X = objElem.ReadAttribute("x", 0.0);
                    obj.Y = objElem.ReadAttribute("y", 0.0);
                    obj.Z = objElem.ReadAttribute("z", 0.0);
                    var materialElem = objElem.Element("material");
                    if (materialElem != null)
                    {
                        var matName = materialElem.ReadAttribute("name", (string) null);
                        if (!string.IsNullOrEmpty(matName))
                        {
                            // Same rule as fonts: an exact-name match is reused unchanged, and
                            // colour and filename are read only for a newly added material.
                            var mat = project.Materials.FirstOrDefault(x => string.Equals(x.Name, matName));
                            if (mat == null)
                            {
                                mat = project.AddMaterial();
                                mat.Name = matName;
                                var colorValue = materialElem.ReadAttribute("color", (string) null);
                                // Colour is set only when the attribute exists;
                                // Tools.StringToColor turns an empty value into black, and
                                // ColorConverter throws on text it cannot parse.
                                if (colorValue != null)
                                    mat.Color = Tools.StringToColor(colorValue);
                                mat.Filename = materialElem.ReadAttribute("filename", mat.Filename);
                            }
                        }
                    }
                }
            }

            return graphic;
        }

        #region Default Key Namers

        /// <summary>
        /// Graphic, font and material names are checked against every existing name: an empty
        /// project gives Graphic1, and one holding Graphic1 and Graphic2 gives Graphic3.
        /// </summary>
        public static string GetDefaultGraphicName(IProject project)
        {
            return BruteForceNamer(project.Graphics.Select(x => x.Name).ToList(), "Graphic{0}");
        }

        public static string GetDefaultFontName(IProject project)
        {
            return BruteForceNamer(project.Fonts.Select(x => x.Name).ToList(), "Font{0}");
        }

        /// <summary>
        /// Folder names are checked only against the direct children of parent, so the same FolderN
        /// can occur under different parents.
        /// </summary>
        public static string GetDefaultFontFolderName(IFontFolder parent)
        {
            return BruteForceNamer(parent.Folders.Select(x => x.Name).ToList(), "Folder{0}");
        }

        public static string GetDefaultMaterialName(IProject project)
        {
            return BruteForceNamer(project.Materials.Select(x => x.Name).ToList(), "Material{0}");
        }

        public static string GetDefaultMaterialFolderName(IMaterialFolder parent)
        {
            return BruteForceNamer(parent.Folders.Select(x => x.Name).ToList(), "Folder{0}");
        }

        /// <summary>
        /// Object namers first keep the names that start with the prefix. This StartsWith is
        /// case-sensitive while BruteForceNamer ignores case, so an object named text1 does not
        /// make Text1 count as taken.
        /// </summary>
        public static string GetDefaultTextName(IGraphic graphic)
        {
            return BruteForceNamer(graphic.Objects.Where(x => x.Name.StartsWith("Text")).Select(x => x.Name).ToList(), "Text{0}");
        }

        public static string GetDefaultQuadName(IGraphic graphic)
        {
            return BruteForceNamer(graphic.Objects.Where(x => x.Name.StartsWith("Quad")).Select(x => x.Name).ToList(), "Quad{0}");
        }

        public static string GetDefaultEmbeddedName(IGraphic graphic)
        {
            return BruteForceNamer(graphic.Objects.Where(x => x.Name.StartsWith("Embedded")).Select(x => x.Name).ToList(), "Embedded{0}");
        }

        public static string GetDefaultTextureName(IGraphic graphic)
        {
            return BruteForceNamer(graphic.Objects.Where(x => x.Name.StartsWith("Texture")).Select(x => x.Name).ToList(), "Texture{0}");
        }

        public static string GetDefaultGroupName(IGraphic graphic)
        {
            return BruteForceNamer(graphic.Objects.Where(x => x.Name.StartsWith("Group")).Select(x => x.Name).ToList(), "Group{0}");
        }

        /// <summary>
        /// Timelines are checked within the graphic, and animations within their own timeline only.
        /// </summary>
        public static string GetDefaultTimelineName(IGraphic graphic)
        {
            return BruteForceNamer(graphic.Timelines.Where(x => x.Name.StartsWith("Timeline")).Select(x => x.Name).ToList(), "Timeline{0}");
        }

        public static string GetDefaultAnimationName(ITimeline timeline)
        {
            return BruteForceNamer(timeline.Animations.Where(x => x.Name.StartsWith("Animation")).Select(x => x.Name).ToList(), "Animation{0}");
        }
        
        /// <summary>
        /// A trailing number is split off and counting resumes one past it: "Box7" gives prefix
        /// "Box" and start 8, so Box8 or the next free number; "Box" has no digits and starts at
        /// Box2; "Box007" parses as 7 and gives Box8.
        /// </summary>
        public static string IncrementObjectName(IGraphic graphic, string name)
        {
            var prefix = name;

            //increment the name if it ends with a number.
            int startIndex = 2;
            var match = System.Text.RegularExpressions.Regex.Match(name, @"\d+$");
            if (match.Success && match.Groups.Count > 0)
            {
                var value = match.Groups[0].Value;
                // When the digits overflow int, TryParse sets startIndex to 0 and the whole name
                // stays the prefix, so the first candidate is the full name with "0" appended.
                if (int.TryParse(value, out startIndex))
                {
                    startIndex++;
                    prefix = name.Substring(0, name.Length - value.Length);
                }
            }

            return BruteForceNamer(graphic, prefix, startIndex);
        }

        /// <summary>
        /// Both overloads forward to the GenerateUniqueId of the project or graphic they are given.
        /// </summary>
        public static long GetDefaultObjectId(IProject project)
        {
            return project.GenerateUniqueId();
        }

        public static long GetDefaultObjectId(IGraphic graphic)
        {
            return graphic.GenerateUniqueId();
        }

        /// <summary>
        /// Returns the tag name, or a numbered copy of it when objects starting with that name already exist.
        /// </summary>
        /// <param name="graphic"></param>
        /// <param name="tagName"></param>
        /// <returns></returns>
        public static string GetDefaultTagName(IGraphic graphic, string tagName)
        {
            // Any object whose name merely starts with tagName triggers copy naming. With "Title"
            // and "TitleCopy(1)" present, "Title" gives TitleCopy(2); with only "Titles" present,
            // it gives TitleCopy(1).
            var existing = graphic.Objects.Where(x => x.Name.StartsWith(tagName)).Select(x => x.Name).ToList();
            return existing.Count == 0 ? tagName : BruteForceNamer(existing, $"{tagName}Copy({{0}})");
        }

        public static string BruteForceNamer(IGraphic graphic, string prefix, int index = 1)
        {
            // Appends the {0} placeholder to the prefix: prefix "Box" with index 2 and objects
            // Box2 and Box3 gives Box4.
            return BruteForceNamer(graphic.Objects.Where(x => x.Name.StartsWith(prefix)).Select(x => x.Name).ToList(), prefix + "{0}", index);
        }

        /// <summary>
        /// Tries format(index), format(index+1) and so on, comparing with CurrentCultureIgnoreCase.
        /// An empty list returns format(index) at once. Example: ["Font1", "FONT2"] with "Font{0}"
        /// rejects Font1 and Font2 and returns Font3.
        /// </summary>
        public static string BruteForceNamer(List<string> existing, string format, int index = 1)
        {
            string name;
            do
            {
                name = string.Format(format, index++);
            } while (existing.Contains(name, System.StringComparer.CurrentCultureIgnoreCase));

            return name;
        }

        #endregion
    }
}
