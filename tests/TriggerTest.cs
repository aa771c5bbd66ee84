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
	}
}
