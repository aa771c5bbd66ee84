using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace PelroVex;

/// <summary>
/// Boot: the data loads in the log, the settings apply and the title comes up with its music; a
/// broken data file logs its error and the game exits with code 1 after 3 seconds.
/// </summary>
public class BootTest : BaseTest {
	protected override async Task RunAsync() {
		var (code, output) = await Game.RunAsync("wait 1.5\nscreen\nquit\n");
		Check(code == 0 && output.Contains("Loading Item Data...") && output.Contains("Load complete. Bootup Game..."), "the boot did not log its loading");
		Check(output.Contains("window: Windowed, mouse: Hidden"), "the mouse setting was not applied");
		Check(output.Contains("/root/Main/Title/Choice/Option: text \"New Game\"") && output.Contains("audio/title.ogg"),
			"the title did not come up with its music");

		string project = Path.Combine(Path.GetTempPath(), "crosstempus-broken");
		Directory.CreateDirectory(Path.Combine(project, "json"));
		File.Copy("project.godot", Path.Combine(project, "project.godot"), true);
		foreach (string file in Directory.GetFiles("json")) {
			File.Copy(file, Path.Combine(project, "json", Path.GetFileName(file)), true);
		}
		File.WriteAllText(Path.Combine(project, "json", "items.json"), "{ broken");
		var clock = Stopwatch.StartNew();
		(code, output) = await Game.RunAsync(string.Empty, project);
		Directory.Delete(project, true);
		Check(code == 1 && output.Contains("Error Loading Item JSON") && clock.Elapsed.TotalSeconds >= 3,
			"a broken data file did not log its error and exit with code 1 after 3 s");
	}
}
