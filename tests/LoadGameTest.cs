/*
 * Writes a save into slot 6 and clears slot 5, then drives the title's Load menu with key presses
 * and checks that B backs out, that the empty slot refuses, and that loading restores every saved
 * value. It then walks away and uses quickload to jump back to the saved spot.
 */
using System.IO;
using System.Threading.Tasks;
using Godot;

namespace PelroVex;

/// <summary>
/// Load: the title's Load lists the slots; B returns to the title; an empty slot refuses; a saved
/// one restores map, place, party HP/MP/XP, keys, time, gold and inventory; quickload loads it again.
/// </summary>
public class LoadGameTest : BaseTest {
	protected override async Task RunAsync() {
		await Game.LoadDataAsync();
		// Slot 5 is cleared so that the entry just before the written save6 is empty.
		File.Delete(Utility.GetUserDataFilepath("save5.json"));
		var save = new Save { Index = 6, Map = "second.tmj", Location = "second", X = 64, Y = 112, Gold = 250, Time = "01:02:03" };
		save.Sanitize();
		save.Keys["chapter"] = 2;
		save.Keys["door_open"] = 1;
		save.Inventory["potion"] = 7;
		save.Party.Add(new MemberState { Id = "arlen", Level = 1, Hp = 50, Mp = 4, Xp = 40 });
		save.SaveToDisk();
		var title = Game.Find<Title>("Main/Title");
		var loadMenu = Game.Find<FileMenu>("Main/LoadMenu");
		World.ClearMap();
		Title.Activate();
		await Utility.WaitForSeconds(0.6);

		// Index 0 is New Game, so index 1 puts the title on Load.
		Game.Find<TextChoice>("Main/Title/Choice").Index = 1;
		await PressAsync("a");
		await Utility.WaitForSeconds(1.2);
		await PressAsync("b");
		await Utility.WaitForSeconds(0.6);
		Check(title.Visible && !loadMenu.Visible, "B did not return to the title");
		// After B, the title is still on Load, so A opens the menu again.
		await PressAsync("a");
		await Utility.WaitForSeconds(1.2);
		for (int i = 0; i < 5; i++) {
			await PressAsync("down");
			await Utility.WaitForSeconds(0.15);
		}
		await PressAsync("a");
		await Utility.WaitForSeconds(0.5);
		// A null player shows that no map was loaded.
		Check(loadMenu.Visible && World.Player == null, "an empty slot did not refuse");

		await PressAsync("down");
		await Utility.WaitForSeconds(0.15);
		await PressAsync("a");
		await Utility.WaitForSeconds(1);
		await Game.CloseTextAsync();
		Check(!loadMenu.Visible && Game.Find<Node>("Main/World/second") != null && World.Player.Position == new Vector2(64, 112),
			"the saved map and place were not restored");
		Character arlen = Data.Party[0];
		Check(Data.Party.Count == 1 && arlen.Hp == 50 && arlen.Mp == 4 && arlen.Xp == 40 && Data.Keys["door_open"] == 1
			&& CTTimer.GetElapsedText().StartsWith("01:02"), "the party, keys or time were not restored");
		Check(Data.Gold == 250 && Data.Inventory.Count == 1 && Data.Inventory["potion"] == 7, "the gold or inventory were not restored");

		// The walk moves the player off 64,112, so quickload has to move them back there.
		await Game.HoldAsync("right", 0.4);
		Vector2 walked = World.Player.Position;
		await PressAsync("quickload");
		await Utility.WaitForSeconds(0.5);
		await Game.CloseTextAsync();
		// Removes the written slot so that later runs start without it.
		File.Delete(Utility.GetUserDataFilepath("save6.json"));
		Check(walked.X > 64 && World.Player.Position == new Vector2(64, 112) && Data.SaveIndex == 6, "the quickload key did not load the current slot");
	}
}
