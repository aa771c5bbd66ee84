using System.Threading.Tasks;
using Godot;

namespace PelroVex;

/// <summary>
/// Techs: a combined tech is greyed and refused until its partner is ready; a healing tech raises
/// HP up to MaxHp; a damaging tech on all enemies hurts them and the one it kills leaves the battle.
/// </summary>
public class BattleTechTest : BaseTest {
	protected override async Task RunAsync() {
		await Game.StartBattleAsync();
		Entity arlen = Battle.Party[0], mira = Battle.Party[1], toma = Battle.Party[2];
		// An enemy with an attack already pending queues no other, so the heroes' HP stays put.
		Battle.Enemies.ForEach(enemy => enemy.NextAttack = true);
		var techPanel = Game.Find<TechPanel>("Main/Battle/MainPanel/TechPanel");
		await Game.UntilAsync(() => arlen.IsReady && toma.IsReady, 6);
		mira.Stamina = 0;
		await PressAsync("right");
		await PressAsync("down");
		await PressAsync("a");
		var combined = Game.Find<Label>("Main/Battle/MainPanel/TechPanel/Label2");
		Check(techPanel.Visible && combined.Text == "Flame Sword" && combined.Modulate == Colors.Gray, "the combined tech is not greyed");
		await PressAsync("down");
		await PressAsync("a");
		Check(techPanel.Visible && arlen.NextAbility == null, "the combined tech was taken without its partner");
		await PressAsync("b");

		var arlenChr = arlen.GetCharacter();
		arlenChr.Hp = arlenChr.MaxHp - 5;
		await PressAsync("left");
		await PressAsync("a");
		await PressAsync("down");
		await PressAsync("a");
		await PressAsync("a");
		Check(toma.NextAbility?.Id == "first_aid", "the healing tech was not chosen");
		Check(await Game.UntilAsync(() => arlenChr.Hp == arlenChr.MaxHp && toma.NextAbility == null, 6), "healing did not raise HP to MaxHp");

		var goblin = Battle.Enemies[0].GetCharacter();
		var panel = Game.Find<ActionPanel>("Main/Battle/MainPanel/ActionPanel3");
		Check(await Game.UntilAsync(() => panel.Visible, 6), "the hero did not get ready again");
		await Utility.WaitForSeconds(0.2);
		await PressAsync("a");
		await PressAsync("up");
		await PressAsync("a");
		await PressAsync("a");
		Check(await Game.UntilAsync(() => Battle.Enemies.Count == 1 && goblin.Hp < goblin.MaxHp, 8), "the tech did not hurt the enemies and remove the one it killed");
		await Game.LoseBattleAsync();
	}
}
