using System.Threading.Tasks;
using Godot;

namespace PelroVex;

/// <summary>
/// Main menu: X opens it, left/right move between the icons (wrapping), A opens a submenu and
/// Tech, Swap and Config give it back on B; B, X and Select close the menu.
/// </summary>
public class MainMenuTest : BaseTest {
	protected override async Task RunAsync() {
		await Game.NewGameAsync();
		await Game.CloseTextAsync();
		var menu = Game.Find<Control>("Main/MainMenu");
		var icons = Game.Find<Control>("Main/MainMenu/Icons");

		await Game.OpenMenuAsync("EquipMenu");
		Check(menu.Visible && World.Paused && Game.Find<Control>("Main/MainMenu/EquipMenu").Visible, "X did not open the menu");
		await PressAsync("left");
		Check(Game.Find<Control>("Main/MainMenu/FileMenu").Visible, "left from the first icon did not wrap to the last");
		await PressAsync("right");
		await PressAsync("right");
		Check(Game.Find<Control>("Main/MainMenu/ItemMenu").Visible, "right did not move to the next icon");

		foreach (string name in new[] { "TechMenu", "SwapMenu", "ConfigMenu" }) {
			var submenu = Game.Find<Control>("Main/MainMenu/" + name);
			await PressAsync("right");
			await PressAsync("a");
			Check(!icons.Visible && submenu.IsProcessing(), $"A did not open {name}");
			await PressAsync("b");
			Check(icons.Visible && !submenu.IsProcessing() && menu.Visible, $"B did not close {name}");
		}

		foreach (string key in new[] { "b", "x", "select" }) {
			if (key != "b") {
				await Game.OpenMenuAsync("ConfigMenu");
			}
			await PressAsync(key);
			await Utility.WaitForSeconds(1);
			Check(!menu.Visible && !World.Paused && !Game.Find<Control>("Main/EscapeMenu").Visible, $"{key} did not close the menu");
		}
	}
}
