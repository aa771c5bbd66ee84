using System.Threading.Tasks;

namespace PelroVex;

/// <summary>
/// Run by Bootup for the "test" command-line argument. The game has no in-engine tests, so this
/// only logs that and returns.
/// </summary>
public static class BaseTest {
	public static Task RunTestSuiteAsync() {
		Debug.Log("No in-engine tests to run.");
		return Task.CompletedTask;
	}
}
