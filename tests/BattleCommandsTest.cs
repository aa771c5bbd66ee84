using System.Linq;
using System.Threading.Tasks;
using Godot;

namespace PelroVex;

/// <summary>
/// Commands: the ready hero's panel: Attack's pointer moves with left/right and B cancels it, A
/// attacks; Tech lists the hero's techs and Item the held items, B going back; right switches to
/// another ready hero's panel; enemies attack the heroes on their own.
/// </summary>
public class BattleCommandsTest : BaseTest {
	protected override async Task RunAsync() {
		await Game.StartBattleAsync();
		var toma = Battle.Party[2];
		var panel = Game.Find<ActionPanel>("Main/Battle/MainPanel/ActionPanel3");
		Check(await Game.UntilAsync(() => panel.Visible, 5), "the ready hero's panel did not show");
		var pointer = Game.Find<SelectPointer>("Main/SelectPointers/Pointer");
		var info = Game.Find<Label>("Main/InfoPanel/Label");

		await PressAsync("a");
		Check(pointer.Visible && info.Text == "Goblin", "Attack did not point at the first enemy");
		await PressAsync("right");
		Check(info.Text == "Wolf", "right did not move the pointer");
		await PressAsync("b");
		Check(!pointer.Visible && Game.Find<Label>("Main/Battle/MainPanel/ActionPanel3/Pointer").Visible, "B did not return to the panel");

		await PressAsync("down");
		await PressAsync("a");
		Check(Game.Find<TechPanel>("Main/Battle/MainPanel/TechPanel").Visible && Game.Find<Label>("Main/Battle/MainPanel/TechPanel/Label1").Text == "Volley",
			"Tech did not list the hero's techs");
		await PressAsync("b");
		await PressAsync("down");
		await PressAsync("a");
		Check(Game.Find<ItemPanel>("Main/Battle/MainPanel/ItemPanel").Visible && Game.Find<Label>("Main/Battle/MainPanel/ItemPanel/Label1").Text == "Potion",
			"Item did not list the held items");
		await PressAsync("b");
		Check(!Game.Find<ItemPanel>("Main/Battle/MainPanel/ItemPanel").Visible, "B did not leave the item list");

		var arlenPanel = Game.Find<ActionPanel>("Main/Battle/MainPanel/ActionPanel1");
		await Game.UntilAsync(() => arlenPanel.Visible, 5);
		await PressAsync("right");
		Check(Game.Find<Label>("Main/Battle/MainPanel/ActionPanel1/Pointer").Visible, "right did not switch to the other ready panel");
		await PressAsync("left");

		var wolf = Battle.Enemies[1].GetCharacter();
		// The pops are used in turn, so the miss may show on any of them.
		var pops = Game.Find<Node>("Main/Battle/TextPops").GetChildren();
		await PressAsync("down");
		await PressAsync("a");
		Check(info.Text == "Wolf", "the pointer did not keep its target");
		await PressAsync("a");
		Check(toma.NextAttack, "the attack was not queued");
		Check(await Game.UntilAsync(() => wolf.Hp < wolf.MaxHp || pops.Any(pop => ((TextPop)pop).Visible && ((TextPop)pop).Text == "Miss"), 6), "the attack neither hit nor missed");
		Check(await Game.UntilAsync(() => Battle.Party.Exists(hero => hero.GetCharacter().Hp < hero.GetCharacter().MaxHp), 15),
			"the enemies did not attack");
		await Game.LoseBattleAsync();

		// The goblin queues its attack while Toma's blow, which kills it, plays: it does not strike.
		await Game.StartBattleAsync();
		Battle.Enemies.ForEach(enemy => enemy.NextAttack = true);
		Entity goblin = Battle.Enemies[0];
		goblin.GetCharacter().Hp = 1;
		goblin.GetCharacter().BaseEvasion = 0;
		Battle.Party.ForEach(hero => hero.GetCharacter().BaseEvasion = 0);
		int hp = Battle.Party.Sum(hero => hero.GetCharacter().Hp);
		await Game.UntilAsync(() => panel.Visible, 5);
		await PressAsync("a");
		await PressAsync("a");
		await Game.UntilAsync(() => Battle.Paused, 2);
		goblin.NextAttack = false;
		goblin.Stamina = Entity.MAX_STAMINA;
		Check(await Game.UntilAsync(() => Battle.Enemies.Count == 1, 6), "Toma's blow did not kill the goblin");
		await Utility.WaitForSeconds(2);
		Check(Battle.Party.Sum(hero => hero.GetCharacter().Hp) == hp, "the killed goblin still attacked");

		// Mira's Cure All waits behind Arlen's attack and she falls first: it is not cast.
		Entity arlen = Battle.Party[0], mira = Battle.Party[1];
		Battle.Enemies[0].GetCharacter().Hp = 999;
		await Game.UntilAsync(() => arlen.IsReady && mira.IsReady, 8);
		await PressAsync("a");
		await PressAsync("a");
		await Game.UntilAsync(() => Battle.Paused, 2);
		await PressAsync("down");
		await PressAsync("a");
		await PressAsync("down");
		await PressAsync("a");
		await PressAsync("a");
		Check(mira.NextAbility?.Id == "cure_all", "Mira's Cure All was not chosen");
		mira.GetCharacter().Hp = 0;
		int arlenHp = arlen.GetCharacter().Hp -= 10;
		await Utility.WaitForSeconds(4);
		Check(arlen.GetCharacter().Hp == arlenHp, "a fallen hero's tech was still cast");
		await Game.LoseBattleAsync();
	}
}
