/*
 * Keeps the state of the currently loaded map in static fields: its obstruction grid, its entities
 * and party, its music, its scripts and the camera bounds. Static members reach the scene node
 * through _instance, which _Ready sets, so they need that node to be ready first. LoadWorldMap
 * reads the map's properties, turns the nodes in its entity layer into Entity instances, builds
 * the obstruction grid and then adds the map as a child. MapSwitch and MapSwitchAsync wrap that
 * load by spawning the party, running the fader and then the MapStart script. SaveGame and
 * LoadGame move the party, position and map between Data and Save files.
 */
namespace PelroVex;

using Godot;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

public partial class World : Node2D
{
    #region dictionary keys
    /// <summary>
    /// PROP_NAME and PROP_VALUE are the keys of each map property dictionary. ENTITY and PARTY_SPOT
    /// are compared with Props.Type in BattleTriggered.
    /// </summary>
    public const string ENTITY = "Entity";
    public const string TRIGGER = "Trigger";
    public const string PROP_NAME = "name";
    public const string PROP_DATA = "data";
    public const string PROP_MUSIC = "music";
    public const string PROP_VALUE = "value";
    #endregion

    #region node metadata
    /// <summary>
    /// EntityLayer and ObsLayer are node names searched recursively in the map. MapStart is the
    /// script group run after each map switch.
    /// </summary>
    public const string MAP_START = "MapStart";
    public const string MAP_WIDTH = "MapWidth";
    public const string MAP_HEIGHT = "MapHeight";
    public const string PARTY_SPOT = "PartySpot";
    public const string ENTITY_LAYER = "EntityLayer";
    public const string OBSTRUCTION_LAYER = "ObsLayer";
    public const string MAP_PROPERTIES = "MapProperties";
    public const string PROP_MUSIC_VOLUME = "musicvolume";
    #endregion

    /// <summary>
    /// Set while MapSwitchAsync loads and cleared once the party is placed. BattleTriggered does
    /// nothing while it is set.
    /// </summary>
    public static bool Paused { get; set; }

    /// <summary>
    /// Filled by SpawnParty from Data.Party. Only index 0 is marked Controlled; the others follow
    /// it.
    /// </summary>
    public static List<Entity> Party { get; set; }
    public static Entity? Player
    {
        get
        {
            if (Party?.Count == 0)
                return null;
        
            return Party[0];
        }
    }

    public const float TILE_SIZEF = 16f;
    private const int SCREEN_WIDTH = 320;
    private const int SCREEN_HEIGHT = 240;

    /// <summary>
    /// Half the 320x240 screen, (160, 120): the smallest camera centre that keeps the view from
    /// showing space left of or above the map.
    /// </summary>
    private static readonly Vector2 MIN_TOP_LEFT = new Vector2(SCREEN_WIDTH / 2, SCREEN_HEIGHT / 2);

    private static World? _instance;

    [Export]
    private Camera2D _camera;
    [Export]
    private PackedScene _entityNode;
    private Node2D? _map;       // loaded map
    private Node2D? _entityLayer;
    
    // static cache
    private static int _width;
    private static int _height;
    /// <summary>
    /// Sized to the map's tile dimensions on each load; the 100x100 grid serves only until the
    /// first map is loaded.
    /// </summary>
    private static bool[,] _obs = new bool[100, 100];
    private static string? _music;
    private static string? _currentMap;
    private static float _musicVolume;
    private static Collection _mapData;
    /// <summary>
    /// Largest allowed camera centre. _Ready sets it equal to MIN_TOP_LEFT, which pins the camera
    /// until a map sets the real bound.
    /// </summary>
    private static Vector2 _bottomRight;

    private static List<Entity> _battleTriggeredEnemies = new List<Entity>();
    private static List<Entity> _entities;

    public override void _Ready()
    {
        _bottomRight = MIN_TOP_LEFT;
        Party = new List<Entity>();
        _entities = new List<Entity>();
        _instance = this;
        SetProcess(false);
    }

    public override void _Notification(int code)
    {
        // Music is cleaned up before the tree quits.
        if (code == NotificationWMCloseRequest)
        {
            Debug.Log("Quit App");
            OnAppExit();
            GetTree().Quit();
        }
    }

