using System.Threading.Tasks;
using Godot;
using PelroVex.Tiled;

namespace PelroVex;

/// <summary>
/// A Tiled map reads into the nodes World looks for: properties and size as metadata, the wall
/// layer as a TileMap, each object as an owned node with its type, properties and size.
/// </summary>
public class ImporterTest : BaseTest {
	protected override Task RunAsync() {
		Node2D map = Importer.Import(Utility.GetFilePath("start.tmj", Data.MAPS_PATH));

		var properties = map.GetMeta(World.MAP_PROPERTIES).AsGodotArray();
		Check(properties.Count == 3 && properties[0].AsGodotDictionary()["value"].AsString() == "town.ogg", "map properties were not read");
		Check(Utility.GetNodeMetaFloat(map, World.MAP_WIDTH) == 30 && Utility.GetNodeMetaFloat(map, World.MAP_HEIGHT) == 20, "map size was not read");

		var walls = map.FindChild(World.OBSTRUCTION_LAYER) as TileMap;
		Check(walls != null && walls.GetCellSourceId(0, new Vector2I(0, 0)) > -1 && walls.GetCellSourceId(0, new Vector2I(6, 10)) == -1,
			"the wall layer was not read");

		var villager = map.FindChild(World.ENTITY_LAYER).FindChild("Villager") as Node2D;
		Check(villager != null && villager.Position == new Vector2(88, 88), "the villager object is missing or misplaced");
		Check(Utility.GetNodeMetaString(villager, "Type") == World.ENTITY && Utility.GetNodeMetaString(villager, "Character") == "villager",
			"the object's type or properties were not read");
		Check(Utility.GetNode2DRect(villager).Size == new Vector2(16, 16), "the object's size was not read");
		return Task.CompletedTask;
	}
}
