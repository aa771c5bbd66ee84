using System.Threading.Tasks;
using Godot;

namespace PelroVex;

/// <summary>
/// Equip: a hero, the weapon slot and an item are chosen one press at a time; the gains show in
/// colour before A equips; the old weapon goes back to the inventory (and the items list) and the
/// panels show the new stats.
/// </summary>
public class EquipTest : BaseTest {
	protected override async Task RunAsync() {
		await Game.NewGameAsync();
		await Game.CloseTextAsync();
		const string path = "Main/MainMenu/EquipMenu/";
		var power = Game.Find<Label>(path + "EquipPanel/pwrLabel");
		var attack = Game.Find<Label>(path + "CharacterPanel/atkLabel");
		Character arlen = Data.Party[0];

		await Game.OpenMenuAsync("EquipMenu");
		await PressAsync("a");
		await Utility.WaitForSeconds(0.5);
		Check(Game.Find<Control>(path + "EquipList").GlobalPosition.Y == 260, "one A on the icon also chose a hero");
		await PressAsync("a");
		await Utility.WaitForSeconds(0.5);
		Check(Game.Find<Label>(path + "EquipList/Header").Text == "Weapon" && power.SelfModulate == Colors.White,
			"one A did not choose the hero alone");
		await PressAsync("a");
		Check(power.SelfModulate == Colors.Yellow && attack.SelfModulate == Colors.Yellow && arlen.WeaponId == "bronze_sword",
			"the gains of the iron sword were not previewed in colour");

		await PressAsync("a");
		Check(arlen.WeaponId == "iron_sword" && Data.Inventory["bronze_sword"] == 1 && Data.Inventory["iron_sword"] == 0,
			"A did not equip the sword and give the old one back");
		Check(power.Text == $"{arlen.Power}" && attack.Text == $"{arlen.Attack}" && arlen.Power == 24 && power.SelfModulate == Colors.White,
			"the panels do not show the new stats");

		await PressAsync("b");
		await Utility.WaitForSeconds(0.5);
		await PressAsync("b");
		await PressAsync("right");
		string names = "";
		foreach (Node row in Game.Find<Node>("Main/MainMenu/ItemMenu/Container/Rows").GetChildren()) {
			names += ((Label)row.FindChild("Name", false, false)).Text + ",";
		}
		Check(names.Contains("Bronze Sword,") && !names.Contains("Iron Sword,"), "the items list does not show the swap: " + names);
		await PressAsync("b");
		await Utility.WaitForSeconds(1);

		// Eleven helmets held: the list shows ten, and equipping one still refreshes the panels.
		await Game.NewGameAsync();
		await Game.CloseTextAsync();
		for (int i = 0; i < 10; i++) {
			Data.Items["helm" + i] = new Item { Id = "helm" + i, Name = "Helm " + i, Type = "Helmet" };
			Data.AddToInventory("helm" + i);
		}
		await Game.OpenMenuAsync("EquipMenu");
		await PressAsync("a");
		await Utility.WaitForSeconds(0.5);
		await PressAsync("a");
		await Utility.WaitForSeconds(0.5);
		await PressAsync("down");
		await PressAsync("a");
		await PressAsync("a");
		Check(Data.Party[0].HelmetId == "iron_helm" && Game.Find<Label>(path + "EquipPanel/weaponLabel").SelfModulate == Colors.White,
			"with more than ten helmets the equip list did not work");
		await PressAsync("b");
		await Utility.WaitForSeconds(0.5);
		await PressAsync("b");
		await Utility.WaitForSeconds(0.5);
		await PressAsync("b");
		await Utility.WaitForSeconds(1);
		Check(!Game.Find<Control>("Main/MainMenu").Visible, "B did not close the menus");
	}
}
