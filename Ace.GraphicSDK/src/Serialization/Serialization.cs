/*
 * Converts the live editor model, reached through the interfaces in the second namespace, into
 * plain classes that XmlSerializer writes and reads. Project(IProject) copies the whole tree: each
 * graphic copies its objects through Graphic.CreateObject, which picks a class by the object's
 * Type, and it also copies its timelines, while fonts and materials go into lists and folders.
 * Links between items are stored as ids, such as ParentId, MaterialId and FontId, with -1 marking
 * an absent link or an id not yet assigned. After reading a file, Project.Deserialize replaces
 * negative ids using the project's counter and each graphic's own counter.
 */
using Ace.GraphicSDK;
using Ace.GraphicSDK.Serialization;
using BLSoft;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using System.Xml;
using System.Xml.Serialization;

namespace Ace.GraphicSDK.Serialization
{
	/// <summary>
	/// XML form of one graphic. Its placement, flags and counters are written as attributes, and
	/// its objects and timelines as nested lists.
	/// </summary>
	[Serializable]
	public class Graphic
	{
		#region Constructors

		/// <summary>
		/// XmlSerializer calls this constructor and then sets only the attributes found in the
		/// file, so these values are what a graphic keeps when an attribute is missing. For
		/// example, a graphic element with no dataCount attribute loads with DataCount 3 and Id -1,
		/// and Project.Deserialize then gives it an id.
		/// </summary>
		public Graphic()
		{
			Name = "";
			Id = -1;
			Objects = new List<BaseObject>();
			Timelines = new List<Timeline>();
			Locked = false;
			Visible = true;
			DataCount = 3;
			PopCount = 1;
			MaxPerTopic = 0;
			IsAsset = false;
			IsCrawl = false;
			IsCrawlBackground = false;
		}

		/// <summary>
		/// Objects whose Type CreateObject does not handle come back null and are left out, so the
		/// saved list can be shorter than source.Objects.
		/// </summary>
		public Graphic(IGraphic source)
		{
			Name = source.Name;
			Id = source.Id;
			X = source.X;
			Y = source.Y;
			Z = source.Z;
			Width = source.Width;
			Height = source.Height;
			Objects = source.Objects.Select(CreateObject).Where(x => x != null).ToList();
			// A timeline is kept only if one of its animations animates at least one object, or if
			// its Duration is zero or more. For example, a timeline with no animations and
			// Duration -1 is dropped, while one with Duration 0 is kept even when empty.
			Timelines = source.Timelines.Select(x => new Timeline(x)).Where(x =>
				(x.Animations.Count > 0 && x.Animations.Any(y => y.AnimatedObjects.Count > 0)) ||
				x.Duration >= 0).ToList();
			Zone = source.Zone;
			Locked = source.Locked;
			Visible = source.Visible;
			NextObjectId = source.NextObjectId;
			DataCount = source.DataCount;
			PopCount = source.PopCount;
			MaxPerTopic = source.MaxPerTopic;
			IsAsset = source.IsAsset;
			IsCrawl = source.IsCrawl;
			CrawlSpeed = source.CrawlSpeed;
			IsCrawlBackground = source.IsCrawlBackground;
		}

		#endregion Constructors

		#region Properties

		[XmlAttribute("name")]
		public string Name { get; set; }

		[XmlAttribute("id")]
		public long Id { get; set; }

		[XmlArray("objects")]
		[XmlArrayItem("object")]
		public List<BaseObject> Objects { get; set; }

		[XmlArray("timelines")]
		[XmlArrayItem("timeline")]
		public List<Timeline> Timelines { get; set; }

		[XmlAttribute("x")]
		public int X { get; set; }

		[XmlAttribute("y")]
		public int Y { get; set; }

		[XmlAttribute("z")]
		public int Z { get; set; }

		[XmlAttribute("width")]
		public int Width { get; set; }

		[XmlAttribute("height")]
		public int Height { get; set; }

		[XmlAttribute("zone")]
		public string Zone { get; set; }

		[XmlAttribute("visible")]
		public bool Visible { get; set; }

		[XmlAttribute("locked")]
		public bool Locked { get; set; }

		/// <summary>
		/// Project.Deserialize draws from this counter to number this graphic's objects that were
		/// read with a negative id; each use takes the current value and then increments it.
		/// </summary>
		[XmlAttribute("nextObjectId")]
		public long NextObjectId { get; set; }

		[XmlAttribute("dataCount")]
		public int DataCount { get; set; }

		[XmlAttribute("popCount")]
		public int PopCount { get; set; }

