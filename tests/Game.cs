using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Godot;

namespace PelroVex;

/// <summary>
/// Test helpers: the bundled data loaded once into this running game, and the built game run as a
/// separate process with key commands on its standard input.
/// </summary>
public static class Game {
	public static string ExeDir => Path.GetDirectoryName(OS.GetExecutablePath());

	public static async Task LoadDataAsync() {
		if (Data.Start == null) {
			await Data.LoadAsync();
		}
	}

	/// <summary>
	/// A node of the running game's tree by its path under the root, e.g. "Main/Title/Choice".
	/// </summary>
	public static T Find<T>(string path) where T : Node {
		Node node = ((SceneTree)Godot.Engine.GetMainLoop()).Root;
		foreach (string name in path.Split('/')) {
			node = node?.FindChild(name, false, false);
		}
		return node as T;
	}

	/// <summary>
	/// Loads the data, shows the title and picks New Game, as a player does.
	/// </summary>
	public static async Task NewGameAsync() {
		await LoadDataAsync();
		World.ClearMap();
		Title.Activate();
		Find<TextChoice>("Main/Title/Choice").Index = 0;
		await Utility.WaitForSeconds(0.6);
		await BaseTest.PressAsync("a");
		await Utility.WaitForSeconds(1.2);
	}

	/// <summary>
	/// Presses A until the text box has closed.
	/// </summary>
	public static async Task CloseTextAsync() {
		for (int i = 0; i < 10 && Textbox.IsActive; i++) {
			await BaseTest.PressAsync("a");
			await Utility.WaitForSeconds(0.3);
		}
	}

	/// <summary>
	/// Holds an input action for the given time, as a player walks.
	/// </summary>
	public static async Task HoldAsync(string action, double seconds) {
		Input.ActionPress(action);
		await Utility.WaitForSeconds(seconds);
		Input.ActionRelease(action);
		await Utility.WaitForSeconds(0.1);
	}

	/// <summary>
	/// Waits until the condition holds, for at most the given time; tells whether it held.
	/// </summary>
	public static async Task<bool> UntilAsync(Func<bool> condition, double seconds) {
		for (double waited = 0; !condition(); waited += 0.05) {
			if (waited >= seconds) {
				return false;
			}
			await Utility.WaitForSeconds(0.05);
		}
		return true;
	}

	/// <summary>
	/// Starts a new game and walks into the goblins east of the start, until the battle has begun.
	/// </summary>
	public static async Task StartBattleAsync() {
		await NewGameAsync();
		// The panels keep their option from the last battle; a new run starts them on Attack.
		for (int i = 1; i <= 3; i++) {
			Find<ActionPanel>("Main/Battle/MainPanel/ActionPanel" + i).Index = 0;
		}
		await CloseTextAsync();
		Input.ActionPress("right");
		await UntilAsync(() => World.Player.InBattle, 5);
		Input.ActionRelease("right");
		await UntilAsync(() => Battle.Started, 5);
	}

	/// <summary>
	/// Ends a battle in defeat, as the game does when no hero lives, and waits for the title.
	/// </summary>
	public static async Task LoseBattleAsync() {
		foreach (Entity hero in Battle.Party) {
			hero.GetCharacter().Hp = 0;
		}
		await UntilAsync(() => Find<Title>("Main/Title").Visible, 10);
	}

	/// <summary>
	/// Presses X on the map, waits for the main menu, then presses right until the icon whose
	/// submenu is named (e.g. "ItemMenu") is chosen.
	/// </summary>
	public static async Task OpenMenuAsync(string submenu) {
		await BaseTest.PressAsync("x");
		await Utility.WaitForSeconds(1);
		for (int i = 0; i < 6 && !Find<Control>("Main/MainMenu/" + submenu).Visible; i++) {
			await BaseTest.PressAsync("right");
		}
	}

	public static async Task<(int ExitCode, string Output)> RunAsync(string input, string workingDir = null, params string[] args) {
		var info = new ProcessStartInfo(OS.GetExecutablePath()) {
			RedirectStandardInput = true,
			RedirectStandardOutput = true,
			RedirectStandardError = true,
			WorkingDirectory = workingDir ?? Directory.GetCurrentDirectory(),
		};
		foreach (string arg in args) {
			info.ArgumentList.Add(arg);
		}
		using Process process = Process.Start(info);
		await process.StandardInput.WriteAsync(input);
		process.StandardInput.Close();
		Task<string> errors = process.StandardError.ReadToEndAsync();
		string output = await process.StandardOutput.ReadToEndAsync();
		await process.WaitForExitAsync();
		return (process.ExitCode, output + await errors);
	}
}
