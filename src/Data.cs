using System;
using System.Collections.Generic;
using System.IO;

using Godot;

using FmodSharp;

using System.Threading.Tasks;

namespace PelroVex;

public static class Data {
	public const int PARTY_LIMIT = 3;
	public const string GFX_PATH = "gfx";
	public const string MAPS_PATH = "maps";
	public const string AUDIO_PATH = "audio";

	private const string RES_MAP_PATH = "res://maps/";
	private const string RES_JSON_PATH = "res://json/";
	private const string ITEMS_JSON_NAME = "items.json";
	private const string STARTUP_JSON_NAME = "startup.json";
	private const string ANIM_JSON_NAME = "animations.json";
	private const string ABILITIES_JSON_NAME = "abilities.json";
	private const string CHARACTERS_JSON_NAME = "characters.json";
	private const string INTERNAL_DEFAULT_JSON_NAME = "default.json";

	/// <summary>
	/// ExportInternalFiles compares these entries with path.GetExtension().ToLower(), which in
	/// Godot has no leading dot, so entries must be lowercase and dot-free; matching files are
	/// saved through the texture instead of copied as raw bytes.
	/// </summary>
	private static readonly List<string> TEXTURE_RESOURCE_EXTENSIONS =
	new() { "png" };

	public static Dictionary<string, Ability> Abilities;
	public static Dictionary<string, Character> Characters;
	/// <summary>
	/// Keyed by the (Id, Group) pair, so one animation id can exist in several groups; a later
	/// entry with the same pair overwrites the earlier one.
	/// </summary>
	public static Dictionary<(string, string), Anim> Animations;
	public static Dictionary<string, AnimGroup> AnimGroups;
	public static Dictionary<string, AudioStream> Sfx;
	public static Dictionary<string, Item> Items;
	public static Dictionary<string, int> Keys;
	public static Dictionary<string, string> StringKeys;
	public static int Gold;
	public static int SaveIndex;
	public static Startup Start;
	public static List<Character> Party;
	public static Dictionary<string, int> Inventory;

	private static List<string> _defaultAudio;
	private static List<string> _defaultSprites;
	/// <summary>
	/// Caches every lookup result, including null, so a sprite that failed to load is not retried.
	/// </summary>
	private static Dictionary<string, Texture2D> _sprites;

	/// <summary>
	/// Creates any missing collection, then clears all four so the same instances are reused across
	/// new games. Needs Start and Characters loaded, which LoadAsync does before calling it.
	/// </summary>
	public static void SetDefault() {
		if (Keys == null) {
			Keys = new Dictionary<string, int>();
		}

		if (Party == null) {
			Party = new List<Character>();
		}
		if (Inventory == null) {
			Inventory = new Dictionary<string, int>();
		}
		if (StringKeys == null) {
			StringKeys = new Dictionary<string, string>();
		}

		Keys.Clear();
		Party.Clear();
		Inventory.Clear();
		StringKeys.Clear();

		Keys["chapter"] = 0;

		SaveIndex = 0;

		// Ids in Start.Party that are not in Characters are skipped without a log.
		foreach (string charId in Start.Party) {
			if (Characters.ContainsKey(charId)) {
				Party.Add(new Character(Characters[charId]));
			}
		}

		// Duplicate ids stack: a startup inventory of two identical item ids gives a count of 2;
		// ids not in Items are dropped by AddToInventory.
		foreach (string itemId in Start.Inventory) {
			AddToInventory(itemId);
		}

		Gold = Start.Gold;

		CTTimer.Reset();
		CTTimer.Start();
	}

	/// <summary>
	/// An id not in Items is ignored; the first add creates the entry at 0 and increments it to 1.
	/// </summary>
	public static void AddToInventory(string id) {
		if (!Items.ContainsKey(id)) {
			return;
		}

		if (!Inventory.ContainsKey(id)) {
			Inventory.Add(id, 0);
		}

		Inventory[id]++;
	}