		[XmlAttribute("maxPerTopic")]
		public int MaxPerTopic { get; set; }

		[XmlAttribute("isAsset")]
		public bool IsAsset { get; set; }

		[XmlAttribute("isCrawl")]
		public bool IsCrawl { get; set; }

		[XmlAttribute("crawlSpeed")]
		public double CrawlSpeed { get; set; }

		[XmlAttribute("isCrawlBackground")]
		public bool IsCrawlBackground { get; set; }

		#endregion Properties

		#region Functions

		/// <summary>
		/// Chooses the serialized class from obj.Type. Group and Unknown objects keep only the
		/// common BaseObject fields, and any type not listed returns null, which the Graphic
		/// constructor filters out. Type must match the interface the object implements, since the
		/// as cast yields null otherwise and the chosen constructor reads members through it.
		/// </summary>
		public static BaseObject CreateObject(IBaseObject obj)
		{
			switch (obj.Type)
			{
				case ObjectType.Text:
					return new TextObject(obj as ITextObject);

				case ObjectType.Quad:
					return new QuadObject(obj as IQuadObject);

				case ObjectType.Group:
				case ObjectType.Unknown:
					return new BaseObject(obj);

				case ObjectType.Embedded:
					return new EmbeddedObject(obj as IEmbeddedObject);

				default:
					return null;
			}
		}

		#endregion Functions
	}

	/// <summary>
	/// XML form of one material. Its color is held as the string Tools.ColorToString produces, not
	/// as a Color value.
	/// </summary>
	[Serializable]
	public class Material
	{
		#region Constructors

		public Material()
		{
			// -1 means no id yet; Project.Deserialize assigns one from the project counter.
			Id = -1;
		}

		/// <summary>
		/// Keeps the live material's Id, because quads refer to a material only through
		/// QuadObject.MaterialId.
		/// </summary>
		public Material(IMaterial initialObj)
		{
			this.Id = initialObj.Id;
			this.Name = initialObj.Name;
			this.Filename = initialObj.Filename;
			this.RelativePath = initialObj.RelativePath;
			this.Color = Tools.ColorToString(initialObj.Color);
			this.AnimationFolderName = initialObj.AnimationFolderName;
			this.AnimationFiles = initialObj.AnimationFiles;
		}

		#endregion Constructors

		#region Properties

		[XmlAttribute("id")]
		public long Id { get; set; }

		[XmlAttribute("name")]
		public string Name { get; set; }

		[XmlAttribute("filename")]
		public string Filename { get; set; }

		[XmlAttribute("relativepath")]
		public string RelativePath { get; set; }

		[XmlAttribute("animationFolderName")]
		public string AnimationFolderName { get; set; }

		[XmlAttribute("animationFiles")]
		public List<string> AnimationFiles { get; set; }

		[XmlAttribute("color")]
		public string Color { get; set; }

		#endregion Properties
	}

	/// <summary>
	/// Base XML form for every object in a graphic. The XmlInclude attributes let the Objects list
	/// hold TextObject, QuadObject and EmbeddedObject entries, which XmlSerializer writes with a
	/// type marker and reads back as the matching subclass.
	/// </summary>
	[Serializable]
	[XmlInclude(typeof(TextObject))]
	[XmlInclude(typeof(QuadObject))]
	[XmlInclude(typeof(EmbeddedObject))]
	public class BaseObject
	{
		#region Constructors

		/// <summary>
		/// Position and Rotation start at the origin and Scale at 1 on each axis. A value of -1 in
		/// Id, ParentId, MaskRectWidth and MaskRectHeight marks no value, matching what the copying
		/// constructor writes for a missing parent or mask size.
		/// </summary>
		public BaseObject()
		{
			Id = -1;
			ParentId = -1;
			Alpha = 1;
			Visible = true;
			Locked = false;
			Position = new Point();
			Rotation = new Point();
			Scale = new Point(1, 1, 1);
			Type = ObjectType.Unknown;
			MaskFile = null;
			MaskRectWidth = -1;
			MaskRectHeight = -1;
			SkipLastCrawlItem = false;
		}

