using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace PelroVex;

/// <summary>
/// Keys anywhere: fullscreen toggles the window mode, console toggles the log, screenshot writes a
/// PNG beside the executable.
/// </summary>
public class KeysTest : BaseTest {
	protected override async Task RunAsync() {
		var log = Game.Find<LogText>("Main/LogText");
		bool fullscreen = Utility.IsFullscreen();
		bool logShown = log.Visible;
		string[] before = Directory.GetFiles(Game.ExeDir, "screenshot_*.png");

		await PressAsync("fullscreen");
		await PressAsync("console");
		await PressAsync("screenshot");
		string[] shots = Directory.GetFiles(Game.ExeDir, "screenshot_*.png").Except(before).ToArray();
		foreach (string shot in shots) {
			File.Delete(shot);
		}
		Check(Utility.IsFullscreen() != fullscreen, "fullscreen did not toggle the window mode");
		Check(log.Visible != logShown, "console did not toggle the log");
		Check(shots.Length == 1, "screenshot did not write a PNG beside the executable");

		await PressAsync("fullscreen");
		await PressAsync("console");
	}
}