	/// <summary>
	/// Counts never go below 0: at 1 the call gives 0, and further calls leave it at 0. An
	/// unknown-to-Inventory id gets a 0 entry rather than being left absent.
	/// </summary>
	public static void SubtractFromInventory(string id) {
		if (!Items.ContainsKey(id)) {
			return;
		}

		if (!Inventory.ContainsKey(id)) {
			Inventory.Add(id, 0);
			return;
		}

		if (Inventory[id] > 0) {
			Inventory[id]--;
		}
	}

	public static void Populate(Save save) {
		// SetDefault runs first so Party, Inventory and StringKeys exist; the save then overrides
		// keys, index, string keys, gold, inventory, party and time.
		SetDefault();

		// These replace the dictionaries SetDefault just cleared with the save's own instances, so
		// later writes to Keys, StringKeys and Inventory go into the save object's dictionaries.
		Keys = save.Keys;
		SaveIndex = save.Index;
		StringKeys = save.StringKeys;
		Gold = save.Gold;
		Inventory = save.Inventory;

		// Drops the starting party SetDefault just built, so only saved members remain.
		Party.Clear();
		// Members with an empty or unknown id are skipped; the rest are built from the Characters
		// template and then take the saved Hp, Mp and Xp.
		foreach (MemberState ms in save.Party) {
			if (!string.IsNullOrEmpty(ms.Id) && Characters.ContainsKey(ms.Id)) {
				Character character = new Character(Characters[ms.Id]);
				character.Hp = ms.Hp;
				character.Mp = ms.Mp;
				character.Xp = ms.Xp;

				Party.Add(character);
			}
		}

		// Replaces the reset SetDefault applied, so play time continues from the saved value.
		CTTimer.Set(save.Time);
		CTTimer.Start();
	}

	/// <summary>
	/// Returns false only when the bundled data fails; failed external loads still lead to true. On
	/// false, SetDefault is not reached, so Party, Inventory and Keys may still be null.
	/// </summary>
	public static async Task<bool> LoadAsync() {
		Sfx = new Dictionary<string, AudioStream>();

		_sprites = new Dictionary<string, Texture2D>();
		Animations = new Dictionary<(string, string), Anim>();
		AnimGroups = new Dictionary<string, AnimGroup>();

		Debug.Log("Loading Game Data");

		bool result = await Task.Run(LoadInternalDataAsync);
		if (!result) {
			return false;
		}

		// Runs after the bundled load so the external files' dictionaries replace the bundled
		// ones.
		await Task.Run(LoadExternalData);

		// Must follow the last character load: LoadCharacters builds new Character objects, and
		// abilities attached earlier would be lost with the replaced dictionary.
		await Task.Run(() => {
			CorrelateData();
		});

		SetDefault();

		return true;
	}

	private static async Task<bool> LoadInternalDataAsync() {
		Debug.Log("Loading Internal Data");

		// The && chain short-circuits, so the first failure skips every later file in this order.
		bool success = await Task.Run(() => LoadAnimations(RES_JSON_PATH + ANIM_JSON_NAME))
		&& await Task.Run(() => LoadCharacters(RES_JSON_PATH + CHARACTERS_JSON_NAME))
		&& await Task.Run(() => LoadAbilities(RES_JSON_PATH + ABILITIES_JSON_NAME))
		&& await Task.Run(() => LoadItems(RES_JSON_PATH + ITEMS_JSON_NAME))
		&& await Task.Run(() => LoadStartup(RES_JSON_PATH + STARTUP_JSON_NAME));

		// Runs even when a JSON load above failed, because it is outside the chain.
		bool defaultsLoaded = await LoadInternalDefaultData();

		return success && defaultsLoaded;
	}