		/// <summary>
		/// Flattens the object's place in the hierarchy to ParentId, which is the parent's id or -1
		/// for a top-level object, so parents are found again by id after loading. Position is
		/// built from the X, Y and Z properties rather than from Position.
		/// </summary>
		public BaseObject(IBaseObject initialObj)
		{
			Id = initialObj.Id;
			ParentId = (initialObj.Parent != null) ? initialObj.Parent.Id : -1;
			Name = initialObj.Name;
			Visible = initialObj.Visible;
			Locked = initialObj.Locked;
			Alpha = initialObj.Alpha;
			Position = new Point(initialObj.X, initialObj.Y, initialObj.Z);
			Rotation = new Point(initialObj.Rotation);
			Scale = new Point(initialObj.Scale);
			Type = initialObj.Type;
			MaskFile = initialObj.MaskFile;
			// The nullable mask sizes become -1 when empty, since the XML attribute is a plain
			// double. For example, null gives -1 and 200 gives 200.
			MaskRectWidth = initialObj.MaskRectWidth.HasValue ? initialObj.MaskRectWidth.GetValueOrDefault() : -1;
			MaskRectHeight = initialObj.MaskRectHeight.HasValue ? initialObj.MaskRectHeight.GetValueOrDefault() : -1;
			SkipLastCrawlItem = initialObj.SkipLastCrawlItem;
		}

		#endregion Constructors

		#region Properties

		[XmlAttribute("id")]
		public long Id { get; set; }

		[XmlAttribute("parentId")]
		public long ParentId { get; set; }

		[XmlAttribute("name")]
		public string Name { get; set; }

		[XmlAttribute("visible")]
		public bool Visible { get; set; }

		[XmlAttribute("locked")]
		public bool Locked { get; set; }

		[XmlAttribute("alpha")]
		public double Alpha { get; set; }

		[XmlAttribute("type")]
		public ObjectType Type { get; set; }

		[XmlAttribute("mask")]
		public string MaskFile { get; set; }

		[XmlAttribute("maskRectWidth")]
		public double MaskRectWidth { get; set; }

		[XmlAttribute("maskRectHeight")]
		public double MaskRectHeight { get; set; }

		[XmlElement("position")]
		public Point Position { get; set; }

		[XmlElement("rotation")]
		public Point Rotation { get; set; }

		[XmlElement("scale")]
		public Point Scale { get; set; }

		[XmlElement("skipLastCrawlItem")]
		public bool SkipLastCrawlItem { get; set; }

		#endregion Properties
	}

	/// <summary>
	/// XML form of a Point3D, written as x, y and z attributes. The implicit operator converts it
	/// back, so a Point can be passed where a Point3D is expected; the parameterless constructor
	/// leaves all three at 0.
	/// </summary>
	public class Point
	{
		#region Constructors

		public Point()
		{
		}

		public Point(double x, double y, double z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public Point(Point3D p)
		{
			X = p.X;
			Y = p.Y;
			Z = p.Z;
		}

		#endregion Constructors

		#region Properties

		[XmlAttribute("x")]
		public double X { get; set; }

		[XmlAttribute("y")]
		public double Y { get; set; }

		[XmlAttribute("z")]
		public double Z { get; set; }

		#endregion Properties

		#region Functions

		public static implicit operator Point3D(Point p)
		{
			return new Point3D(p.X, p.Y, p.Z);
		}

		#endregion Functions
	}

	/// <summary>
	/// Root element of a saved project file.
	/// </summary>
	[Serializable]
	public class Project
	{
		#region Functions

		/// <summary>
		/// A missing file gives a new empty project with NextObjectId 1, and so does a file the
		/// helper returns null for. On success, negative ids are replaced in this order: each
		/// graphic from the project counter, then its objects from that graphic's counter, then
		/// fonts, materials, the font folder and the material folder. For example, with
		/// NextObjectId 10, one graphic and one font both at -1, and everything else already
		/// numbered, the graphic gets 10, the font 11, and the counter ends at 12. Changing this
		/// order changes which id each item receives.
		/// </summary>
		public static Project Deserialize(string source)
		{
			if (File.Exists(source))
			{
				Project result = XmlHelper.Deserialize<Project>(source);
				if (result != null)
				{
					result.Graphics.ForEach(x =>
					{
						if (x.Id < 0)
							x.Id = result.NextObjectId++;

						x.Objects.ForEach(y =>
						{
							if (y.Id < 0)
								y.Id = x.NextObjectId++;
						});
					});

					// Every font read from the flat fonts list is also added to the font folder,
					// so the folder holds it after loading; materials below are handled the same
					// way.
					result.Fonts.ForEach(x =>
					{
						result.FontFolder.Fonts.Add(x);

						if (x.Id < 0)
							x.Id = result.NextObjectId++;
					});

					result.Materials.ForEach(x =>
					{
						result.MaterialFolder.Materials.Add(x);

						if (x.Id < 0)
							x.Id = result.NextObjectId++;
					});

					if (result.FontFolder.Id < 0)
						result.FontFolder.Id = result.NextObjectId++;

					if (result.MaterialFolder.Id < 0)
						result.MaterialFolder.Id = result.NextObjectId++;

					return result;
				}

				// NOTE: Return an empty project here so that older projects are able to be loaded
				// after an unsuccessful deserialization during the schema validation
				return new Project();
			}
			else
			{
				return new Project();
			}
		}