    // game methods

    public static bool SaveGame()
    {
        // Needs a spawned Player and a current map. Position is truncated to whole pixels, and
        // Location drops the last four characters of the filename, so "cave.map" becomes "cave".
        Save save = new Save()
        {
            X = (int)Player.Position.X,
            Y = (int)Player.Position.Y,
            Gold = Data.Gold,
            Keys = Data.Keys,
            Map = _currentMap,
            Location = _currentMap.Substring(0, _currentMap.Length - 4),
            Time = CTTimer.GetElapsedText(),
            Index = Data.SaveIndex,
            StringKeys = Data.StringKeys,
            Inventory = Data.Inventory
        };

        save.Sanitize();

        // Member stats come from Data.Party, not from the world entities, so members beyond
        // PARTY_LIMIT are saved as well.
        foreach (Character member in Data.Party)
        {
            save.Party.Add(new MemberState() {
                Id = member.Id,
                Level = member.Level,
                Xp = member.Xp,
                Hp = member.Hp,
                Mp = member.Mp,
                MaxHp = member.MaxHp,
                MaxMp = member.MaxMp
            });
        }

        return save.SaveToDisk();
    }

    public static bool LoadGame(int index)
    {
        // A missing file or an empty map name returns false before Data is touched. Once
        // Data.Populate runs, a failed map switch still leaves Data changed.
        if (!Save.FileExists(index))
            return false;

        Save save = Save.Load(index);
        if (string.IsNullOrEmpty(save.Map))
            return false;

        Data.Populate(save);
            
        return MapSwitch(save.Map, new Vector2(save.X, save.Y));
    }

    private static void OnAppExit()
    {
        Music.Cleanup();
    }

    // world interaction methods
    public static bool GetObs(int x, int y)
    {
        // Any tile outside the grid counts as obstructed, so negative or too-large coordinates
        // block movement.
        if (x < 0 || y < 0 || x >= _obs.GetLength(0) || y >= _obs.GetLength(1))
            return true;

        return _obs[x, y];
    }

    public static bool GetObs(float x, float y)
    {
        // Pixel positions map to tiles by dividing by 16 and rounding down, so (40, 20) falls in
        // tile (2, 1) and (-5, 20) in tile (-1, 1), off the map.
        return GetObs(Mathf.FloorToInt(x / TILE_SIZEF), Mathf.FloorToInt(y / TILE_SIZEF));
    }

    public static bool GetObs(Vector2 position)
    {
        return GetObs(position.X, position.Y);
    }

    // metadata
    public static Collection MapData => _mapData;

    /// <summary>
    /// Returns the first match in _entities order. Followers and the entity doing the check never
    /// block.
    /// </summary>
    public static Entity? GetEntObs(Entity entity, Rect2 rect)
    {
        foreach (Entity ent in _entities)
        {
            if (ent != entity && !ent.IsFollower && ent.Intersects(rect))
                return ent;
        }

        return null;
    }

    public static Camera2D Camera
    {
        get { return _instance._camera; }
    }

    /// <summary>
    /// Pauses and fades before the load. If the load fails, it hides the fader at once and unpauses
    /// without spawning anyone. _currentMap changes only on success, after the MapStart script has
    /// run.
    /// </summary>
    public static async Task<bool> MapSwitchAsync(string filename, Vector2 position)
    {
        Paused = true;
        Textbox.ForceClose();
        await Fader.FadeInAsync(2);

        if (!LoadMap(filename))
        {
            Fader.HideImmediate();
            Paused = false;
            return false;
        }

        SpawnWorldParty(position);
        await Fader.FadeOutAsync(2);
                
        Paused = false;

        AutoExec();
        _currentMap = filename;
        return true;
    }

    /// <summary>
    /// Skips the pause and the fade before loading. It only fades after placing the party.
    /// </summary>
    public static bool MapSwitch(string filename, Vector2 position)
    {
        if (!LoadMap(filename))
            return false;

        Textbox.ForceClose();
        SpawnWorldParty(position);
        Paused = false;
        Fader.FadeOut(2);

        AutoExec();
        _currentMap = filename;
        return true;
    }

