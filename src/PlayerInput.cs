/*
 * Gamepad passes these strings to the engine's input queries, so each must match an action in the
 * input map letter for letter; renaming one here requires the same rename there.
 */
namespace PelroVex;

/// <summary>
/// Input action names as set in the project's input map.
/// </summary>
public static class PlayerInput {
	public const string UP = "up";
	public const string DOWN = "down";
	public const string LEFT = "left";
	public const string RIGHT = "right";
	public const string A = "a";
	public const string B = "b";
	public const string X = "x";
	public const string Y = "y";
	public const string L = "l";
	public const string R = "r";
	public const string SELECT = "select";
	public const string FULLSCREEN = "fullscreen";
	public const string CONSOLE = "console";
	public const string SCREENSHOT = "screenshot";
	public const string QUICKSAVE = "quicksave";
	public const string QUICKLOAD = "quickload";
}
