using System;
using System.Linq;
using System.Threading.Tasks;
using Godot;

namespace PelroVex;

/// <summary>
/// The game's test runner, started by Bootup in test mode. Every BaseTest subclass runs in turn
/// inside the running game and drives it as a player does: input actions pressed, frames awaited.
/// A test fails by throwing.
/// </summary>
public abstract class BaseTest {
	protected abstract Task RunAsync();

	public static async Task RunTestSuiteAsync() {
		int passed = 0;
		int failed = 0;
		var tests = typeof(BaseTest).Assembly.GetTypes()
			.Where(type => type.IsSubclassOf(typeof(BaseTest)) && !type.IsAbstract)
			.OrderBy(type => type.Name);

		foreach (Type type in tests) {
			try {
				await ((BaseTest)Activator.CreateInstance(type)).RunAsync();
				passed++;
				Debug.Log($"PASS {type.Name}");
			} catch (Exception e) {
				failed++;
				Debug.Log($"FAIL {type.Name}: {e.Message}");
			}
		}

		Debug.Log($"{passed} passed, {failed} failed");
	}

	protected static void Check(bool condition, string message) {
		if (!condition) {
			throw new Exception(message);
		}
	}

	/// <summary>
	/// Presses an input action for a few frames, then releases it.
	/// </summary>
	public static async Task PressAsync(string action, double seconds = 0.05) {
		Input.ActionPress(action);
		await Utility.WaitForSeconds(seconds);
		Input.ActionRelease(action);
		await Utility.WaitForSeconds(0.05);
	}
}
