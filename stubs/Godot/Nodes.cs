// Stand-in for the Godot 4 engine, written for this project: the object and node classes the game
// uses (tree, life cycle, metadata, exported values, canvas items and controls). Nothing is drawn:
// the stand-in's `screen` command (Engine.cs) prints what would be shown.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Godot
{
    public class GodotObject : IDisposable
    {
        private Dictionary<string, Variant> _meta;
        internal bool Freed { get; private set; }

        public static bool IsInstanceValid(GodotObject instance) => instance != null && !instance.Freed;

        public virtual void _Notification(int what) { }

        public void SetMeta(StringName name, Variant value) => (_meta ??= new Dictionary<string, Variant>())[name] = value;
        public bool HasMeta(StringName name) => _meta != null && _meta.ContainsKey(name);
        /// <summary>
        /// A missing key gives the default, which is an empty Variant when none is passed. Godot
        /// reports an error when the key is missing and no default is given.
        /// </summary>
        public Variant GetMeta(StringName name, Variant @default = default) =>
            _meta != null && _meta.TryGetValue(name, out Variant value) ? value : @default;

        /// <summary>Sets a field or property by its C# name, as a scene sets exported values.</summary>
        public void Set(StringName property, Variant value)
        {
            string name = property;
            for (Type type = GetType(); type != null; type = type.BaseType)
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                FieldInfo field = type.GetField(name, flags);
                if (field != null) { field.SetValue(this, ConvertTo(value.Obj, field.FieldType)); return; }
                PropertyInfo prop = type.GetProperty(name, flags);
                if (prop != null && prop.CanWrite) { prop.SetValue(this, ConvertTo(value.Obj, prop.PropertyType)); return; }
            }
            StandIn.PrintError($"Set: no property '{name}' on {GetType().Name}");
        }

        internal static object ConvertTo(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value)) return value;
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        internal virtual void MarkFreed() => Freed = true;

        /// <summary>
        /// Free only marks the object, and for a node its whole subtree, as freed. The node stays
        /// among its parent's children and in the tree until something removes it, whereas Godot
        /// removes a freed node from its parent.
        /// </summary>
        public void Free() => MarkFreed();

        public void Dispose() => Dispose(true);
        protected virtual void Dispose(bool disposing) { }
    }

    public class RefCounted : GodotObject { }

    public class MainLoop : GodotObject { }

    public static class Engine
    {
        internal static SceneTree Tree { get; set; }
        public static MainLoop GetMainLoop() => Tree;
    }

    public class SceneTree : MainLoop
    {
        internal SceneTree() { Engine.Tree = this; Root = new Window { Name = "root" }; Root.EnterTreeAsRoot(this); }
        public Window Root { get; }
        public void Quit(int exitCode = 0) => StandIn.RequestQuit(exitCode);
    }

    public class Node : GodotObject
    {
        public const long NotificationWMCloseRequest = 1006;

        public enum InternalMode { Disabled, Front, Back }

        private readonly List<Node> _children = new List<Node>();
        private Node _parent;
        private SceneTree _tree;
        private bool _readied;
        private bool? _processing;
        private bool? _physicsProcessing;
        private StringName _name;

        public StringName Name
        {
            get => _name ??= GetType().Name;
            set => _name = value;
        }

        public Node Owner { get; set; }

        public virtual void _Ready() { }
        public virtual void _Process(double delta) { }
        public virtual void _PhysicsProcess(double delta) { }

        public Node GetParent() => _parent;
        public SceneTree GetTree() => _tree;
        public Viewport GetViewport() => _tree?.Root;
        public bool IsInsideTree() => _tree != null;
        public int GetChildCount(bool includeInternal = false) => _children.Count;
        public Node GetChild(int idx, bool includeInternal = false) => _children[idx < 0 ? _children.Count + idx : idx];
        public Collections.Array<Node> GetChildren(bool includeInternal = false) => new Collections.Array<Node>(_children);
        internal List<Node> Children => _children;

        public void AddChild(Node node, bool forceReadableName = false, InternalMode @internal = InternalMode.Disabled)
        {
            if (node._parent != null)
            {
                StandIn.PrintError($"AddChild: {node.Name} already has a parent");
                return;
            }
            string baseName = node.Name;
            string name = baseName;
            for (int i = 2; _children.Any(c => c.Name == name); i++)
                name = baseName + i;
            node.Name = name;
            node._parent = this;
            _children.Add(node);
            if (_tree != null)
            {
                node.PropagateEnter(_tree);
                node.PropagateReady();
            }
        }

        public void RemoveChild(Node node)
        {
            // Removing a node that is not a child of this one is silently ignored here; Godot
            // reports an error.
            if (node._parent != this)
                return;
            _children.Remove(node);
            node._parent = null;
            node.PropagateExit();
        }

        public Node FindChild(string pattern, bool recursive = true, bool owned = true)
        {
            foreach (Node child in _children)
            {
                if ((!owned || child.Owner != null) && Matches(child.Name, pattern))
                    return child;
                if (recursive)
                {
                    Node found = child.FindChild(pattern, true, owned);
                    if (found != null) return found;
                }
            }
            return null;
        }

        private static bool Matches(string name, string pattern)
        {
            string regex = "^" + System.Text.RegularExpressions.Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$";
            return System.Text.RegularExpressions.Regex.IsMatch(name, regex);
        }

        public void QueueFree() => StandIn.QueueFree(this);

        public void SetProcess(bool enable) => _processing = enable;
        public void SetPhysicsProcess(bool enable) => _physicsProcessing = enable;
        public bool IsProcessing() => _processing ?? false;

        internal bool ProcessOn => _readied && _processing == true && !Freed;
        internal bool PhysicsOn => _readied && _physicsProcessing == true && !Freed;

        internal void EnterTreeAsRoot(SceneTree tree) { _tree = tree; _readied = true; }

        private void PropagateEnter(SceneTree tree)
        {
            _tree = tree;
            OnEnterTree();
            foreach (Node child in _children.ToArray())
                child.PropagateEnter(tree);
        }

        private void PropagateExit()
        {
            _tree = null;
            foreach (Node child in _children.ToArray())
                child.PropagateExit();
        }

        // _Ready runs once per node, children before their parent, siblings in order; processing is
        // switched on first for a class that overrides _Process or _PhysicsProcess, as Godot does.
        private void PropagateReady()
        {
            foreach (Node child in _children.ToArray())
                if (child._parent == this) child.PropagateReady();
            if (_readied || Freed) return;
            _readied = true;
            _processing ??= Overrides(nameof(_Process));
            _physicsProcessing ??= Overrides(nameof(_PhysicsProcess));
            StandIn.Guard(_Ready);
        }

        private bool Overrides(string method) =>
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public).DeclaringType != typeof(Node);

        internal virtual void OnEnterTree() { }

        internal override void MarkFreed()
        {
            base.MarkFreed();
            foreach (Node child in _children)
                child.MarkFreed();
        }

        internal string GetPath() => _parent == null ? "/" + Name : _parent.GetPath() + "/" + Name;

        internal void Walk(Action<Node> action)
        {
            action(this);
            foreach (Node child in _children.ToArray())
                if (child._parent == this) child.Walk(action);
        }
    }

    public class Viewport : Node
    {
        public ViewportTexture GetTexture() => new ViewportTexture();
        internal Camera2D CurrentCamera { get; set; }
    }

    public class Window : Viewport { }

    public class CanvasItem : Node
    {
        private bool _visible = true;

        public event Action VisibilityChanged;

        public bool Visible
        {
            get => _visible;
            set
            {
                if (_visible == value) return;
                _visible = value;
                VisibilityChanged?.Invoke();
                foreach (Node child in Children.ToArray())
                    (child as CanvasItem)?.ParentVisibilityChanged();
            }
        }

        private void ParentVisibilityChanged()
        {
            if (!_visible) return;
            VisibilityChanged?.Invoke();
            foreach (Node child in Children.ToArray())
                (child as CanvasItem)?.ParentVisibilityChanged();
        }

        public Color Modulate { get; set; } = new Color(1, 1, 1);
        public Color SelfModulate { get; set; } = new Color(1, 1, 1);
        public bool YSortEnabled { get; set; }

        public void Show() => Visible = true;
        public void Hide() => Visible = false;

        public bool IsVisibleInTree()
        {
            for (Node node = this; node != null; node = node.GetParent())
                if (node is CanvasItem item && !item._visible) return false;
            return IsInsideTree();
        }

        internal virtual Vector2 LocalOrigin => Vector2.Zero;

        internal Vector2 ParentGlobal()
        {
            Node parent = GetParent();
            return parent is CanvasItem item ? item.GlobalOrigin : Vector2.Zero;
        }

        internal Vector2 GlobalOrigin => ParentGlobal() + LocalOrigin;

        /// <summary>Screen position: a Node2D is seen through the current camera (centred on it), a
        /// Control is drawn in screen space.</summary>
        public Transform2D GetGlobalTransformWithCanvas()
        {
            // Only translation is modelled: there is no rotation, scale, camera zoom or camera
            // offset. Example: with the camera at (100, 0), a 1152x648 viewport and a node at
            // (100, 50), the result is (100, 50) - (100, 0) + (576, 324) = (576, 374).
            Vector2 origin = GlobalOrigin;
            if (this is Node2D && GetViewport()?.CurrentCamera is Camera2D camera && camera.IsInsideTree())
                origin = origin - camera.GlobalPosition + StandIn.ViewportSize / 2;
            return new Transform2D(0, origin);
        }

        internal Color EffectiveModulate()
        {
            Color color = SelfModulate;
            for (Node node = this; node != null; node = node.GetParent())
                if (node is CanvasItem item) color *= item.Modulate;
            return color;
        }
    }

    /// <summary>
    /// Only a position is kept, with no rotation or scale as Godot's Node2D has, so GlobalPosition
    /// is just the sum of the positions of the CanvasItem ancestors and of the node itself.
    /// </summary>
    public class Node2D : CanvasItem
    {
        public Vector2 Position { get; set; }
        public Vector2 GlobalPosition
        {
            get => GlobalOrigin;
            set => Position = value - ParentGlobal();
        }
        internal override Vector2 LocalOrigin => Position;
    }

    public class Control : CanvasItem
    {
        public Vector2 Position { get; set; }
        public Vector2 Size { get; set; }
        public Vector2 GlobalPosition
        {
            get => GlobalOrigin;
            set => Position = value - ParentGlobal();
        }
        public void SetPosition(Vector2 position, bool keepOffsets = false) => Position = position;
        internal override Vector2 LocalOrigin => Position;
    }

    public class Label : Control { public string Text { get; set; } = string.Empty; }
    public class RichTextLabel : Control { public string Text { get; set; } = string.Empty; }
    public class Panel : Control { }
    public class NinePatchRect : Control { public Texture2D Texture { get; set; } }
    public class ColorRect : Control { public Color Color { get; set; } = new Color(1, 1, 1); }
    public class TextureRect : Control { public Texture2D Texture { get; set; } }

    /// <summary>
    /// Value is stored as given and is not clamped to MinValue and MaxValue, whereas Godot's Range
    /// clamps it unless it allows greater or lesser values.
    /// </summary>
    public class Range : Control
    {
        public double MinValue { get; set; }
        public double MaxValue { get; set; } = 100;
        public double Value { get; set; }
    }

    public class ProgressBar : Range { }

    public class Sprite2D : Node2D
    {
        public Texture2D Texture { get; set; }
        public bool RegionEnabled { get; set; }
        public Rect2 RegionRect { get; set; }
    }

    /// <summary>The first camera to enter the tree becomes the viewport's current one.</summary>
    public class Camera2D : Node2D
    {
        internal override void OnEnterTree() { if (GetViewport() is Viewport viewport && viewport.CurrentCamera == null) viewport.CurrentCamera = this; }
    }

    public class CollisionShape2D : Node2D { public Shape2D Shape { get; set; } }

    public class TileMap : Node2D
    {
        private readonly Dictionary<(int, Vector2I), int> _cells = new Dictionary<(int, Vector2I), int>();

        /// <summary>
        /// Only the source id is stored per layer and cell; the atlas coordinates and alternative
        /// tile are dropped, unlike Godot's TileMap, which keeps them.
        /// </summary>
        public void SetCell(int layer, Vector2I coords, int sourceId = -1, Vector2I? atlasCoords = null, int alternativeTile = 0)
        {
            if (sourceId < 0) _cells.Remove((layer, coords));
            else _cells[(layer, coords)] = sourceId;
        }

        public int GetCellSourceId(int layer, Vector2I coords, bool useProxies = false) =>
            _cells.TryGetValue((layer, coords), out int id) ? id : -1;
    }

    public class AudioStreamPlayer : Node
    {
        private double _startTime;

        public event Action Finished;
        public AudioStream Stream { get; set; }
        public float VolumeDb { get; set; }
        public bool Playing { get; private set; }

        public void Play(float fromPosition = 0f)
        {
            Playing = Stream != null;
            _startTime = Time.GetUnixTimeFromSystem() - fromPosition;
        }

        public void Stop() => Playing = false;

        /// <summary>Nothing is heard: a stream "ends" once its length has passed.</summary>
        internal void Advance()
        {
            if (!Playing || Stream == null || Time.GetUnixTimeFromSystem() - _startTime < Stream.GetLength())
                return;
            Playing = false;
            Finished?.Invoke();
        }
    }
}