		/// <summary>
		/// Writes this project to dest through XmlHelper and returns the helper's success flag.
		/// </summary>
		public bool Serialize(string dest)
		{
			return XmlHelper.Serialize<Project>(this, dest, true);
		}

		/// <summary>
		/// Writes into a MemoryStream through XmlHelper instead of a file and returns the helper's
		/// success flag.
		/// </summary>
		public bool SerializeToStream(MemoryStream stream = null)
		{
			return XmlHelper.SerializeToStream<Project>(this, stream, true);
		}

		#endregion Functions

		#region Constructors

		/// <summary>
		/// Used for the XML reader and for failed loads. NextObjectId starts at 1, so the first id
		/// Deserialize assigns in an otherwise unnumbered file is 1.
		/// </summary>
		public Project()
		{
			Graphics = new List<Graphic>();
			Fonts = new List<Font>();
			Materials = new List<Material>();
			FontFolder = new FontFolder();
			MaterialFolder = new MaterialFolder();
			NextObjectId = 1;
		}

		/// <summary>
		/// Copies a live project. A missing font or material folder becomes an empty one, and the
		/// Fonts and Materials lists are filled here even though they are skipped when writing.
		/// </summary>
		public Project(IProject source)
		{
			Name = source.Name;
			ResourceFolderName = source.ResourceFolderName;
			Width = source.Width;
			Height = source.Height;
			Zoom = source.Zoom;
			Graphics = source.Graphics.Select(x => new Graphic(x)).ToList();
			Fonts = source.Fonts.Select(x => new Font(x)).ToList();
			Materials = source.Materials.Select(x => new Material(x)).ToList();
			FontFolder = (source.FontFolder != null) ? new FontFolder(source.FontFolder) : new FontFolder();
			MaterialFolder = (source.MaterialFolder != null) ? new MaterialFolder(source.MaterialFolder) : new MaterialFolder();
			SelectedGraphic = (source.SelectedGraphic != null) ? source.SelectedGraphic.Id : 0;
			NextObjectId = source.NextObjectId;
		}

		#endregion Constructors

		#region Properties

		[XmlAttribute("name")]
		public string Name { get; set; }

		[XmlAttribute("width")]
		public int Width { get; set; }

		[XmlAttribute("height")]
		public int Height { get; set; }

		[XmlAttribute("zoom")]
		public int Zoom { get; set; }

		[XmlArray("graphics")]
		[XmlArrayItem("graphic")]
		public List<Graphic> Graphics { get; set; }

		[XmlArray("fonts")]
		[XmlArrayItem("font")]
		public List<Font> Fonts { get; set; }

		[XmlArray("materials")]
		[XmlArrayItem("material")]
		public List<Material> Materials { get; set; }

		[XmlElement("fontFolder")]
		public FontFolder FontFolder { get; set; }

		[XmlElement("materialFolder")]
		public MaterialFolder MaterialFolder { get; set; }

		/// <summary>
		/// Id of the graphic that was selected when saved; 0 means none, unlike the -1 used for
		/// missing ids elsewhere.
		/// </summary>
		[XmlAttribute("selectedGraphic")]
		public long SelectedGraphic { get; set; }

		[XmlAttribute("nextObjectId")]
		public long NextObjectId { get; set; }

		[XmlAttribute("resourceFolderName")]
		public string ResourceFolderName { get; set; }

		#endregion Properties

		#region old stuff to ignore

		// NOTE: These functions allow us to ignore these properties when serializing,
		// since one of the requirements during the schema update is that older projects
		// still need to be loaded and serialized after being updated. Because the built-in
		// default font and default material are re-serialized, these old lists can be ignored here.
		public bool ShouldSerializeFonts()
		{
			return false;
		}

		public bool ShouldSerializeMaterials()
		{
			return false;
		}

		#endregion old stuff to ignore
	}

	/// <summary>
	/// XML form of a quad. Its material is held only as MaterialId, which is -1 when the quad has
	/// none.
	/// </summary>
	[Serializable]
	[XmlInclude(typeof(QuadObject))]
	public class QuadObject : BaseObject
	{
		#region Constructors

