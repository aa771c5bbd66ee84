using System.Collections.Generic;
using System.IO;
using System.Text.Json.Serialization;

namespace PelroVex;

/// <summary>
/// One save slot, stored as JSON in the user data folder as save{Index}.json. X and Y are the
/// leader's position in pixels.
/// </summary>
public class Save {
	private const string CHAPTER_KEY = "chapter";

	public int X { get; set; }
	public int Y { get; set; }
	public int Gold { get; set; }
	public Dictionary<string, int> Keys { get; set; }
	public string Map { get; set; }
	public string Location { get; set; }
	public string Time { get; set; }
	public int Index { get; set; }
	public Dictionary<string, string> StringKeys { get; set; }
	public Dictionary<string, int> Inventory { get; set; }
	public List<MemberState> Party { get; set; }

	/// <summary>
	/// The "chapter" key, or -1 for a slot that was never saved.
	/// </summary>
	[JsonIgnore]
	public int ChapterIndex => Keys != null && Keys.TryGetValue(CHAPTER_KEY, out int chapter) ? chapter : -1;

	[JsonIgnore]
	public string ChapterName => ChapterIndex < 0 ? "Empty" : $"Chapter {ChapterIndex + 1}";

	public void Sanitize() {
		if (Keys == null) {
			Keys = new Dictionary<string, int>();
		}
		if (StringKeys == null) {
			StringKeys = new Dictionary<string, string>();
		}
		if (Inventory == null) {
			Inventory = new Dictionary<string, int>();
		}
		if (Party == null) {
			Party = new List<MemberState>();
		}

		Map ??= string.Empty;
		Location ??= string.Empty;
		Time ??= string.Empty;
	}

	public bool SaveToDisk() {
		string path = GetPath(Index);
		Utility.CheckCreateDirectory(Path.GetDirectoryName(path));

		string json = Utility.SerializeJson(this);
		if (string.IsNullOrEmpty(json)) {
			return false;
		}

		return Utility.WriteFile(path, json);
	}

	public static bool FileExists(int index) {
		return File.Exists(GetPath(index));
	}

	/// <summary>
	/// A slot never written, or one that cannot be read, gives an empty save.
	/// </summary>
	public static Save Load(int index) {
		Save save = null;
		if (FileExists(index)) {
			save = Utility.LoadJsonFromFile<Save>(GetPath(index));
		}

		save ??= new Save();
		save.Sanitize();
		return save;
	}

	private static string GetPath(int index) {
		return Utility.GetUserDataFilepath($"save{index}.json");
	}
}