	/// <summary>
	/// Load results are ignored here; for characters, abilities, items and startup a broken file
	/// keeps the bundled data, while animations are merged into the bundled entries.
	/// </summary>
	private static async Task LoadExternalData() {
		Debug.Log("Loading External Data");

		string directory = Path.GetDirectoryName(OS.GetExecutablePath()) + "/json/";

		string itemsJsonPath = directory + ITEMS_JSON_NAME;
		string animsJsonPath = directory + ANIM_JSON_NAME;
		string startupJsonPath = directory + STARTUP_JSON_NAME;
		string abilitiesJsonPath = directory + ABILITIES_JSON_NAME;
		string charactersJsonPath = directory + CHARACTERS_JSON_NAME;

		Utility.CheckCreateDirectory(directory);

		Utility.CheckWriteFile(itemsJsonPath, Utility.LoadStringFromFile(RES_JSON_PATH + ITEMS_JSON_NAME));
		Utility.CheckWriteFile(animsJsonPath, Utility.LoadStringFromFile(RES_JSON_PATH + ANIM_JSON_NAME));
		Utility.CheckWriteFile(startupJsonPath, Utility.LoadStringFromFile(RES_JSON_PATH + STARTUP_JSON_NAME));
		Utility.CheckWriteFile(abilitiesJsonPath, Utility.LoadStringFromFile(RES_JSON_PATH + ABILITIES_JSON_NAME));
		Utility.CheckWriteFile(charactersJsonPath, Utility.LoadStringFromFile(RES_JSON_PATH + CHARACTERS_JSON_NAME));

		// Outside standalone builds the copies are written but never read back.
		if (!Utility.IsStandalone()) {
			return;
		}

		await Task.Run(() => {
			LoadItems(itemsJsonPath);
		});
		await Task.Run(() => {
			// LoadAnimations never resets its dictionaries, so external entries overwrite matching
			// (Id, Group) keys and add new ones while keeping the other bundled entries.
			LoadAnimations(animsJsonPath);
		});
		await Task.Run(() => {
			LoadAbilities(abilitiesJsonPath);
		});
		await Task.Run(() => {
			LoadCharacters(charactersJsonPath);
		});
		await Task.Run(() => {
			LoadStartup(startupJsonPath);
		});
	}

	/// <summary>
	/// Reads default.json for the bundled audio and sprite names used as the fallback allow-list,
	/// plus map and export file names; returns false only if that file does not parse.
	/// </summary>
	private static async Task<bool> LoadInternalDefaultData() {
		Debug.Log("Loading Default Sprite Data...");

		Collection collection = Utility.LoadJsonFromFile<Collection>(RES_JSON_PATH + INTERNAL_DEFAULT_JSON_NAME);
		if (collection == null) {
			Debug.Log("Error Loading Default JSON");
			return false;
		}
		collection.Sanitize();

		_defaultAudio = collection.Audio;
		_defaultSprites = collection.Sprites;

		Debug.Log($"{_defaultSprites.Count} Default Sprites Loaded");

		bool doExport = Utility.HasCommandLineArgument("export");

		// In the editor, maps are exported whether or not the export argument is given; with both,
		// maps are written twice.
		if (Utility.IsEditor()) {
			await ExportInternalMaps(collection.Maps);
		}

		if (doExport) {
			List<string> exportFilePaths = new List<string>();
			exportFilePaths.AddRange(collection.ExportFiles);
			foreach (string mapFileName in collection.Maps) {
				// Map names are turned into resource-relative paths, e.g. "town.tmx" becomes
				// "maps/town.tmx".
				exportFilePaths.Add(MAPS_PATH + "/" + mapFileName);
			}
			await ExportInternalFiles(exportFilePaths);
		}

		return true;
	}

	private static async Task ExportInternalMaps(List<string> internalMapNames) {
		Debug.Log("Exporting Default Internal Maps...");
		if (internalMapNames?.Count == 0) {
			return;
		}

		Utility.CheckCreateDirectory(Utility.GetFilePath(MAPS_PATH, string.Empty));

		foreach (string mapName in internalMapNames) {
			string resPath = RES_MAP_PATH + mapName;
			if (Godot.FileAccess.FileExists(resPath)) {
				byte[] resFileBytes = Godot.FileAccess.GetFileAsBytes(resPath);
				string extPath = Utility.GetFilePath(mapName, MAPS_PATH);
				await File.WriteAllBytesAsync(extPath, resFileBytes);
				Debug.Log("Write File: " + extPath);
			}
		}
	}