		/// <summary>
		/// Defaults for attributes missing from the file: Loop is true, Mute is false and
		/// AnimationSpeed is 1.0.
		/// </summary>
		public QuadObject()
		{
			MaterialId = -1;
			Loop = true;
			Mute = false;
			AnimationSpeed = 1.0;
		}

		public QuadObject(IQuadObject initialObj)
			: base(initialObj)
		{
			Width = initialObj.Width;
			Height = initialObj.Height;
			Loop = initialObj.Loop;
			Mute = initialObj.Mute;
			AnimationSpeed = initialObj.AnimationSpeed;
			if (initialObj.Material != null)
				MaterialId = initialObj.Material.Id;
			else
				MaterialId = -1;
			ScaleType = initialObj.ScaleType;
		}

		#endregion Constructors

		#region Properties

		[XmlAttribute("width")]
		public double Width { get; set; }

		[XmlAttribute("height")]
		public double Height { get; set; }

		[XmlAttribute("animationSpeed")]
		public double AnimationSpeed { get; set; }

		[XmlAttribute("loop")]
		public bool Loop { get; set; }

		[XmlAttribute("muted")]
		public bool Mute { get; set; }

		[XmlAttribute("materialId")]
		public long MaterialId { get; set; }

		[XmlAttribute("scaleType")]
		public ScaleType ScaleType { get; set; }

		#endregion Properties
	}

	/// <summary>
	/// XML form of a text object. Its font is held only as FontId, which is -1 when none is set.
	/// </summary>
	[Serializable]
	[XmlInclude(typeof(TextObject))]
	public class TextObject : BaseObject
	{
		#region Constructors

		/// <summary>
		/// Alignment is set explicitly because its enum starts at 1, so the zero default of an
		/// unset enum property would not be a named Alignment value.
		/// </summary>
		public TextObject()
		{
			FontId = -1;
			Alignment = Alignment.Left;
		}

		public TextObject(ITextObject initialObj)
			: base(initialObj)
		{
			Text = initialObj.Text;
			if (initialObj.Font != null)
				FontId = initialObj.Font.Id;
			else
				FontId = -1;
			WordWrapEnabled = initialObj.WordWrapEnabled;
			WordWrapSize = initialObj.WordWrapSize;
			SizeToFitWidthEnabled = initialObj.SizeToFitWidthEnabled;
			SizeToFitWidth = initialObj.SizeToFitWidth;
			SizeToFitWidthThreshold = initialObj.SizeToFitWidthThreshold;
			SizeToFitHeightEnabled = initialObj.SizeToFitHeightEnabled;
			SizeToFitHeight = initialObj.SizeToFitHeight;
			SizeToFitHeightThreshold = initialObj.SizeToFitHeightThreshold;
			Format = initialObj.Format;
			UpperCase = initialObj.UpperCase;
			Alignment = initialObj.Alignment;
		}

		#endregion Constructors

		#region Properties

		[XmlAttribute("text")]
		public string Text { get; set; }

		[XmlAttribute("fontId")]
		public long FontId { get; set; }

		[XmlAttribute("alignment")]
		public Alignment Alignment { get; set; }

		[XmlAttribute("format")]
		public string Format { get; set; }

		[XmlAttribute("upperCase")]
		public bool UpperCase { get; set; }

		[XmlAttribute("wordWrapEnabled")]
		public bool WordWrapEnabled { get; set; }

		[XmlAttribute("wordWrapSize")]
		public double WordWrapSize { get; set; }

		[XmlAttribute("sizeToFitWidthEnabled")]
		public bool SizeToFitWidthEnabled { get; set; }

		[XmlAttribute("sizeToFitWidth")]
		public double SizeToFitWidth { get; set; }

		[XmlAttribute("sizeToFitWidthThreshold")]
		public double SizeToFitWidthThreshold { get; set; }

		[XmlAttribute("sizeToFitHeightEnabled")]
		public bool SizeToFitHeightEnabled { get; set; }

		[XmlAttribute("sizeToFitHeight")]
		public double SizeToFitHeight { get; set; }

		[XmlAttribute("sizeToFitHeightThreshold")]
		public double SizeToFitHeightThreshold { get; set; }

		#endregion Properties
	}
}



namespace Ace.GraphicSDK
{
	public enum Alignment
	{
		Left = 1,
		Center = 2,
		Right = 3
	}

	/// <summary>
	/// Properties an object can animate. Description holds each label; for example, ScaleX has the
	/// label H. Scale.
	/// </summary>
	public enum AnimationChannel
	{
		[Description("Alpha")]
		Alpha = 0,

		[Description("Blur")]
		Blur = 1,

		[Description("X")]
		PosX = 2,