    public static void ClearMap()
    {
        _instance.Clear();
    }

    public static void ResumeMusic()
    {
        Music.PlayStream(_music, _musicVolume);
    }

    /// <summary>
    /// Enemies are the entities of type Entity with this BattleId, and PartySpot entities with the
    /// same id give the party's places. No party, a paused world or no matching enemy returns false
    /// with nothing changed.
    /// </summary>
    public static bool BattleTriggered(string id)
    {
        if (Paused || Party.Count == 0)
            return false;

        _battleTriggeredEnemies.Clear();

        foreach (Entity enemy in _entities)
        {
            if (enemy.Props.BattleId == id && enemy.Props.Type == ENTITY)
                _battleTriggeredEnemies.Add(enemy);
        }

        if (_battleTriggeredEnemies.Count == 0)
            return false;

        for (int i = 0; i < Party.Count; i++)
        {
            Party[i].Controlled = false;
            Party[i].FollowTarget = null;
        }

        Textbox.ForceClose();

        Vector2 avgPosition = Vector2.Zero;
        int avgLength = 0;

        List<Vector2> partySpots = new List<Vector2>();
        foreach (Entity spot in _entities)
        {
            if (spot.Props.BattleId == id && spot.Props.Type == PARTY_SPOT)
            {
                partySpots.Add(spot.Position);
                avgPosition += spot.Position;
                avgLength++;
            }
        }

        // Spots are matched by index: member i runs to spot i, facing the first enemy. Members
        // beyond the spot count stay where they are.
        for (int i = 0; i < Party.Count; i++)
        {
            Party[i].Controlled = false;
            Party[i].FollowTarget = null;
            if (partySpots.Count > i)
                Party[i].RunToPosition(partySpots[i], _battleTriggeredEnemies[0].Position, 10f);
        }

        foreach (Entity enemy in _battleTriggeredEnemies)
        {
            avgPosition += enemy.Position;
            avgLength++;
        }

        // The camera aims at the mean of all spots and enemies, e.g. spots (0,0) and (32,0) with
        // an enemy at (64,30) give (32,10). The enemy check above keeps the divisor at least one.
        avgPosition /= avgLength;

        // Not awaited, so the battle starts while the camera is still moving.
        LerpCameraAsync(avgPosition);

        Battle.PopulateParty(Party);
        Battle.PopulateEnemies(_battleTriggeredEnemies);
        Battle.Start();

        return true;
    }

    public static void UpdateCamera(Vector2 position)
    {
        _instance.SetCameraPosition(position);
    }

    /// <summary>
    /// Each 0.01 s step covers a quarter of the remaining distance, so 100 px becomes 75, then
    /// 56.25 and so on. Once within 2 px it snaps to the clamped target.
    /// </summary>
    public static async Task LerpCameraAsync(Vector2 target)
    {
        target = GetClampedCameraPosition(target);

        while (_instance._camera.Position.DistanceTo(target) > 2)
        {
            UpdateCamera(_instance._camera.Position.Lerp(target, 0.25f));
            await Utility.WaitForSeconds(0.01);
        }

        UpdateCamera(target);
    }

    public void SetCameraPosition(Vector2 position)
    {
        _camera.Position = GetClampedCameraPosition(position);
    }

    /// <summary>
    /// For a 40x30 tile map, _bottomRight is (640-160, 480-120) = (480, 360), so the camera centre
    /// x stays within 160..480 and y within 120..360.
    /// </summary>
    public static Vector2 GetClampedCameraPosition(Vector2 position)
    {
        // clamp the position between the minimum top left and max bottom right of the current map
        return position.Clamp(MIN_TOP_LEFT, _bottomRight);
    }

    public static bool LoadMap(string filename)
    {
        return _instance.LoadWorldMap(filename);
    }

    // instance methods
    private void Clear()
    {
        // Only the map node is freed here. Party and entity lists are emptied so no stale
        // references remain.
        if (_map != null)
        {
            RemoveChild(_map);
            _map.QueueFree();
            _map = null;
            _entityLayer = null;
        }

        _entities.Clear();
        Party.Clear();
    }

