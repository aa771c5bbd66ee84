using System.Threading.Tasks;

namespace PelroVex;

/// <summary>
/// Test mode: Bootup runs the suite in place of the boot (it waits in the tree, the game was not
/// booted); the quit that follows ends the run that CI reads.
/// </summary>
public class TestModeTest : BaseTest {
	protected override Task RunAsync() {
		Check(Utility.HasCommandLineArgument("test") && Game.Find<Bootup>("Main/Bootup") != null, "the suite does not run from Bootup's test mode");
		Check(!Debug.History.Contains("Load complete. Bootup Game..."), "test mode booted the game");
		return Task.CompletedTask;
	}
}
