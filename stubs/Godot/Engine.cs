// Stand-in for the Godot 4 engine, written for this project. No renderer, no audio, no real window:
// StandIn.Run keeps the node tree and runs Godot's main loop (physics, process, awaits resumed on the
// main thread), reading the window's key commands from standard input and printing the screen as
// text on `screen`. GD, OS, Input, DisplayServer, Time and ResourceLoader hold only the members the
// game calls. See README.md for the commands.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace Godot
{
    public static class GD
    {
        public static void Print(string what) => Console.WriteLine(what);
        public static void Print(params object[] what) => Console.WriteLine(string.Concat(what.Select(o => o?.ToString())));
        public static void PrintErr(string what) => Console.Error.WriteLine(what);

        public static Resource Load(string path)
        {
            string file = StandIn.GlobalizePath(path);
            if (!File.Exists(file))
            {
                PrintErr("ERROR: Resource file not found: " + path);
                return null;
            }
            string resPath = path.Contains("://") ? path : "res://" + path;
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".png":
                    Image image = Image.FromPng(File.ReadAllBytes(file), resPath);
                    return new CompressedTexture2D { Image = image, ResourcePath = resPath };
                case ".ogg":
                    AudioStreamOggVorbis stream = AudioStreamOggVorbis.LoadFromFile(file);
                    stream.ResourcePath = resPath;
                    return stream;
                default:
                    PrintErr("ERROR: No loader found for resource: " + path);
                    return null;
            }
        }

        public static T Load<T>(string path) where T : class => Load(path) as T;
    }

    public static class ResourceLoader
    {
        public static bool Exists(string path, string typeHint = "") => File.Exists(StandIn.GlobalizePath(path));
    }

    public static class OS
    {
        public static string[] GetCmdlineArgs() => Environment.GetCommandLineArgs().Skip(1).ToArray();
        public static string GetExecutablePath() => Environment.ProcessPath;
        public static string GetUserDataDir() => StandIn.UserDir;
        public static bool HasFeature(string tagName) => tagName == "editor"
            ? GetCmdlineArgs().Contains("--editor")
            : tagName == "standalone" && !GetCmdlineArgs().Contains("--editor");
    }

    public static class Time
    {
        private static readonly Stopwatch _clock = Stopwatch.StartNew();
        public static ulong GetTicksMsec() => (ulong)_clock.ElapsedMilliseconds;
        public static double GetUnixTimeFromSystem() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000.0;
    }

    public static class DisplayServer
    {
        public enum WindowMode { Windowed, Minimized, Maximized, Fullscreen, ExclusiveFullscreen }

        private static WindowMode _mode = WindowMode.Windowed;
        public static WindowMode WindowGetMode(int windowId = 0) => _mode;
        public static void WindowSetMode(WindowMode mode, int windowId = 0) => _mode = mode;
    }

    /// <summary>Actions are those of project.godot's [input] section, pressed by the window's key commands.</summary>
    public static class Input
    {
        public enum MouseModeEnum { Visible, Hidden, Captured, Confined, ConfinedHidden }

        public static MouseModeEnum MouseMode { get; set; }

        private static readonly HashSet<string> _pressed = new HashSet<string>();
        private static readonly HashSet<string> _justPressed = new HashSet<string>();
        private static readonly HashSet<string> _oneFrame = new HashSet<string>();
        internal static HashSet<string> Actions { get; } = new HashSet<string>();

        public static bool IsActionPressed(StringName action, bool exactMatch = false) => _pressed.Contains(action);
        public static bool IsActionJustPressed(StringName action, bool exactMatch = false) => _justPressed.Contains(action);

        public static void ActionPress(StringName action, float strength = 1f)
        {
            if (_pressed.Add(action))
                _justPressed.Add(action);
        }

        public static void ActionRelease(StringName action) => _pressed.Remove(action);

        public static Vector2 GetVector(StringName negativeX, StringName positiveX, StringName negativeY, StringName positiveY, float deadzone = -1f)
        {
            Vector2 v = new Vector2(Strength(positiveX) - Strength(negativeX), Strength(positiveY) - Strength(negativeY));
            return v.Length() > 1 ? v.Normalized() : v;
        }

        private static float Strength(string action) => _pressed.Contains(action) ? 1f : 0f;

        internal static void PressForOneFrame(string action)
        {
            ActionPress(action);
            _oneFrame.Add(action);
        }

        internal static void EndFrame()
        {
            _justPressed.Clear();
            foreach (string action in _oneFrame)
                _pressed.Remove(action);
            _oneFrame.Clear();
        }
    }

    /// <summary>Godot's synchronization context: continuations posted from any thread run on the main
    /// thread between frames.</summary>
    internal sealed class FrameSynchronizationContext : SynchronizationContext
    {
        private readonly ConcurrentQueue<(SendOrPostCallback, object)> _queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

        public override void Post(SendOrPostCallback d, object state) => _queue.Enqueue((d, state));

        public override void Send(SendOrPostCallback d, object state) => Post(d, state);

        public void RunPending()
        {
            for (int count = _queue.Count; count > 0 && !StandIn.Quitting && _queue.TryDequeue(out var item); count--)
                StandIn.Guard(() => item.Item1(item.Item2));
        }
    }

    /// <summary>The stand-in's host: the main loop and the window's commands.</summary>
    public static class StandIn
    {
        private const double FRAME_SECONDS = 1.0 / 60.0;

        private static readonly List<Node> _freeQueue = new List<Node>();
        private static bool _quit;
        private static int _exitCode;

        internal static string ProjectDir { get; private set; } = Directory.GetCurrentDirectory();
        internal static string ProjectName { get; private set; } = "Godot Project";
        internal static string UserDir => Path.Combine(
            Environment.GetEnvironmentVariable("XDG_DATA_HOME") is string xdg && xdg.Length > 0 ? xdg :
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share"),
            "godot", "app_userdata", ProjectName);
        internal static Vector2 ViewportSize { get; private set; } = new Vector2(1152, 648);

        /// <summary>Adds the main scene to the tree's root and runs the main loop until the game quits;
        /// returns the exit code.</summary>
        public static int Run(Node mainScene)
        {
            FrameSynchronizationContext context = new FrameSynchronizationContext();
            SynchronizationContext.SetSynchronizationContext(context);
            ReadProject();

            Thread reader = new Thread(ReadInput) { IsBackground = true };
            ConcurrentQueue<string> commands = new ConcurrentQueue<string>();
            reader.Start(commands);

            SceneTree tree = new SceneTree();
            tree.Root.AddChild(mainScene);

            Stopwatch clock = Stopwatch.StartNew();
            double last = 0;
            double waitUntil = 0;
            while (!_quit)
            {
                double now = clock.Elapsed.TotalSeconds;
                double delta = Math.Min(now - last, 0.25);
                last = now;

                if (now >= waitUntil && commands.TryDequeue(out string command))
                    waitUntil = HandleCommand(tree, command.Trim(), now);

                tree.Root.Walk(node => { if (node.PhysicsOn) Guard(() => node._PhysicsProcess(FRAME_SECONDS)); });
                // As in Godot, the pass runs over the nodes processing when it starts: one switched on
                // during the pass waits for the next frame.
                List<Node> processing = new List<Node>();
                tree.Root.Walk(node => { if (node.ProcessOn) processing.Add(node); });
                processing.ForEach(node => { if (node.ProcessOn && node.IsInsideTree()) Guard(() => node._Process(delta)); });
                tree.Root.Walk(node => (node as AudioStreamPlayer)?.Advance());
                Input.EndFrame();
                context.RunPending();
                FreeQueued();

                double sleep = FRAME_SECONDS - (clock.Elapsed.TotalSeconds - now);
                if (sleep > 0) Thread.Sleep(TimeSpan.FromSeconds(sleep));
            }
            Console.Out.Flush();
            return _exitCode;
        }

        internal static bool Quitting => _quit;

        internal static void RequestQuit(int exitCode)
        {
            if (_quit) return;
            _quit = true;
            _exitCode = exitCode;
        }

        internal static void QueueFree(Node node)
        {
            if (!_freeQueue.Contains(node)) _freeQueue.Add(node);
        }

        private static void FreeQueued()
        {
            foreach (Node node in _freeQueue.ToArray())
            {
                node.GetParent()?.RemoveChild(node);
                node.Free();
            }
            _freeQueue.Clear();
        }

        /// <summary>An exception in game code is printed and the loop goes on, as in Godot.</summary>
        internal static void Guard(Action action)
        {
            try { action(); }
            catch (Exception e) { PrintError(e.ToString()); }
        }

        internal static void PrintError(string message) => Console.Error.WriteLine("ERROR: " + message);

        internal static string GlobalizePath(string path)
        {
            if (path.StartsWith("res://")) return Path.Combine(ProjectDir, path.Substring(6));
            if (path.StartsWith("user://")) return Path.Combine(UserDir, path.Substring(7));
            return path;
        }

        /// <summary>project.godot is found as Godot finds it: in the working directory, else upward
        /// from the executable's folder.</summary>
        private static void ReadProject()
        {
            string dir = Directory.GetCurrentDirectory();
            if (!File.Exists(Path.Combine(dir, "project.godot")))
            {
                dir = Path.GetDirectoryName(Environment.ProcessPath);
                while (dir != null && !File.Exists(Path.Combine(dir, "project.godot")))
                    dir = Path.GetDirectoryName(dir);
            }
            if (dir == null)
            {
                PrintError("project.godot not found");
                return;
            }
            ProjectDir = dir;
            string section = string.Empty;
            float width = ViewportSize.X, height = ViewportSize.Y;
            foreach (string line in File.ReadAllLines(Path.Combine(dir, "project.godot")))
            {
                Match match;
                if ((match = Regex.Match(line, @"^\[(\w+)\]")).Success) section = match.Groups[1].Value;
                else if ((match = Regex.Match(line, "^config/name=\"(.*)\"")).Success) ProjectName = match.Groups[1].Value;
                else if ((match = Regex.Match(line, @"^window/size/viewport_width=(\d+)")).Success) width = float.Parse(match.Groups[1].Value);
                else if ((match = Regex.Match(line, @"^window/size/viewport_height=(\d+)")).Success) height = float.Parse(match.Groups[1].Value);
                else if (section == "input" && (match = Regex.Match(line, @"^(\w+)=")).Success) Input.Actions.Add(match.Groups[1].Value);
            }
            ViewportSize = new Vector2(width, height);
            Directory.CreateDirectory(UserDir);
        }

        private static void ReadInput(object state)
        {
            ConcurrentQueue<string> commands = (ConcurrentQueue<string>)state;
            string line;
            while ((line = Console.In.ReadLine()) != null)
                commands.Enqueue(line);
        }

        private static double HandleCommand(SceneTree tree, string command, double now)
        {
            string[] words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return now;
            switch (words[0])
            {
                case "screen":
                    PrintScreen(tree);
                    break;
                case "quit":
                    tree.Root.Walk(node => Guard(() => node._Notification((int)Node.NotificationWMCloseRequest)));
                    RequestQuit(0);
                    break;
                case "wait" when words.Length > 1:
                    return now + double.Parse(words[1], CultureInfo.InvariantCulture);
                case "hold" when words.Length > 1 && Input.Actions.Contains(words[1]):
                    Input.ActionPress(words[1]);
                    break;
                case "release" when words.Length > 1 && Input.Actions.Contains(words[1]):
                    Input.ActionRelease(words[1]);
                    break;
                default:
                    if (Input.Actions.Contains(words[0])) Input.PressForOneFrame(words[0]);
                    else PrintError("stand-in: unknown command: " + command);
                    break;
            }
            return now;
        }

        private static readonly Regex HIDDEN_TEXT = new Regex(@"\[color=#[0-9a-fA-F]{6}00\].*?\[/color\]", RegexOptions.Singleline);
        private static readonly Regex BBCODE = new Regex(@"\[/?[a-z]+(=[^\]]*)?\]");

        /// <summary>What a player would see: each visible node that shows something, in tree order,
        /// then the audio that plays.</summary>
        private static void PrintScreen(SceneTree tree)
        {
            Console.WriteLine($"window: {DisplayServer.WindowGetMode()}, mouse: {Input.MouseMode}");
            List<string> audio = new List<string>();
            tree.Root.Walk(node =>
            {
                if (node is AudioStreamPlayer player && player.Playing)
                    audio.Add($"audio {node.GetPath()}: {player.Stream?.ResourcePath} {Vector2.Num(player.VolumeDb)} dB");
                if (node is not CanvasItem item || !item.IsVisibleInTree()) return;
                string shown = node switch
                {
                    Label label when label.Text.Length > 0 => $"label \"{label.Text}\"",
                    RichTextLabel rich => RichText(rich.Text),
                    ColorRect rect => $"color {rect.Color}",
                    TextureRect texture when texture.Texture != null => $"texture {texture.Texture.ResourcePath}",
                    ProgressBar bar => $"bar {Vector2.Num((float)bar.Value)}/{Vector2.Num((float)bar.MaxValue)}",
                    Sprite2D sprite when sprite.Texture != null => $"sprite {sprite.Texture.ResourcePath} at {sprite.GlobalPosition}" +
                        (sprite.RegionEnabled ? $" region {sprite.RegionRect}" : string.Empty),
                    Node2D node2D and not Sprite2D => $"at {node2D.Position}",
                    _ => null,
                };
                if (shown == null) return;
                if (node is Control control) shown += $" at {control.GlobalPosition}";
                Color modulate = item.EffectiveModulate();
                string tint = modulate == new Color(1, 1, 1) || node is ColorRect ? string.Empty : $" modulate {modulate}";
                Console.WriteLine($"{node.GetPath()}: {shown}{tint}");
            });
            audio.ForEach(Console.WriteLine);
            Console.WriteLine("end of screen");
        }

        /// <summary>Rich text as shown: transparent spans and tags left out, the last lines that fit.</summary>
        private static string RichText(string text)
        {
            string plain = BBCODE.Replace(HIDDEN_TEXT.Replace(text, string.Empty), string.Empty);
            string[] lines = plain.TrimEnd('\n').Split('\n');
            if (lines.Length > 12) lines = lines[^12..];
            return plain.Length == 0 ? null : "text \"" + string.Join("\\n", lines) + "\"";
        }
    }
}
