// Stand-in for the Godot 4 engine, written for this project: the value types (Variant, StringName,
// Vector2, Rect2, Color...), Godot's collections and Mathf, with only the members the game calls.
// Not the real GodotSharp binding.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Godot
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class ExportAttribute : Attribute
    {
        /// <summary>
        /// The hint and hint string are dropped here, whereas GodotSharp's ExportAttribute keeps
        /// them as its Hint and HintString properties.
        /// </summary>
        public ExportAttribute(PropertyHint hint = PropertyHint.None, string hintString = "") { }
    }

    public enum PropertyHint { None }

    public enum Error { Ok = 0, Failed = 1, FileCantOpen = 12, FileCantWrite = 15 }

    public sealed class StringName : IEquatable<StringName>
    {
        private readonly string _value;
        public StringName() : this(string.Empty) { }
        public StringName(string name) { _value = name ?? string.Empty; }
        public static implicit operator StringName(string from) => from == null ? null : new StringName(from);
        public static implicit operator string(StringName from) => from?._value;
        public bool Equals(StringName other) => other is not null && other._value == _value;
        public override bool Equals(object obj) => obj is StringName s && Equals(s);
        public override int GetHashCode() => _value.GetHashCode();
        public static bool operator ==(StringName a, StringName b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(StringName a, StringName b) => !(a == b);
        public override string ToString() => _value;
    }

    public readonly struct Variant : IEquatable<Variant>
    {
        private readonly object _obj;
        /// <summary>
        /// A StringName is stored as its plain string here, whereas Godot's Variant keeps a
        /// StringName as its own variant type.
        /// </summary>
        private Variant(object obj) { _obj = obj is StringName s ? s.ToString() : obj; }

        public object Obj => _obj;

        public static Variant From<T>(T from) => new Variant(from);

        public bool AsBool() => _obj is bool b ? b : _obj != null && _obj is IConvertible c && c.ToDouble(CultureInfo.InvariantCulture) != 0;
        public int AsInt32() => (int)AsDouble();
        public long AsInt64() => (long)AsDouble();
        public float AsSingle() => (float)AsDouble();
        public double AsDouble()
        {
            if (_obj is bool b) return b ? 1 : 0;
            if (_obj is string s) return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : 0;
            return _obj is IConvertible c ? c.ToDouble(CultureInfo.InvariantCulture) : 0;
        }
        public string AsString() => _obj switch
        {
            null => string.Empty,
            bool b => b ? "true" : "false",
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
            _ => _obj.ToString(),
        };
        public StringName AsStringName() => AsString();
        /// <summary>
        /// Only a stored Vector2 converts here: a Vector2I or any other value gives (0, 0), whereas
        /// Godot turns a Vector2I into the matching Vector2.
        /// </summary>
        public Vector2 AsVector2() => _obj is Vector2 v ? v : default;
        public GodotObject AsGodotObject() => _obj as GodotObject;
        public Collections.Array AsGodotArray() => _obj as Collections.Array;
        public Collections.Dictionary AsGodotDictionary() => _obj as Collections.Dictionary;

        public static implicit operator Variant(bool from) => new Variant(from);
        public static implicit operator Variant(int from) => new Variant(from);
        public static implicit operator Variant(long from) => new Variant(from);
        public static implicit operator Variant(float from) => new Variant(from);
        public static implicit operator Variant(double from) => new Variant(from);
        public static implicit operator Variant(string from) => new Variant(from);
        public static implicit operator Variant(StringName from) => new Variant(from);
        public static implicit operator Variant(Vector2 from) => new Variant(from);
        public static implicit operator Variant(Vector2I from) => new Variant(from);
        public static implicit operator Variant(Rect2 from) => new Variant(from);
        public static implicit operator Variant(Color from) => new Variant(from);
        public static implicit operator Variant(GodotObject from) => new Variant(from);
        public static implicit operator Variant(GodotObject[] from) => new Variant(from);
        public static implicit operator Variant(Collections.Array from) => new Variant(from);
        public static implicit operator Variant(Collections.Dictionary from) => new Variant(from);

        public bool Equals(Variant other) => Equals(_obj, other._obj);
        public override bool Equals(object obj) => obj is Variant v && Equals(v);
        public override int GetHashCode() => _obj?.GetHashCode() ?? 0;
        public override string ToString() => AsString();
    }

    public struct Vector2 : IEquatable<Vector2>
    {
        public float X;
        public float Y;
        public Vector2(float x, float y) { X = x; Y = y; }

        public static readonly Vector2 Zero = new Vector2(0, 0);
        public static readonly Vector2 One = new Vector2(1, 1);
        public static readonly Vector2 Up = new Vector2(0, -1);
        public static readonly Vector2 Down = new Vector2(0, 1);
        public static readonly Vector2 Left = new Vector2(-1, 0);
        public static readonly Vector2 Right = new Vector2(1, 0);

        public float Length() => MathF.Sqrt(X * X + Y * Y);
        public Vector2 Normalized()
        {
            float length = Length();
            return length == 0 ? Zero : new Vector2(X / length, Y / length);
        }
        public float DistanceTo(Vector2 to) => (to - this).Length();
        public Vector2 Lerp(Vector2 to, float weight) => new Vector2(X + (to.X - X) * weight, Y + (to.Y - Y) * weight);
        public Vector2 Clamp(Vector2 min, Vector2 max) => new Vector2(Math.Clamp(X, min.X, max.X), Math.Clamp(Y, min.Y, max.Y));

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.X + b.X, a.Y + b.Y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.X - b.X, a.Y - b.Y);
        public static Vector2 operator -(Vector2 a) => new Vector2(-a.X, -a.Y);
        public static Vector2 operator *(Vector2 a, float s) => new Vector2(a.X * s, a.Y * s);
        public static Vector2 operator *(float s, Vector2 a) => new Vector2(a.X * s, a.Y * s);
        public static Vector2 operator /(Vector2 a, float s) => new Vector2(a.X / s, a.Y / s);
        public static bool operator ==(Vector2 a, Vector2 b) => a.X == b.X && a.Y == b.Y;
        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
        public bool Equals(Vector2 other) => this == other;
        public override bool Equals(object obj) => obj is Vector2 v && this == v;
        public override int GetHashCode() => HashCode.Combine(X, Y);
        /// <summary>
        /// Coordinates are rounded to two decimals for the screen printout, whereas GodotSharp
        /// prints them unrounded.
        /// </summary>
        public override string ToString() => $"({Num(X)}, {Num(Y)})";
        internal static string Num(float v) => Math.Round(v, 2).ToString(CultureInfo.InvariantCulture);
    }

    public struct Vector2I : IEquatable<Vector2I>
    {
        public int X;
        public int Y;
        public Vector2I(int x, int y) { X = x; Y = y; }
        public static readonly Vector2I Zero = new Vector2I(0, 0);
        public bool Equals(Vector2I other) => X == other.X && Y == other.Y;
        public override bool Equals(object obj) => obj is Vector2I v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(X, Y);
        public static bool operator ==(Vector2I a, Vector2I b) => a.Equals(b);
        public static bool operator !=(Vector2I a, Vector2I b) => !a.Equals(b);
        public override string ToString() => $"({X}, {Y})";
    }

    public struct Rect2 : IEquatable<Rect2>
    {
        public Vector2 Position;
        public Vector2 Size;
        public Rect2(Vector2 position, Vector2 size) { Position = position; Size = size; }
        public Rect2(float x, float y, float width, float height) : this(new Vector2(x, y), new Vector2(width, height)) { }
        public Vector2 End => Position + Size;

        public bool Intersects(Rect2 b, bool includeBorders = false)
        {
            if (includeBorders)
                return Position.X <= b.End.X && End.X >= b.Position.X && Position.Y <= b.End.Y && End.Y >= b.Position.Y;
            return Position.X < b.End.X && End.X > b.Position.X && Position.Y < b.End.Y && End.Y > b.Position.Y;
        }

        public bool Equals(Rect2 other) => Position == other.Position && Size == other.Size;
        public override bool Equals(object obj) => obj is Rect2 r && Equals(r);
        public override int GetHashCode() => HashCode.Combine(Position, Size);
        public override string ToString() => $"[P: {Position}, S: {Size}]";
    }

    public struct Transform2D
    {
        public Vector2 X;
        public Vector2 Y;
        public Vector2 Origin;
        /// <summary>
        /// The rotation argument is ignored, so the basis is always the identity; Godot builds a
        /// rotated basis from it. Only Origin carries anything here.
        /// </summary>
        public Transform2D(float rotation, Vector2 origin) { X = new Vector2(1, 0); Y = new Vector2(0, 1); Origin = origin; }
    }

    public struct Color : IEquatable<Color>
    {
        public float R;
        public float G;
        public float B;
        public float A;
        public Color(float r, float g, float b, float a = 1f) { R = r; G = g; B = b; A = a; }
        public static Color operator *(Color a, Color b) => new Color(a.R * b.R, a.G * b.G, a.B * b.B, a.A * b.A);
        public static bool operator ==(Color a, Color b) => a.Equals(b);
        public static bool operator !=(Color a, Color b) => !a.Equals(b);
        public bool Equals(Color other) => R == other.R && G == other.G && B == other.B && A == other.A;
        public override bool Equals(object obj) => obj is Color c && Equals(c);
        public override int GetHashCode() => HashCode.Combine(R, G, B, A);
        public override string ToString() => $"({Vector2.Num(R)}, {Vector2.Num(G)}, {Vector2.Num(B)}, {Vector2.Num(A)})";
    }

    public static class Colors
    {
        public static Color Black => new Color(0, 0, 0);
        public static Color White => new Color(1, 1, 1);
        public static Color Gray => new Color(0.745098f, 0.745098f, 0.745098f);
        public static Color Gold => new Color(1, 0.843137f, 0);
        public static Color Yellow => new Color(1, 1, 0);
        public static Color LightGreen => new Color(0.564706f, 0.933333f, 0.564706f);
        public static Color DarkBlue => new Color(0, 0, 0.545098f);
        public static Color Transparent => new Color(1, 1, 1, 0);
    }

    public static class Mathf
    {
        public const float Pi = MathF.PI;
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static double Clamp(double value, double min, double max) => value < min ? min : value > max ? max : value;
        public static int FloorToInt(float s) => (int)MathF.Floor(s);
        public static int FloorToInt(double s) => (int)Math.Floor(s);
        public static float Lerp(float from, float to, float weight) => from + (to - from) * weight;
        public static double Lerp(double from, double to, double weight) => from + (to - from) * weight;
        public static float Log(float s) => MathF.Log(s);
        public static double Log(double s) => Math.Log(s);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static double Max(double a, double b) => Math.Max(a, b);
        public static int Min(int a, int b) => Math.Min(a, b);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static double Min(double a, double b) => Math.Min(a, b);
        public static float Abs(float s) => Math.Abs(s);
    }
}

