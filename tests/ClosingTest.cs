using System.Threading.Tasks;

namespace PelroVex;

/// <summary>
/// Closing the window logs "Quit App", frees the music and ends the program; the title's Quit ends
/// it with code 0.
/// </summary>
public class ClosingTest : BaseTest {
	protected override async Task RunAsync() {
		var (code, output) = await Game.RunAsync("wait 1.5\nquit\nwait 5\n");
		Check(code == 0 && output.Contains("Quit App") && output.Contains("FMOD unloaded"), "closing the window did not quit and free the music");

		(code, output) = await Game.RunAsync("wait 1.5\ndown\ndown\na\nwait 5\nscreen\n");
		Check(code == 0 && !output.Contains("end of screen"), "the title's Quit did not end the program");
	}
}
