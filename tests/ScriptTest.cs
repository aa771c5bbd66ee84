/*
 * Checks Script's requirement rules on in-memory objects, without the scene tree. A required 0 is
 * met by an absent key, while a required 1 is not.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PelroVex;

/// <summary>
/// A script runs only behind keys holding its required values; a missing key counts as 0.
/// </summary>
public class ScriptTest : BaseTest {
	protected override Task RunAsync() {
		var script = new Script { Requires = new Dictionary<string, int> { { "met", 1 }, { "angry", 0 } } };
		Check(!script.PassesRequirements(new Dictionary<string, int>()), "a missing required key passed");
		Check(script.PassesRequirements(new Dictionary<string, int> { { "met", 1 } }), "a missing key did not count as 0");
		// Here angry is 2 where 0 is required, so passing needs an exact match rather than a
		// minimum.
		Check(!script.PassesRequirements(new Dictionary<string, int> { { "met", 1 }, { "angry", 2 } }), "a wrong key value passed");
		Check(new Script().PassesRequirements(new Dictionary<string, int>()), "a script without requirements did not pass");
		Check(!new Script().CanExecute(), "a script without acts can execute");
		return Task.CompletedTask;
	}
}