namespace Godot.Collections
{
    public sealed class Array : IEnumerable<Variant>
    {
        private readonly List<Variant> _items = new List<Variant>();
        public int Count => _items.Count;
        public Variant this[int index] { get => _items[index]; set => _items[index] = value; }
        public void Add(Variant item) => _items.Add(item);
        public IEnumerator<Variant> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class Array<T> : IEnumerable<T>
    {
        private readonly List<T> _items;
        public Array() { _items = new List<T>(); }
        public Array(IEnumerable<T> items) { _items = new List<T>(items); }
        public int Count => _items.Count;
        public T this[int index] { get => _items[index]; set => _items[index] = value; }
        public void Add(T item) => _items.Add(item);
        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class Dictionary : IEnumerable<KeyValuePair<Variant, Variant>>
    {
        private readonly Dictionary<Variant, Variant> _items = new Dictionary<Variant, Variant>();
        public int Count => _items.Count;
        public Variant this[Variant key] { get => _items[key]; set => _items[key] = value; }
        public void Add(Variant key, Variant value) => _items.Add(key, value);
        public bool ContainsKey(Variant key) => _items.ContainsKey(key);
        public IEnumerator<KeyValuePair<Variant, Variant>> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Godot
{
    public static class StringExtensions
    {
        /// <summary>The text after the last dot of the file name, without the dot.</summary>
        public static string GetExtension(this string instance)
        {
            int dot = instance.LastIndexOf('.');
            return dot < 0 || dot < instance.LastIndexOf('/') ? string.Empty : instance.Substring(dot + 1);
        }

        public static string Substr(this string instance, int from, int len)
        {
            int max = instance.Length - from;
            return instance.Substring(from, len > max ? max : len);
        }
    }
}
