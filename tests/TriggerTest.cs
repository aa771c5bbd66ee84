using System.Threading.Tasks;
using Godot;

namespace PelroVex;

/// <summary>
/// Trigger: stepping on the MapSwitch zone fades to the second map at the given place, where the
/// map's module music plays through FMOD.
/// </summary>
public class TriggerTest : BaseTest {
	protected override async Task RunAsync() {
		await Game.NewGameAsync();
		await Game.CloseTextAsync();
		await Game.HoldAsync("down", 2.5);
		await Utility.WaitForSeconds(1.5);
		Check(Game.Find<Node2D>("Main/World/second") != null && World.Player.Position == new Vector2(64, 128), "the trigger did not switch to the second map");
		Check(Music.IsPlaying && !Game.Find<Music>("Main/Music").Playing, "the module music does not play through FMOD");
		await Game.CloseTextAsync();

		// A map with no entity layer: the party goes under World, whose own camera stays.
		string bare = System.IO.Path.Combine(Game.ExeDir, "maps", "bare.tmj");
		System.IO.File.WriteAllText(bare, "{\"width\": 2, \"height\": 2, \"layers\": [{\"name\": \"Ground\", \"type\": \"tilelayer\", \"width\": 2, \"data\": [1, 1, 1, 1]}]}");
		bool switched = await World.MapSwitchAsync("bare.tmj", new Vector2(16, 16));
		System.IO.File.Delete(bare);
		Check(switched && Game.Find<Camera2D>("Main/World/Camera") != null && World.Player.GetParent() == Game.Find<World>("Main/World"),
			"a map without an entity layer took World's own nodes for entities");
	}
}