		[Description("Y")]
		PosY = 3,

		[Description("Rotation")]
		Rotation = 4,

		[Description("H. Scale")]
		ScaleX = 5,

		[Description("V. Scale")]
		ScaleY = 6
	}

	/// <summary>
	/// Declared in Ace.GraphicSDK, so inside this namespace and the nested Serialization namespace
	/// this name resolves ahead of System.Windows.FontStyle imported by the using directives; the
	/// same holds for FontWeight below.
	/// </summary>
	public enum FontStyle
	{
		Normal = 0,
		Italic = 1
	}

	public enum FontWeight
	{
		Normal = 0,
		Bold = 1
	}

	/// <summary>
	/// One animated property of an object: the channel, whether it is enabled, and its key frames.
	/// </summary>
	public interface IAnimatedChannel
	{
		#region Properties

		AnimationChannel Channel { get; }

		bool IsEnabled { get; set; }

		IEnumerable<IKeyFrame> KeyFrames { get; }

		#endregion Properties
	}

	/// <summary>
	/// Animates a font's face color with a separate key-frame sequence for each of the alpha, red,
	/// green and blue components.
	/// </summary>
	public interface IAnimatedFont
	{
		#region Properties

		IFont Font { get; }
		IEnumerable<IKeyFrame> FaceColorA { get; }
		IEnumerable<IKeyFrame> FaceColorR { get; }
		IEnumerable<IKeyFrame> FaceColorG { get; }
		IEnumerable<IKeyFrame> FaceColorB { get; }

		#endregion Properties
	}

	/// <summary>
	/// The same split into alpha, red, green and blue sequences, applied to a material's color.
	/// </summary>
	public interface IAnimatedMaterial
	{
		#region Properties

		IMaterial Material { get; }
		IEnumerable<IKeyFrame> ColorA { get; }
		IEnumerable<IKeyFrame> ColorR { get; }
		IEnumerable<IKeyFrame> ColorG { get; }
		IEnumerable<IKeyFrame> ColorB { get; }

		#endregion Properties
	}

	/// <summary>
	/// Pairs one object with its animated channels; Graphic's constructor keeps a timeline when an
	/// animation has at least one of these.
	/// </summary>
	public interface IAnimatedObject
	{
		#region Properties

		IBaseObject Object { get; }
		IEnumerable<IAnimatedChannel> Channels { get; }

		#endregion Properties
	}

	public interface IAnimation
	{
		#region Properties

		long Id { get; set; }

		string Name { get; set; }

		double StartTime { get; set; }

		string Condition { get; set; }

		IEnumerable<IAnimatedObject> AnimatedObjects { get; }

		#endregion Properties
	}

	public interface IAnimationTemplate
	{
		#region Properties

		long Id { get; set; }

		string Name { get; set; }

		int Duration { get; set; }

		string Property { get; set; }

		#endregion Properties
	}

	/// <summary>
	/// Live object read by BaseObject's constructor. Type sits in the old region, but
	/// Graphic.CreateObject still switches on it to choose the serialized class.
	/// </summary>
	public interface IBaseObject : INotifyPropertyChanged
	{
		#region Properties

		IGraphic Graphic { get; }

		long Id { get; set; }

		string Name { get; set; }

		bool Visible { get; set; }

		bool Published { get; set; }

		bool Locked { get; set; }

		double Alpha { get; set; }

		/// <summary>
		/// Position and the X, Y and Z properties both describe placement; the serialized
		/// BaseObject reads X, Y and Z.
		/// </summary>
		Point3D Position { get; set; }
		Point3D Rotation { get; set; }
		Point3D Scale { get; set; }

		double X { get; set; }
		double Y { get; set; }
		double Z { get; set; }

		#endregion Properties

		#region Functions

		void MoveBy(double x, double y);

		#endregion Functions

		#region Hierarchy Support

		IBaseObject Parent { get; set; }

		IEnumerable<IBaseObject> Children { get; }

		#endregion Hierarchy Support

		#region Masking Support

		string MaskFile { get; set; }
		double? MaskRectWidth { get; set; }
		double? MaskRectHeight { get; set; }

		#endregion Masking Support

		#region old stuff to ignore

		ObjectType Type { get; }

		bool SkipLastCrawlItem { get; set; }

		#endregion old stuff to ignore
	}

	public interface IColorable
	{
		#region Properties

		System.Windows.Media.Color Color { get; set; }

		#endregion Properties
	}

	public interface IEdge : IFace, IColorable
	{
		#region Properties

		int Size { get; set; }

		#endregion Properties
	}

