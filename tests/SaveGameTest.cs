/*
 * Runs the save flow through the running game: start a new game, walk, save into slot index 5 from
 * the file screen, walk again and quicksave. After each save the slot file is read back with
 * Save.Load and compared with the player's position.
 */
using System.IO;
using System.Threading.Tasks;
using Godot;

namespace PelroVex;

/// <summary>
/// Save: the main menu's file screen lists ten slots that scroll, shows the chosen slot's chapter,
/// location, gold, time and party; A saves into it; the quicksave key then saves into that slot.
/// </summary>
public class SaveGameTest : BaseTest {
	protected override async Task RunAsync() {
		const string path = "Main/MainMenu/FileMenu/";
		string file = Utility.GetUserDataFilepath("save5.json");
		// Removing the slot file first means an earlier run's save cannot satisfy the checks
		// below.
		File.Delete(file);
		await Game.NewGameAsync();
		await Game.CloseTextAsync();
		await Game.HoldAsync("right", 0.4);

		await Game.OpenMenuAsync("FileMenu");
		await PressAsync("a");
		Check(Game.Find<Label>(path + "Slot10/Chapter") != null && Game.Find<Label>(path + "Slot6/Chapter").Text == "Empty",
			"the file screen does not list ten slots");
		// Five downs from the first slot land on Slot6, which Save.Load(5) and save5.json address.
		for (int i = 0; i < 5; i++) {
			await PressAsync("down");
			await Utility.WaitForSeconds(0.15);
		}
		// The first slot's label moving above the screen's top edge shows the list scrolled.
		Check(Game.Find<Control>(path + "Slot/Chapter").GlobalPosition.Y < 0, "the slots did not scroll");
		await PressAsync("a");
		Save save = Save.Load(5);
		Check(save.Map == "start.tmj" && save.X == (int)World.Player.Position.X && save.Gold == 100 && save.Party.Count == 3,
			"A did not save the game into the chosen slot");
		Check(Game.Find<Label>(path + "Slot6/Chapter").Text == "Chapter 1" && Game.Find<Label>(path + "Location").Text == "start"
			&& Game.Find<Label>(path + "Gold").Text == "100" && Game.Find<Label>(path + "Time").Text == save.Time
			&& Game.Find<Label>(path + "PartySlot/Name").Text == "Arlen", "the slot does not show chapter, location, gold, time and party");

		// Two B presses back out of the file screen and then the main menu. The wait lets the menu
		// close before walking.
		await PressAsync("b");
		await PressAsync("b");
		await Utility.WaitForSeconds(1);
		await Game.HoldAsync("right", 0.4);
		await PressAsync("quicksave");
		// The slot is read before the file is deleted. The quicksave only passes if it wrote a
		// position further right than the menu save.
		int x = Save.Load(5).X;
		File.Delete(file);
		Check(x == (int)World.Player.Position.X && x > save.X, "the quicksave key did not save into the current slot");
	}
}