	private static async Task ExportInternalFiles(List<string> internalFilePaths) {
		Debug.Log("Exporting Default Internal Files...");
		if (internalFilePaths?.Count == 0) {
			return;
		}

		foreach (string path in internalFilePaths) {
			// Creates each file's own subfolder first, e.g. "gfx/hero.png" needs the external gfx
			// folder.
			Utility.CheckCreateDirectory(Utility.GetFilePath(Path.GetDirectoryName(path), string.Empty));
			string exportPath = Utility.GetFilePath(path, "");
			string extension = path.GetExtension().ToLower();

			if (TEXTURE_RESOURCE_EXTENSIONS.Contains(extension)) {
				Utility.SaveResourceTextureAsPng(path, exportPath);
				continue;
			}

			byte[] fileBytes = Utility.LoadResourceFileBytes(path);
			// Null or zero-length data is logged and skipped, so no empty file is written.
			if (fileBytes == null || fileBytes.Length == 0) {
				Debug.Log("Skipping file " + path + " due to failure to load.");
				continue;
			}

			await File.WriteAllBytesAsync(exportPath, fileBytes);
			Debug.Log("Write File: " + exportPath);
		}
	}

	/// <summary>
	/// Adds into the dictionaries LoadAsync created instead of replacing them; the logged count is
	/// the running total.
	/// </summary>
	private static bool LoadAnimations(string path) {
		Debug.Log("Loading Animation Data...");
		Collection collection = Utility.LoadJsonFromFile<Collection>(path);
		if (collection == null) {
			Debug.Log("Error Loading Sprite Animations JSON");
			return false;
		}

		foreach (Anim anim in collection.Animations) {
			Animations[(anim.Id, anim.Group)] = anim;
		}
		foreach (AnimGroup group in collection.AnimGroups) {
			AnimGroups[group.Id] = group;
		}

		Debug.Log($"{Animations.Count} Animations Loaded");

		return true;
	}

	private static bool LoadCharacters(string path) {
		Debug.Log("Loading Character Data...");

		Collection collection = Utility.LoadJsonFromFile<Collection>(path);
		if (collection == null) {
			Debug.Log("Error Loading Character JSON");
			return false;
		}
		// Replaced only once the file has loaded, so a broken external file keeps the bundled data.
		Characters = new Dictionary<string, Character>();

		foreach (Character character in collection.Characters) {
			// Templates start at full health and mana, so a new party member has Hp equal to
			// MaxHp.
			character.Hp = character.MaxHp;
			character.Mp = character.MaxMp;
			Characters[character.Id] = character;
		}

		Debug.Log($"{Characters.Count} Characters Loaded");

		return true;
	}

	private static bool LoadAbilities(string path) {
		Debug.Log("Loading Ability Data...");

		Collection collection = Utility.LoadJsonFromFile<Collection>(path);
		if (collection == null) {
			Debug.Log("Error Loading Ability JSON");
			return false;
		}
		// Replaced only once the file has loaded, so a broken external file keeps the bundled data.
		Abilities = new Dictionary<string, Ability>();

		foreach (Ability ability in collection.Abilities) {
			Abilities[ability.Id] = ability;
		}

		Debug.Log($"{Abilities.Count} Abilities Loaded");

		return true;
	}

	private static bool LoadStartup(string path) {
		Debug.Log("Loading Startup Data...");

		Startup startup = Utility.LoadJsonFromFile<Startup>(path);
		if (startup == null) {
			Debug.Log("Error Loading Startup JSON");
			return false;
		}

		// Start changes only when the file parses, so a broken external startup file leaves the
		// bundled one in place.
		Start = startup;
		Start.Sanitize();

		return true;
	}

