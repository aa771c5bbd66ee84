/*
 * Deletes slot 9, checks that loading it gives an empty save, then writes a filled save to that
 * slot and reads it back field by field. Slot 9 is deleted again once it has been read.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace PelroVex;

/// <summary>
/// A save written to disk reads back the same; a slot never written lists as empty.
/// </summary>
public class SaveTest : BaseTest {
	protected override Task RunAsync() {
		const int slot = 9;
		string path = Utility.GetUserDataFilepath($"save{slot}.json");
		File.Delete(path);

		Save empty = Save.Load(slot);
		// An unwritten slot loads with no party and a ChapterIndex below zero.
		Check(!Save.FileExists(slot) && empty.ChapterIndex < 0 && empty.Party.Count == 0, "an unwritten slot is not empty");

		var save = new Save { Index = slot, Map = "start.tmj", X = 40, Y = 56, Gold = 77, Time = "01:02:03" };
		save.Sanitize();
		// The "chapter" key is read back as ChapterIndex, so it is checked as 1 below.
		save.Keys["chapter"] = 1;
		save.Inventory["potion"] = 2;
		save.Party.Add(new MemberState { Id = "hero", Hp = 12, Level = 3 });
		Check(save.SaveToDisk() && Save.FileExists(slot), "the save was not written");

		Save loaded = Save.Load(slot);
		File.Delete(path);
		Check(loaded.Map == "start.tmj" && loaded.X == 40 && loaded.Y == 56 && loaded.Gold == 77 && loaded.Time == "01:02:03",
			"the save's place, gold or time did not round-trip");
		Check(loaded.ChapterIndex == 1 && loaded.Inventory["potion"] == 2 && loaded.Party[0].Id == "hero" && loaded.Party[0].Hp == 12,
			"the save's keys, inventory or party did not round-trip");
		return Task.CompletedTask;
	}
}
