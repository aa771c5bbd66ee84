using System.Threading.Tasks;
using Godot;

namespace PelroVex;

/// <summary>
/// New game: the start map loads with the party at the start tile, the map's start script runs and
/// the map's music plays at the map's volume.
/// </summary>
public class NewGameTest : BaseTest {
	protected override async Task RunAsync() {
		await Game.NewGameAsync();
		Check(World.Party.Count == 3 && World.Player.Position == new Vector2(Data.Start.X * 16f, Data.Start.Y * 16f),
			"the party is not at the start tile");
		Check(Textbox.IsActive && Game.Find<RichTextLabel>("Main/Textbox/Text").Text.Contains("Welcome"), "the map's start script did not run");
		var music = Game.Find<Music>("Main/Music");
		Check(music.Playing && music.Stream.ResourcePath.EndsWith("town.ogg"), "the map's music does not play");
		Check(Mathf.Abs(music.VolumeDb - Utility.GetDbFromPercent(0.5f * Music.GLOBAL_VOLUME)) < 0.01f, "the map's music volume was dropped");
		await Game.CloseTextAsync();
		Check(Data.Keys["intro_seen"] == 1, "the start script did not finish");
	}
}
