using System.Threading.Tasks;

namespace PelroVex;

/// <summary>
/// Battle end: victory shows and credits the experience and gold, removes the enemies, resumes the
/// map music and gives control back with the party regrouped; defeat is game over, back to the
/// title, which answers.
/// </summary>
public class BattleEndTest : BaseTest {
	protected override async Task RunAsync() {
		await Game.StartBattleAsync();
		foreach (Entity enemy in Battle.Enemies) {
			enemy.GetCharacter().Hp = 1;
		}
		int gold = Data.Gold;
		var info = Game.Find<Godot.Label>("Main/InfoPanel/Label");
		await Game.UntilAsync(() => Game.Find<ActionPanel>("Main/Battle/MainPanel/ActionPanel3").Visible, 5);
		await PressAsync("down");
		await PressAsync("a");
		await PressAsync("a");
		await PressAsync("a");
		Check(await Game.UntilAsync(() => info.Text == "22 experience earned!", 8), "victory did not show the experience");
		Check(await Game.UntilAsync(() => info.Text == "23 gold earned!", 3), "victory did not show the gold");
		Check(Data.Gold == gold + 23 && Battle.Party.TrueForAll(hero => hero.GetCharacter().Xp == 22), "victory did not credit the gold and experience");
		Check(await Game.UntilAsync(() => World.Player.Controlled, 6), "control did not come back");
		Check(Battle.Enemies.Count == 0 && !World.Party[1].InBattle && World.Party[1].IsFollower && Data.Party[0].Xp == 22,
			"the enemies were not removed or the party not regrouped");
		Check(Game.Find<Music>("Main/Music").Stream.ResourcePath.EndsWith("town.ogg"), "the map music did not resume");

		await Game.StartBattleAsync();
		await Game.LoseBattleAsync();
		var choice = Game.Find<TextChoice>("Main/Title/Choice");
		int index = choice.Index;
		await Utility.WaitForSeconds(0.6);
		await PressAsync("down");
		Check(!Battle.Started && World.Party.Count == 0 && choice.Index != index, "defeat did not go back to a title that answers");
	}
}