    public bool LoadWorldMap(string filename)
    {
        // A failed load returns false and leaves the current map as it is.
        Node2D? node = Utility.LoadExternalMap(filename);
        if (node == null)
            return false;

        if (_map != null)
        {
            _map.QueueFree();
            _map = null;
            _entityLayer = null;
        }

        _map = node;
        if (_map == null)
        {
            return false;
        }

        // All three steps read _map before it joins the tree. The entity nodes are replaced and
        // the ObsLayer TileMap is removed first, so neither reaches the scene.
        LoadMapProperties();
        LoadMapEntities();
        LoadMapObstructions();
        AddChild(_map);

        return true;
    }

    private void LoadMapEntities()
    {
        _entities.Clear();

        Node? entityLayerNode = _map.FindChild(ENTITY_LAYER, true);
        // Without a Node2D entity layer, entities go under World itself, and the map has none to
        // load: World's own children are not entities. Y-sorting draws lower entities in front.
        _entityLayer = entityLayerNode as Node2D ?? this;
        _entityLayer.YSortEnabled = true;
        if (_entityLayer == this)
            return;

        // GetChildren returns a new array, so removing children inside the loop does not disturb
        // the iteration.
        foreach (Node node in _entityLayer.GetChildren())
        {
            if (node is Node2D node2D)
                LoadMapNode(node2D);
        }
    }

    /// <summary>
    /// Each map node is copied into a new Entity and then removed and freed, so only Entity
    /// instances remain in the layer.
    /// </summary>
    private void LoadMapNode(Node2D node)
    {
        CreateEntity(node);
        node.GetParent().RemoveChild(node);
        node.QueueFree();
    }

    private void LoadMapProperties()
    {
        // A map without properties has no scripts; the previous map's are dropped.
        _mapData = new Collection();
        if (!_map.HasMeta(MAP_PROPERTIES))
            return;

        // Only when the properties exist are music and volume reset. On a map without them, _music
        // and _musicVolume keep the previous map's values, which ResumeMusic then plays.
        Godot.Collections.Array properties = _map.GetMeta(MAP_PROPERTIES).AsGodotArray();
        _music = string.Empty;
        _musicVolume = 1f;
        
        string data = string.Empty;
        foreach (Variant p in properties)
        {
            Godot.Collections.Dictionary dict = p.AsGodotDictionary();
            if (dict == null || !dict.ContainsKey(PROP_NAME) || !dict.ContainsKey(PROP_VALUE))
                continue;

            // Names are matched in lower case, so "Music" and "MUSIC" both set the music. Unknown
            // names are ignored.
            switch (dict[PROP_NAME].AsString().ToLower())
            {
                case PROP_MUSIC:
                    _music = dict[PROP_VALUE].AsString();
                    break;
                case PROP_DATA:
                    data = dict[PROP_VALUE].AsString();
                    break;
                case PROP_MUSIC_VOLUME:
                    _musicVolume = (float)dict[PROP_VALUE].AsDouble();
                    break;
            }
        }

        // data names a JSON file under Data.MAPS_PATH. A null result falls back to an empty
        // Collection, so GetScript always has a collection to search.
        _mapData = Utility.LoadJsonFromFile<Collection?>(Utility.GetFilePath(data, Data.MAPS_PATH)) ?? new Collection();
        _mapData.Sanitize();

        if (!string.IsNullOrEmpty(_music))
            Music.PlayStream(_music, _musicVolume);
    }

    private static void AutoExec()
    {
        Script? script = GetScript(MAP_START);
        if (script == null)
            return;
        
        script.Execute(null);
    }

    /// <summary>
    /// Returns the first script, in file order, whose group matches and whose requirements pass
    /// with the current Data.Keys. Earlier entries therefore win over later ones in the same group.
    /// </summary>
    public static Script? GetScript(string id)
    {
        if (string.IsNullOrEmpty(id) || _mapData == null || _mapData.Scripts == null)
            return null;

        foreach (Script script in _mapData.Scripts)
        {
            if (script.Group == id && script.PassesRequirements(Data.Keys))
                return script;
        }

        return null;
    }