	/// <summary>
	/// Embedded object with a size, a Location string and a mute flag; Graphic.CreateObject hands
	/// it to EmbeddedObject.
	/// </summary>
	public interface IEmbeddedObject : IBaseObject, INotifyPropertyChanged
	{
		#region Properties

		double Width { get; set; }
		double Height { get; set; }
		string Location { get; set; }
		bool Mute { get; set; }

		#endregion Properties
	}

	/// <summary>
	/// IFace, IEdge and IShadow each combine an enabled flag with a color; IEdge adds a size, and
	/// IShadow adds an angle and an offset.
	/// </summary>
	public interface IFace : IColorable
	{
		#region Properties

		bool Enabled { get; set; }

		#endregion Properties
	}

	/// <summary>
	/// Font settings read when Project copies its fonts. Text objects refer to a font by Id through
	/// TextObject.FontId.
	/// </summary>
	public interface IFont
	{
		#region Properties

		long Id { get; set; }

		string Name { get; set; }

		string FontFamily { get; set; }

		int Size { get; set; }

		int Kerning { get; set; }

		double Leading { get; set; }

		bool MonoSpace { get; set; }

		bool MonoSpaceNumbers { get; set; }

		int Slant { get; set; }

		int SmallCaps { get; set; }

		double Spacing { get; set; }

		FontWeight Weight { get; set; }

		FontStyle Style { get; set; }

		int Width { get; set; }

		IFace Face { get; }

		IEdge Edge { get; }

		IShadow Shadow { get; }

		#endregion Properties
	}

	/// <summary>
	/// Folders nest through Folders, so a font folder forms a tree; Project keeps only the root, as
	/// FontFolder.
	/// </summary>
	public interface IFontFolder
	{
		#region Properties

		long Id { get; }

		string Name { get; }

		IEnumerable<IFont> Fonts { get; }

		IEnumerable<IFontFolder> Folders { get; }

		#endregion Properties
	}

	/// <summary>
	/// Live graphic read by the Graphic constructor, which copies Objects, not ChildObjects or
	/// SelectedObjects, along with Timelines.
	/// </summary>
	public interface IGraphic : INotifyPropertyChanged
	{
		#region Properties

		string Name { get; set; }

		long Id { get; set; }
		ImageSource Thumbnail { get; }

		IEnumerable<IBaseObject> Objects { get; }
		IEnumerable<IBaseObject> ChildObjects { get; }
		IEnumerable<IBaseObject> SelectedObjects { get; }
		IEnumerable<ITimeline> Timelines { get; }
		IProject Project { get; }

		int X { get; set; }
		int Y { get; set; }
		int Z { get; set; }
		int Width { get; set; }
		int Height { get; set; }
		int DataCount { get; set; }
		int PopCount { get; set; }
		int MaxPerTopic { get; set; }
		bool IsCrawl { get; set; }
		double CrawlSpeed { get; set; }
		bool IsCrawlBackground { get; set; }
		bool Visible { get; set; }
		bool Locked { get; set; }

		bool IsAsset { get; set; }

		#endregion Properties

		#region Functions

		/// <summary>
		/// Takes a serialized BaseObject and returns a live IBaseObject.
		/// </summary>
		IBaseObject CreateObject(BaseObject obj);

		IBaseObject CreateGroup();

		ITextObject CreateText();

		IQuadObject CreateQuad();

		IEmbeddedObject CreateEmbedded();

		ITimeline CreateTimeline();

		#endregion Functions

		#region Simulation properties

		int CurrentFrame { get; set; }
		bool IsPlaying { get; set; }
		string Zone { get; set; }

		#endregion Simulation properties

		#region Unique ID generator

		/// <summary>
		/// Saved as Graphic.NextObjectId; Project.Deserialize draws from it when an object in the
		/// file has a negative id.
		/// </summary>
		long NextObjectId { get; }

		long GenerateUniqueId();

		#endregion Unique ID generator
	}

	/// <summary>
	/// Creates, loads, saves and removes projects, and renders fonts, objects, graphics and
	/// materials, each Render overload taking a callback over a System.Drawing Bitmap.
	/// </summary>
	public interface IGraphicManager
	{
		#region Properties

		string Name { get; }

		#endregion Properties

		#region Functions

		bool Initialize();

		void Terminate();

		#endregion Functions

		#region Projects

		List<IProject> Projects { get; }

		string ProjectFormat { get; }

		IProject CreateProject(string name, int width, int height);

		IProject LoadProject(string filename, bool append);

		bool SaveProject(IProject project, string filename = null);

