using System.Threading.Tasks;
using Godot;

namespace PelroVex;

/// <summary>
/// Talk: A facing the villager runs its script: text types and A advances it, Y moves the box, a
/// choice runs the chosen script, whose key changes what the villager says next.
/// </summary>
public class TalkTest : BaseTest {
	protected override async Task RunAsync() {
		await Game.NewGameAsync();
		await Game.CloseTextAsync();
		var textbox = Game.Find<Textbox>("Main/Textbox");
		var text = Game.Find<RichTextLabel>("Main/Textbox/Text");
		await Game.HoldAsync("up", 1.2);

		await PressAsync("a");
		await Utility.WaitForSeconds(0.2);
		Check(Textbox.IsActive && World.Paused && text.Text.StartsWith("H") && !text.Text.StartsWith("Hello, traveller![color"),
			"talking did not start typing its text");
		float y = textbox.Position.Y;
		await PressAsync("y");
		Check(textbox.Position.Y != y, "Y did not move the box");
		await PressAsync("a");
		Check(text.Text.EndsWith("[color=#ffffff00][/color]"), "A did not reveal the whole line");

		var choice = Game.Find<TextboxChoice>("Main/Textbox/Choice");
		for (int i = 0; i < 6 && !choice.Visible; i++) {
			await PressAsync("a");
			await Utility.WaitForSeconds(0.2);
		}
		Check(choice.Visible && !Game.Find<Music>("Main/Music").Playing, "the choice did not show after the music stopped");
		await Utility.WaitForSeconds(0.3);
		await PressAsync("down");
		await PressAsync("a");
		await Utility.WaitForSeconds(0.8);
		Check(text.Text.StartsWith("I"), "the chosen option's script did not run");
		await Game.CloseTextAsync();
		await Utility.WaitForSeconds(1.5);
		Check(Data.Keys["villager_talked"] == 1 && Game.Find<Music>("Main/Music").Playing, "the script did not set its key and resume the music");

		await PressAsync("a");
		await Utility.WaitForSeconds(0.3);
		Check(text.Text.StartsWith("T") && text.Text.Contains("Thanks"), "the key did not change what the villager says");
		await Game.CloseTextAsync();

		// A choice in a script that does not pause the world waits past the text timeout.
		await Game.HoldAsync("down", 0.5);
		Utility.LoadJsonFromString<Script>("{\"Actions\": [{\"Action\": \"choice\", \"String\": \"Again?\", \"Options\": [{\"String\": \"Yes\", \"Key\": \"villager_yes\"}, {\"String\": \"No\", \"Key\": \"villager_no\"}]}]}").Execute(null);
		await Utility.WaitForSeconds(6.5);
		Check(Textbox.IsActive && choice.Visible, "the text timeout closed the choice unpicked");
		await PressAsync("a");
		await Utility.WaitForSeconds(0.8);
		Check(text.Text.StartsWith("Thank y"), "the choice was not picked after the timeout");
		await Game.CloseTextAsync();
		await Utility.WaitForSeconds(2.5);
	}
}
