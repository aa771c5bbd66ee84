using System.Threading.Tasks;
using Godot;

namespace PelroVex;

/// <summary>
/// Battle start: touching the enemies sends the party to its spots and moves the camera; the panel
/// lists the enemies and the party's HP, MP and filling time bars while the battle music plays.
/// </summary>
public class BattleStartTest : BaseTest {
	protected override async Task RunAsync() {
		await Game.StartBattleAsync();
		Check(Battle.Started && Game.Find<Battle>("Main/Battle").Visible, "touching the enemies did not start the battle");
		Check(World.Party[0].Position == new Vector2(248, 136) && World.Party[2].Position == new Vector2(224, 184), "the party did not run to its spots");
		Check(Game.Find<Camera2D>("Main/World/Camera").Position.X > 200, "the camera did not move to the battle");
		Check(Game.Find<Label>("Main/Battle/MainPanel/LeftPanel/Label1").Text == "Goblin" && Game.Find<Label>("Main/Battle/MainPanel/LeftPanel/Label2").Text == "Wolf",
			"the enemies are not listed");
		// After a battle with one enemy, a battle with two lists both again.
		var left = Game.Find<LeftPanel>("Main/Battle/MainPanel/LeftPanel");
		left.Populate(Battle.Enemies.GetRange(0, 1));
		left.Populate(Battle.Enemies);
		Check(Game.Find<Label>("Main/Battle/MainPanel/LeftPanel/Label2").Visible, "an enemy name hidden by a smaller battle stays hidden");
		Check(Game.Find<Label>("Main/Battle/MainPanel/RightPanel/Member/Name").Text == "Arlen" && Game.Find<Label>("Main/Battle/MainPanel/RightPanel/Member/Hp").Text == "120"
			&& Game.Find<Label>("Main/Battle/MainPanel/RightPanel/Member/Mp").Text == "10", "the party's HP and MP are not listed");
		var bar = Game.Find<ProgressBar>("Main/Battle/MainPanel/RightPanel/Member3/TimeBar");
		double value = bar.Value;
		await Utility.WaitForSeconds(0.3);
		Check(bar.Value > value, "the time bar does not fill");
		Check(Game.Find<Music>("Main/Music").Stream.ResourcePath.EndsWith("battle.ogg"), "the battle music does not play");
		await Game.LoseBattleAsync();
	}
}
