// Stand-in for the Godot 4 engine, written for this project: resources (images, textures, audio
// streams, curves, shapes, packed scenes) and FileAccess. Images keep a PNG's bytes and size; audio
// streams keep their bytes and length and are never heard.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;

namespace Godot
{
    public class Resource : RefCounted
    {
        public string ResourcePath { get; set; } = string.Empty;
    }

    public class Shape2D : Resource
    {
        public virtual Rect2 GetRect() => new Rect2();
    }

    public class RectangleShape2D : Shape2D
    {
        public Vector2 Size { get; set; } = new Vector2(20, 20);
        public override Rect2 GetRect() => new Rect2(-Size / 2, Size);
    }

    public class Image : Resource
    {
        internal byte[] Png { get; private set; }
        private int _width;
        private int _height;

        public int GetWidth() => _width;
        public int GetHeight() => _height;

        /// <summary>Reads a PNG file; only its size is decoded.</summary>
        public static Image LoadFromFile(string path)
        {
            // A file that is not a PNG, such as a JPEG or WebP one that Godot would load, throws
            // InvalidDataException here, where Godot gives back null.
            byte[] bytes = File.ReadAllBytes(StandIn.GlobalizePath(path));
            return FromPng(bytes, path);
        }

        internal static Image FromPng(byte[] bytes, string path)
        {
            if (bytes.Length < 24 || bytes[1] != 'P' || bytes[2] != 'N' || bytes[3] != 'G')
                throw new InvalidDataException("Not a PNG file: " + path);
            return new Image { Png = bytes, _width = ReadInt(bytes, 16), _height = ReadInt(bytes, 20), ResourcePath = path };
        }

        /// <summary>A blank (opaque black) image of the given size, as a real PNG.</summary>
        internal static Image CreateBlank(int width, int height)
        {
            byte[] raw = new byte[(width * 4 + 1) * height];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    raw[y * (width * 4 + 1) + 1 + x * 4 + 3] = 255;
            using MemoryStream zipped = new MemoryStream();
            using (ZLibStream z = new ZLibStream(zipped, CompressionLevel.Optimal, true))
                z.Write(raw);
            byte[] header = new byte[13];
            WriteInt(header, 0, width);
            WriteInt(header, 4, height);
            header[8] = 8;
            header[9] = 6;
            using MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", zipped.ToArray());
            WriteChunk(png, "IEND", System.Array.Empty<byte>());
            return FromPng(png.ToArray(), string.Empty);
        }

        public Error SavePng(string path)
        {
            try
            {
                File.WriteAllBytes(StandIn.GlobalizePath(path), Png);
                return Error.Ok;
            }
            catch (IOException) { return Error.FileCantWrite; }
            catch (UnauthorizedAccessException) { return Error.FileCantWrite; }
        }

        private static int ReadInt(byte[] b, int i) => (b[i] << 24) | (b[i + 1] << 16) | (b[i + 2] << 8) | b[i + 3];

        private static void WriteInt(byte[] b, int i, int v)
        {
            b[i] = (byte)(v >> 24); b[i + 1] = (byte)(v >> 16); b[i + 2] = (byte)(v >> 8); b[i + 3] = (byte)v;
        }

