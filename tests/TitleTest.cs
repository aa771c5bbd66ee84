using System.Threading.Tasks;
using Godot;

namespace PelroVex;

/// <summary>
/// Title: Load opens the file menu in load mode and B returns; New Game starts the game, and the
/// title answers again when play comes back to it.
/// </summary>
public class TitleTest : BaseTest {
	protected override async Task RunAsync() {
		await Game.LoadDataAsync();
		var title = Game.Find<Title>("Main/Title");
		var choice = Game.Find<TextChoice>("Main/Title/Choice");
		var loadMenu = Game.Find<FileMenu>("Main/LoadMenu");
		Title.Activate();
		choice.Index = 1;
		await Utility.WaitForSeconds(0.6);

		await PressAsync("a");
		await Utility.WaitForSeconds(1.2);
		Check(loadMenu.Visible && !title.Visible && Game.Find<Label>("Main/LoadMenu/Mode").Text == "Load Game", "Load did not open the load menu");
		await PressAsync("b");
		await Utility.WaitForSeconds(0.6);
		Check(title.Visible && !loadMenu.Visible, "B did not return to the title");

		await Game.NewGameAsync();
		Check(!title.Visible && World.Player != null, "New Game did not start the game");
		World.ClearMap();
		Title.Activate();
		await Utility.WaitForSeconds(0.6);
		await PressAsync("down");
		Check(title.Visible && choice.Visible && choice.Index == 1, "the title does not answer after returning to it");
	}
}