		bool RemoveProject(IProject project);

		bool RemoveProject(string filename);

		#endregion Projects

		#region Cache Management

		bool Render(IFont obj, Action<Bitmap> postProcess);

		bool Render(IBaseObject obj, Action<Bitmap> postProcess);

		bool Render(IGraphic obj, Action<Bitmap> postProcess);

		bool Render(IMaterial obj, Action<Bitmap> postProcess);

		#endregion Cache Management
	}

	/// <summary>
	/// One point on an animation curve: a value at a time.
	/// </summary>
	public interface IKeyFrame
	{
		#region Properties

		double Time { get; set; }

		double Value { get; set; }

		#endregion Properties
	}

	/// <summary>
	/// RelativePath is read-only here, while the serialized Material has a setter so the value can
	/// be read back from XML.
	/// </summary>
	public interface IMaterial : INotifyPropertyChanged, IColorable
	{
		#region Properties

		long Id { get; set; }

		string Name { get; set; }

		string Filename { get; set; }

		string RelativePath { get; }

		string AnimationFolderName { get; set; }

		List<string> AnimationFiles { get; set; }

		#endregion Properties
	}

	public interface IMaterialFolder
	{
		#region Properties

		long Id { get; }

		string Name { get; }

		IEnumerable<IMaterial> Materials { get; }

		IEnumerable<IMaterialFolder> Folders { get; }

		#endregion Properties
	}

	public interface IPoint
	{
		#region Properties

		double X { get; set; }

		double Y { get; set; }

		double Z { get; set; }

		#endregion Properties
	}

	/// <summary>
	/// Live project read by the Project constructor. Its NextObjectId is saved as
	/// Project.NextObjectId and continues numbering graphics, fonts, materials and folders after
	/// loading.
	/// </summary>
	public interface IProject : INotifyPropertyChanged
	{
		#region Properties

		string Name { get; }

		string Filename { get; }

		string ResourceFolderName { get; }

		int Width { get; }

		int Height { get; }

		int Zoom { get; }

		IEnumerable<IGraphic> Graphics { get; }

		IEnumerable<IFont> Fonts { get; }

		IFontFolder FontFolder { get; }

		IEnumerable<IMaterial> Materials { get; }

		IMaterialFolder MaterialFolder { get; }

		#endregion Properties

		#region Functions

		IGraphic AddGraphic();

		IFont AddFont();

		IMaterial AddMaterial();

		IFont DefaultFont { get; }

		IGraphic SelectedGraphic { get; }

		#endregion Functions

		#region Unique ID generator

		long NextObjectId { get; }

		long GenerateUniqueId();

		#endregion Unique ID generator
	}

	public interface IQuadObject : IBaseObject, INotifyPropertyChanged
	{
		#region Properties

		double Width { get; set; }
		double Height { get; set; }
		bool Loop { get; set; }
		bool Mute { get; set; }
		double AnimationSpeed { get; set; }
		ScaleType ScaleType { get; set; }

		IMaterial Material { get; set; }

		#endregion Properties
	}

	public interface IShadow : IFace, IColorable
	{
		#region Properties

		int Angle { get; set; }

		int Offset { get; set; }

		#endregion Properties
	}

	/// <summary>
	/// The size-to-fit settings for width and height each come as an enabled flag, a size and a
	/// threshold, and TextObject copies all six.
	/// </summary>
	public interface ITextObject : IBaseObject, INotifyPropertyChanged
	{
		#region Properties

		string Text { get; set; }

		IFont Font { get; set; }

		bool WordWrapEnabled { get; set; }

		double WordWrapSize { get; set; }

		bool SizeToFitWidthEnabled { get; set; }

		double SizeToFitWidth { get; set; }

		double SizeToFitWidthThreshold { get; set; }

		bool SizeToFitHeightEnabled { get; set; }

		double SizeToFitHeight { get; set; }

		double SizeToFitHeightThreshold { get; set; }

		Alignment Alignment { get; set; }

		string Format { get; set; }

		bool UpperCase { get; set; }

		#endregion Properties
	}

	public interface ITimeline
	{
		#region Properties

		long Id { get; set; }

		string Name { get; set; }

		double TimeScale { get; set; }

		double? Duration { get; set; }

		IEnumerable<IAnimation> Animations { get; }

		#endregion Properties
	}

	/// <summary>
	/// How values are interpolated between key frames. Linear is 0, so it is also the zero default
	/// of this type.
	/// </summary>
	public enum InterpolationType
	{
		Linear = 0,
		Quadratic = 1,
		Bezier = 2
	}
}
