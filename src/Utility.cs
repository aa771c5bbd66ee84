using System;
using System.Text.Json;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using Godot;
using PelroVex.Tiled;
using FileAccess = Godot.FileAccess;

namespace PelroVex;

public static class Utility {
	public const string EDITOR_FLAG = "editor";

	/// <summary>
	/// One shared generator, created once by the static constructor and used only by RandomRange.
	/// </summary>
	static Random _random;
	static Utility() {
		_random = new Random();
	}
	
	public static void SaveScreenshot(Node node) {
		Viewport viewport = node.GetViewport();
		// UTC ticks give each call its own filename, so earlier screenshots are not overwritten.
		string filepath = GetExeDirectoryFilePath("screenshot_" + DateTime.UtcNow.Ticks + ".png");
		viewport.GetTexture().GetImage().SavePng(filepath);
		Debug.Log("Saved Screenshot " + filepath);
	}

	public static float GetDbFromPercent(float percent) {
		// 8.69 times the natural log approximates 20·log10, turning linear amplitude into
		// decibels: 1 gives 0 dB, 0.5 gives about -6 dB, and 0 gives negative infinity. Inputs
		// outside 0 to 1 are clamped first.
		return 8.69f * Mathf.Log(Mathf.Clamp(percent, 0f, 1f));
	}
	
	public static bool IsFullscreen() {
		return DisplayServer.WindowGetMode() == DisplayServer.WindowMode.Fullscreen;
	}
	public static void ToggleFullscreen() {
		// Any mode other than fullscreen, such as maximized, switches to fullscreen; fullscreen
		// always returns to windowed.
		DisplayServer.WindowSetMode(IsFullscreen() ? DisplayServer.WindowMode.Windowed : DisplayServer.WindowMode.Fullscreen);
	}

	public static void SaveResourceTextureAsPng(string resourcePath, string outputPath) {
		try {
			// A failed load or save is caught and logged, so callers get no signal beyond the log.
			Texture2D res = GD.Load<Texture2D>(resourcePath);
			res.GetImage().SavePng(outputPath);
			Debug.Log("Write File: " + outputPath);
		} catch(Exception e) {
			Debug.Log("Failed to write resource PNG: " + e.Message);
		}
	}
	public static bool HasCommandLineArgument(string argument) {
		string[] args = OS.GetCmdlineArgs();
		// Matches only whole arguments, case-sensitively.
		foreach(string arg in args) {
			if(arg == argument)
				return true;
		}

		return false;
	}

	public static string GetNodeMetaString(Node node, string name){
        // Missing metadata falls back to empty string here, 0 for floats and false for bools.
        return node.HasMeta(name) ? node.GetMeta(name).AsString() : string.Empty;
    }

	public static float GetNodeMetaFloat(Node node, string name){
        return node.HasMeta(name) ? (float)node.GetMeta(name).AsDouble() : 0f;
    }

	public static bool GetNodeMetaBool(Node node, string name) {
		return node.HasMeta(name) ? node.GetMeta(name).AsBool() : false;
	}

	public static bool LooksLikeJson(string str) {
		// Only checks that a matching pair of brackets appears somewhere, not their order or
		// validity, so "a}b{" also passes.
		return !string.IsNullOrEmpty(str) && ((str.Contains('{') && str.Contains('}')) || (str.Contains('[') && str.Contains(']')));
	}

	public static Shape2D FindChildShape(Node node) {
		Godot.Collections.Array<Node> children = node.GetChildren();
		foreach(Node child in children) {
			// Only direct children are searched, and the first CollisionShape2D wins.
			if(child is CollisionShape2D collisionShape)
				return collisionShape.Shape;
		}
		return null;
	}

	public static Vector2 GetNode2DCenter(Node2D node) {
		Rect2 rect = GetNode2DRect(node);
		
		// Half the shape's size is added to the node's Position, not to the rect's own position:
		// Position (10,20) with size (4,6) gives (12,23). With no shape the size is zero, so the
		// result is Position itself.
		return new Vector2(node.Position.X + (rect.Size.X / 2f), node.Position.Y + (rect.Size.Y / 2f));
	}

	public static Rect2 GetNode2DRect(Node2D node) {
		Shape2D shape = FindChildShape(node);
		if(shape == null) {
			// No collision shape yields a zero-size rect at the node's position.
			return new Rect2(node.Position, Vector2.Zero);
		}

		// This rect is in the shape's own local coordinates and is not offset by the node's
		// Position.
		return shape.GetRect();
	}
	
	public static async Task WaitForSeconds(double seconds) {
		// Zero or negative durations complete at once; the delay is wall-clock time via
		// Task.Delay.
		if(seconds <= 0.0) {
			return;
		}
        await Task.Delay(TimeSpan.FromSeconds(seconds));
    }

	public static int RandomRange(int min, int inclusiveMax) {
		// Random.Next excludes its upper bound, so adding 1 makes inclusiveMax reachable:
		// RandomRange(1,6) calls Next(1,7) and yields 1 to 6.
		return _random.Next(min, inclusiveMax+1);
	}

	public static string GetFilePath(string filename, string subdir = "") {
        // Subdirectory paths are joined with a forward slash, so external assets resolve under folders
        // such as "audio" beside the executable.
        string finalName = string.IsNullOrEmpty(subdir) ? filename : subdir + "/" + filename;
        return GetExeDirectoryFilePath(finalName);
    }

    public static string GetExeDirectoryFilePath(string filename) {
        string exeDir = Path.GetDirectoryName(OS.GetExecutablePath());
        string filepath = exeDir + "/" + filename;
        return filepath;
    }

