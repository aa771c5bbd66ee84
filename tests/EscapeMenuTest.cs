using System.Threading.Tasks;
using Godot;

namespace PelroVex;

/// <summary>
/// Escape menu: Select on the map opens it on Resume, which returns to play; Quit returns to the
/// title, which answers; opened again, the pointer is back on Resume.
/// </summary>
public class EscapeMenuTest : BaseTest {
	protected override async Task RunAsync() {
		await Game.NewGameAsync();
		await Game.CloseTextAsync();
		var escape = Game.Find<EscapeMenu>("Main/EscapeMenu");
		var resume = Game.Find<RichTextLabel>("Main/EscapeMenu/Option");

		await PressAsync("select");
		Check(escape.Visible && World.Paused && resume.Modulate == Colors.Gold, "Select did not open the menu on Resume");
		await PressAsync("a");
		float x = World.Player.Position.X;
		await Game.HoldAsync("right", 0.3);
		Check(!escape.Visible && !World.Paused && World.Player.Position.X > x, "Resume did not return to play");

		await PressAsync("select");
		await PressAsync("down");
		await PressAsync("a");
		await Utility.WaitForSeconds(0.6);
		Check(!escape.Visible && Game.Find<Title>("Main/Title").Visible && World.Player == null, "Quit did not return to the title");
		await PressAsync("down");
		Check(Game.Find<TextChoice>("Main/Title/Choice").Index == 1, "the title does not answer");

		await Game.NewGameAsync();
		await Game.CloseTextAsync();
		await PressAsync("select");
		Check(escape.Index == 0 && resume.Modulate == Colors.Gold, "the reopened menu does not point at Resume");
		await PressAsync("a");
		Check(!escape.Visible && !World.Paused, "A on Resume did not resume");
	}
}