        private static void WriteChunk(Stream stream, string type, byte[] data)
        {
            byte[] chunk = new byte[data.Length + 12];
            WriteInt(chunk, 0, data.Length);
            for (int i = 0; i < 4; i++) chunk[4 + i] = (byte)type[i];
            data.CopyTo(chunk, 8);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < data.Length + 8; i++)
            {
                crc ^= chunk[i];
                for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
            }
            WriteInt(chunk, data.Length + 8, (int)~crc);
            stream.Write(chunk);
        }
    }

    public class Texture2D : Resource
    {
        internal Image Image { get; set; }
        public Image GetImage() => Image;
        public int GetWidth() => Image?.GetWidth() ?? 0;
        public int GetHeight() => Image?.GetHeight() ?? 0;
    }

    public class ImageTexture : Texture2D
    {
        public static ImageTexture CreateFromImage(Image image) =>
            new ImageTexture { Image = image, ResourcePath = image.ResourcePath };
    }

    public class CompressedTexture2D : Texture2D { }

    /// <summary>The window's picture: nothing is rendered, so it is a blank image of the window's size.</summary>
    public class ViewportTexture : Texture2D
    {
        public ViewportTexture() { Image = Image.CreateBlank((int)StandIn.ViewportSize.X, (int)StandIn.ViewportSize.Y); }
    }

    public class AudioStream : Resource
    {
        internal byte[] Data { get; set; }
        public virtual double GetLength() => 0;
    }

    public class AudioStreamOggVorbis : AudioStream
    {
        private double _length = -1;

        public static AudioStreamOggVorbis LoadFromFile(string path) =>
            LoadFromBuffer(File.ReadAllBytes(StandIn.GlobalizePath(path)), path);

        public static AudioStreamOggVorbis LoadFromBuffer(byte[] buffer) => LoadFromBuffer(buffer, string.Empty);

        private static AudioStreamOggVorbis LoadFromBuffer(byte[] buffer, string path)
        {
            if (buffer.Length < 4 || buffer[0] != 'O' || buffer[1] != 'g' || buffer[2] != 'g' || buffer[3] != 'S')
                throw new InvalidDataException("Not an Ogg file: " + path);
            return new AudioStreamOggVorbis { Data = buffer, ResourcePath = path };
        }

        /// <summary>Length from the last page's granule position and the Vorbis sample rate.</summary>
        public override double GetLength()
        {
            // A stream of 44 bytes or fewer, or one where no page header is found, reports a
            // length of 0 here, where Godot gives the real length.
            if (_length >= 0) return _length;
            _length = 0;
            byte[] d = Data;
            int rate = d.Length > 44 ? BitConverter.ToInt32(d, 40) : 0;
            for (int i = d.Length - 27; i >= 0 && rate > 0; i--)
            {
                if (d[i] == 'O' && d[i + 1] == 'g' && d[i + 2] == 'g' && d[i + 3] == 'S')
                {
                    _length = BitConverter.ToInt64(d, i + 6) / (double)rate;
                    break;
                }
            }
            return _length;
        }
    }

    public class Curve : Resource
    {
        public enum TangentMode { Free, Linear }

        private readonly List<Vector2> _points = new List<Vector2>();

        /// <summary>
        /// The tangents and tangent modes are ignored and x is not clamped to the curve's domain,
        /// so Sample stays linear where Godot's curve follows the tangents.
        /// </summary>
        public int AddPoint(Vector2 position, float leftTangent = 0, float rightTangent = 0,
            TangentMode leftMode = TangentMode.Free, TangentMode rightMode = TangentMode.Free)
        {
            int index = _points.FindIndex(p => p.X > position.X);
            if (index < 0) index = _points.Count;
            _points.Insert(index, position);
            return index;
        }

        /// <summary>Linear between the points.</summary>
        public float Sample(float offset)
        {
            if (_points.Count == 0) return 0;
            if (offset <= _points[0].X) return _points[0].Y;
            for (int i = 1; i < _points.Count; i++)
            {
                if (offset <= _points[i].X)
                {
                    Vector2 a = _points[i - 1], b = _points[i];
                    return b.X == a.X ? b.Y : a.Y + (b.Y - a.Y) * (offset - a.X) / (b.X - a.X);
                }
            }
            return _points[^1].Y;
        }
    }

    /// <summary>
    /// Holds a node and the children it owns. Instantiate copies them: exported values of the game's
    /// classes and the engine's own state, with references to packed nodes pointing at the copies.
    /// </summary>
    public class PackedScene : Resource
    {
        public enum GenEditState { Disabled, Instance, Main, MainInherited }

        private Node _root;

        /// <summary>
        /// Only a reference to the live node is kept. Changes made to it or its owned children
        /// after Pack therefore show up in every later Instantiate, whereas Godot records their
        /// state at packing time.
        /// </summary>
        public Error Pack(Node path)
        {
            _root = path;
            return Error.Ok;
        }

        public Node Instantiate(GenEditState editState = GenEditState.Disabled)
        {
            Dictionary<Node, Node> copies = new Dictionary<Node, Node>();
            // Without an earlier Pack, _root is null and this throws, where Godot reports an error
            // and returns null; editState is ignored.
            Node root = CopyTree(_root, _root, copies);
            foreach (KeyValuePair<Node, Node> pair in copies)
                CopyValues(pair.Key, pair.Value, copies);
            return root;
        }

        /// <summary>
        /// A root that is not of type T gives null here, while Godot's generic Instantiate casts
        /// and throws.
        /// </summary>
        public T Instantiate<T>(GenEditState editState = GenEditState.Disabled) where T : class => Instantiate(editState) as T;

        private static Node CopyTree(Node source, Node packedRoot, Dictionary<Node, Node> copies)
        {
            Node copy = (Node)Activator.CreateInstance(source.GetType());
            copies[source] = copy;
            copy.Name = source.Name;
            foreach (Node child in source.Children)
            {
                if (child.Owner != packedRoot) continue;
                copy.AddChild(CopyTree(child, packedRoot, copies));
            }
            if (source != packedRoot) copy.Owner = copies[packedRoot];
            return copy;
        }

        private static readonly HashSet<string> TREE_FIELDS = new HashSet<string> { "_children", "_parent", "_tree", "_readied", "_name", "<Owner>k__BackingField", "VisibilityChanged", "Finished" };

        private static void CopyValues(Node source, Node copy, Dictionary<Node, Node> copies)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            Assembly engine = typeof(Node).Assembly;
            for (Type type = source.GetType(); type != null; type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(flags))
                {
                    bool engineState = type.Assembly == engine && !TREE_FIELDS.Contains(field.Name);
                    bool exported = field.IsDefined(typeof(ExportAttribute)) ||
                        type.GetProperty(field.Name.Trim('<').Split('>')[0], flags)?.IsDefined(typeof(ExportAttribute)) == true;
                    if (!engineState && !exported) continue;
                    field.SetValue(copy, Remap(field.GetValue(source), copies));
                }
            }
        }

        private static object Remap(object value, Dictionary<Node, Node> copies)
        {
            if (value is Node node) return copies.TryGetValue(node, out Node copy) ? copy : node;
            if (value is System.Array array && array.GetType().GetElementType().IsSubclassOf(typeof(GodotObject)))
            {
                System.Array result = (System.Array)array.Clone();
                for (int i = 0; i < result.Length; i++) result.SetValue(Remap(result.GetValue(i), copies), i);
                return result;
            }
            if (value is Dictionary<string, Variant> meta) return new Dictionary<string, Variant>(meta);
            return value;
        }
    }

    public class FileAccess : RefCounted
    {
        [Flags]
        public enum ModeFlags { Read = 1, Write = 2, ReadWrite = 3, WriteRead = 7 }

        private FileStream _stream;

        public static bool FileExists(string path) => File.Exists(StandIn.GlobalizePath(path));
        /// <summary>
        /// A missing or unreadable file throws here and in GetFileAsString, unlike Godot, which
        /// returns an empty result.
        /// </summary>
        public static byte[] GetFileAsBytes(string path) => File.ReadAllBytes(StandIn.GlobalizePath(path));
        public static string GetFileAsString(string path) => File.ReadAllText(StandIn.GlobalizePath(path));

        public static FileAccess Open(string path, ModeFlags flags)
        {
            try
            {
                FileMode mode = flags == ModeFlags.Read ? FileMode.Open : flags == ModeFlags.ReadWrite ? FileMode.Open : FileMode.Create;
                System.IO.FileAccess access = flags == ModeFlags.Read ? System.IO.FileAccess.Read : System.IO.FileAccess.ReadWrite;
                return new FileAccess { _stream = new FileStream(StandIn.GlobalizePath(path), mode, access) };
            }
            catch (IOException) { return null; }
            catch (UnauthorizedAccessException) { return null; }
        }

        public bool StoreBuffer(byte[] buffer)
        {
            _stream.Write(buffer);
            return true;
        }

        public void Close()
        {
            _stream?.Dispose();
            _stream = null;
        }

        protected override void Dispose(bool disposing) => Close();
    }
}