    public static string GetUserDataFilepath(string filename) {
        return OS.GetUserDataDir() + "/" + filename;
    }

    public static AudioStreamOggVorbis LoadExternalOgg(string filename) {        
        // A missing file returns null silently; only a failed decode is logged.
        string filepath = GetFilePath(filename, Data.AUDIO_PATH);
        if (!File.Exists(filepath))
            return null;

        try {
            return AudioStreamOggVorbis.LoadFromFile(filepath);

        } catch {
            Debug.Log("Failed to load OGG: " + filepath);
            return null;
        }
    }

    public static Node2D LoadExternalMap(string filename) {
        string filepath = GetFilePath(filename, Data.MAPS_PATH);

        try {
            // No existence check here; any exception from the import is logged and turned into
            // null.
            return Importer.Import(filepath);
        } catch {
            Debug.Log("Failed to load map: " + filepath);
            return null;
        }
    }

    public static Texture2D LoadExternalImage(string filename) {
        string filepath = GetFilePath(filename, Data.GFX_PATH);
        if(!File.Exists(filepath))
            return null;
        try {
            Image image = Image.LoadFromFile(filepath);
            // A null image from the loader also returns null rather than an empty texture.
            return image == null ? null : ImageTexture.CreateFromImage(image);

        } catch {
            Debug.Log("Failed to load image: " + filepath);
            return null;
        }
    }

    public static Texture2D LoadResourceImage(string filename) {
        try {
            string resFilename = "res://gfx/" + filename;
            if (!ResourceLoader.Exists(resFilename))
                return null;
            return GD.Load<Texture2D>(resFilename);

        } catch {
            return null;
        }
    }

    public static byte[] LoadResourceAudioFileBytes(string filename) {
        return LoadResourceFileBytes("audio/" + filename);
    }

    public static AudioStream LoadResourceAudio(string filename) {
        try {
            string resFilename = "res://audio/" + filename;
            if (!ResourceLoader.Exists(resFilename))
                return null;
            return GD.Load<AudioStream>(resFilename);

        } catch {
            return null;
        }
    }

    public static byte[] LoadResourceFileBytes(string filename) {
        string finalFilename = "res://" + filename;
        if (!ResourceLoader.Exists(finalFilename) && !FileAccess.FileExists(finalFilename))
            return null;
        return LoadFileBytes(finalFilename);
    }

    public static byte[] LoadFileBytes(string filepath) {
        try {
            return FileAccess.GetFileAsBytes(filepath);
        } catch {
            return null;
        }
    }

	public static string LoadStringFromFile(string path) {
		// A missing file yields an empty string, which LoadJsonFromString then fails to parse, so
		// LoadJsonFromFile returns default(T).
		if (!FileAccess.FileExists(path))
            return string.Empty;
		return FileAccess.GetFileAsString(path);
	}

	public static bool IsStandalone() {
		return !IsEditor();
	}

	public static bool IsEditor() {
        return OS.HasFeature(EDITOR_FLAG);
    }

	public static bool CheckWriteFile(string path, string data) {
        // Never overwrites: returns false both when the file exists and when writing fails.
        if(File.Exists(path))
            return false;

		return WriteFile(path, data);
	}

	public static bool WriteFile(string path, string data) {
        try {
            Debug.Log("Write File: " + path);
            File.WriteAllText(path, data);
            return true;

        } catch {
            return false;
        }
    }

    public static bool CheckCreateDirectory(string dir) {
        // Returns true only when this call created the directory; CreateDirectory also makes
        // missing parent folders.
        if (!Directory.Exists(dir)) {
            Debug.Log("Create Directory: " + dir);
            Directory.CreateDirectory(dir);
            return true;
        }
        return false;
    }

	public static T LoadJsonFromFile<T>(string path) {
        return LoadJsonFromString<T>(LoadStringFromFile(path));
    }

	public static T LoadJsonFromString<T>(string str) {
        try {
            return JsonSerializer.Deserialize<T>(str);
        } catch {
            return default(T);
        }
    }

    public static string SerializeJson(object obj) {
		// Null input and serialization failures both give an empty string.
		if(obj == null)
			return string.Empty;

        try {
            return JsonSerializer.Serialize(obj);
        } catch {
            return string.Empty;
        }
    }

    // Writes the file to UserData, falling back to the executable directory, and returns its path
    // Fails: Gives a string.Empty result

    public static string WriteDllAndReturnPath(string dllName) {
        byte[] srcBytes = LoadResourceFileBytes(dllName);
        if (srcBytes == null)
            return string.Empty;

        // Write to path
        string path = GetUserDataFilepath(dllName);
        // User data is tried first; the executable directory is used only if that write fails.
        if (TryWriteToPath(path, srcBytes))
            return path;

        path = GetExeDirectoryFilePath(dllName);
        if (TryWriteToPath(path, srcBytes))
            return path;
        
        return string.Empty;
    }

    public static bool TryWriteToPath(string path, byte[] bytes) {
        // Check existing binary, write if needed
        if(File.Exists(path)) {
            byte[] existingBytes = LoadFileBytes(path);
            // Identical existing content counts as success without rewriting the file.
            if (bytes.AsSpan().SequenceEqual(existingBytes)) {
                return true; // Already written
            }
        }

        using FileAccess file = FileAccess.Open(path, FileAccess.ModeFlags.Write);
        // Open returns null when the path cannot be written, which triggers the fallback path in
        // the caller.
        if (file == null)
            return false;
        
        file.StoreBuffer(bytes);
        // Closing flushes the buffer before reporting success.
        file.Close();
        return true;
    }
}