	private static bool LoadItems(string path) {
		Debug.Log("Loading Item Data...");

		Collection collection = Utility.LoadJsonFromFile<Collection>(path);
		if (collection == null) {
			Debug.Log("Error Loading Item JSON");
			return false;
		}
		// Replaced only once the file has loaded, so a broken external file keeps the bundled data.
		Items = new Dictionary<string, Item>();

		foreach (Item item in collection.Items) {
			Items[item.Id] = item;
		}

		Debug.Log($"{Items.Count} Items Loaded");

		return true;
	}

	/// <summary>
	/// Links each ability to every character id it lists; unknown ids are logged and skipped, and
	/// the Contains check keeps a character from getting the same ability twice.
	/// </summary>
	private static void CorrelateData() {
		Debug.Log("Correlating data...");

		if (Abilities?.Values == null) {
			Debug.Log("ERROR: No abilities loaded");
			return;
		}

		foreach (Ability ability in Abilities.Values) {
			foreach (string charId in ability.CharacterIds) {
				if (!Characters.ContainsKey(charId)) {
					Debug.Log("ERROR: Invalid Character Id " + charId);
					continue;
				}

				Character character = Characters[charId];
				if (!character.Abilities.Contains(ability)) {
					character.Abilities.Add(ability);
				}
			}
		}

		Debug.Log("Data correlated.");
	}

	/// <summary>
	/// Loads a sprite on first request and returns the cached result afterwards, null included.
	/// </summary>
	public static Texture2D TryGetSprite(string spriteFileName) {
		if (!_sprites.ContainsKey(spriteFileName)) {
			_sprites.Add(spriteFileName, TryLoadSprite(spriteFileName));
		}

		return _sprites[spriteFileName];
	}

	/// <summary>
	/// Not cached: each call reloads. Tries an external Ogg first, then a bundled resource only if
	/// default.json lists the name; otherwise null.
	/// </summary>
	public static AudioStream TryLoadAudio(string filename) {
		AudioStream loadResult = Utility.LoadExternalOgg(filename);

		if (loadResult != null) {
			return loadResult;
		}

		if (!_defaultAudio.Contains(filename)) {
			Debug.Log("Audio doesn't exist: " + filename);
			return null;
		}

		loadResult = Utility.LoadResourceAudio(filename);

		if (loadResult == null) {
			Debug.Log("Audio doesn't exist: " + filename);
		}

		return loadResult;
	}

	/// <summary>
	/// Same external-then-bundled order as TryLoadAudio, but the file is read whole into bytes and
	/// passed to CoreSystem.LoadStreamedSound; returns null when neither source yields bytes.
	/// </summary>
	public static Sound TryLoadMusicModule(string filename) {
		string externalFilePath = Utility.GetFilePath(filename, AUDIO_PATH);
		if (File.Exists(externalFilePath)) {
			return CoreSystem.LoadStreamedSound(File.ReadAllBytes(externalFilePath));
		}

		if (!_defaultAudio.Contains(filename)) {
			Debug.Log("Audio doesn't exist: " + filename);
			return null;
		}

		byte[] loadResult = Utility.LoadResourceAudioFileBytes(filename);

		if (loadResult == null) {
			return null;
		}

		return CoreSystem.LoadStreamedSound(loadResult);
	}

	/// <summary>
	/// Used only by TryGetSprite, which caches what this returns.
	/// </summary>
	private static Texture2D TryLoadSprite(string filename) {
		Texture2D loadResult = Utility.LoadExternalImage(filename);

		if (loadResult != null) {
			return loadResult;
		}

		if (!_defaultSprites.Contains(filename)) {
			Debug.Log("Sprite doesn't exist: " + filename);
			return null;
		}

		loadResult = Utility.LoadResourceImage(filename);

		if (loadResult == null) {
			Debug.Log("Sprite doesn't exist: " + filename);
		}

		return loadResult;
	}
}