    private void LoadMapObstructions()
    {
        // Sizes below 10x8 tiles are raised to that minimum. A 10x8 map is 160x128 px, which makes
        // _bottomRight (160, 120) and fixes the camera in place.
        _width = Mathf.Max(10, (int)Utility.GetNodeMetaFloat(_map, MAP_WIDTH));
        _height = Mathf.Max(8, (int)Utility.GetNodeMetaFloat(_map, MAP_HEIGHT));

        _bottomRight = new Vector2(Mathf.Max(_width * TILE_SIZEF - MIN_TOP_LEFT.X, MIN_TOP_LEFT.X),
                                    Mathf.Max(_height * TILE_SIZEF - MIN_TOP_LEFT.Y, MIN_TOP_LEFT.Y));
        _obs = new bool[_width, _height];

        TileMap? nodeObs = _map.FindChild(OBSTRUCTION_LAYER, true) as TileMap;
        if (nodeObs == null)       
            return;

        for (int x = 0; x < _width; x++)
        {
            for (int y = 0; y < _height; y++)
                _obs[x, y] = nodeObs.GetCellSourceId(0, new Vector2I(x, y)) > -1;
        }

        _map.RemoveChild(nodeObs);
        nodeObs.QueueFree();
    }

    public static void SpawnWorldParty(Vector2 position)
    {
        _instance.SpawnParty(position);
    }

    public static Entity CreateWorldEntity(string id, Vector2 pos)
    {
        return _instance.CreateEntity(id, pos);
    }

    /// <summary>
    /// An unknown character id gives null, which CreateWorldEntity passes on to its caller.
    /// </summary>
    private Entity? CreateEntity(string id, Vector2 pos)
    {
        if (!Data.Characters.ContainsKey(id))
            return null;

        return CreateEntity(Data.Characters[id], pos);
    }

    private Entity CreateEntity(Node2D node)
    {
        // Entities go under the map's entity layer, or under World itself when no map has set one.
        Node2D parent = _entityLayer == null ? this : _entityLayer;
        Entity entity = _entityNode.Instantiate() as Entity;
        entity.Populate(node);
        parent.AddChild(entity);
        _entities.Add(entity);

        return entity;
    }

    private Entity CreateEntity(Character character, Vector2 pos)
    {
        Node2D parent = _entityLayer == null ? this : _entityLayer;
        Entity entity = _entityNode.Instantiate() as Entity;
        entity.Populate(character);
        parent.AddChild(entity);
        entity.Position = pos;
        _entities.Add(entity);

        return entity;
    }

    /// <summary>
    /// The entity must still have a parent, since its parent is asked to remove it.
    /// </summary>
    public static void RemoveEntity(Entity entity)
    {
        _entities.Remove(entity);
        entity.GetParent().RemoveChild(entity);
        entity.QueueFree();
    }

    private void SpawnParty(Vector2 position)
    {
        Node2D parent = _entityLayer == null ? this : _entityLayer;

        // After the clear, the loop creates one new Entity for each member, up to PARTY_LIMIT.
        Party.Clear();
        int count = Mathf.Min(Data.Party.Count, Data.PARTY_LIMIT);
        while (Party.Count != count)
        {
            if (Party.Count > count)
            {
                _entities.Remove(Party[^1]);
                Party.RemoveAt(Party.Count - 1);
            }
            else if (Party.Count < count)
            {
                Entity entity = _entityNode.Instantiate() as Entity;
                Party.Add(entity);
                parent.AddChild(entity);
                _entities.Add(entity);
            }
        }

        // Member i starts i pixels above the leader and gets FollowIndex i*24, so the third member
        // sits at y-2 with index 48.
        for (int i = 0; i < Party.Count; i++)
        {
            Party[i].Controlled = i == 0;
            Party[i].Populate(Data.Party[i]);
            Party[i].Position = position + new Vector2(0, -i);
            Party[i].FollowTarget = (i == 0 ? null : Party[0]);
            Party[i].FollowIndex = i * 24;
        }

        // Needs at least one party member; the camera starts centred, after clamping, on the
        // leader.
        SetCameraPosition(Party[0].Position);
    }
}
