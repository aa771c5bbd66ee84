/*
 * Wraps the engine's input queries so callers ask about a button by method instead of by action
 * string, with every action name taken from PlayerInput. Nothing is cached: each call reads the
 * engine's input state at that moment, so a Pressed result is true only in the frame of the press.
 */
using Godot;

namespace PelroVex;

/// <summary>
/// Pressed means pressed this frame; Held means down now.
/// </summary>
public static class Gamepad {
	public static bool PressedA() => Input.IsActionJustPressed(PlayerInput.A);
	public static bool PressedB() => Input.IsActionJustPressed(PlayerInput.B);
	public static bool PressedX() => Input.IsActionJustPressed(PlayerInput.X);
	public static bool PressedY() => Input.IsActionJustPressed(PlayerInput.Y);
	public static bool PressedL() => Input.IsActionJustPressed(PlayerInput.L);
	public static bool PressedR() => Input.IsActionJustPressed(PlayerInput.R);
	public static bool PressedSelect() => Input.IsActionJustPressed(PlayerInput.SELECT);

	public static bool HeldB() => Input.IsActionPressed(PlayerInput.B);
	public static bool HeldL() => Input.IsActionPressed(PlayerInput.L);
	public static bool HeldR() => Input.IsActionPressed(PlayerInput.R);

	public static bool UpPressed() => Input.IsActionJustPressed(PlayerInput.UP);
	public static bool DownPressed() => Input.IsActionJustPressed(PlayerInput.DOWN);
	public static bool LeftPressed() => Input.IsActionJustPressed(PlayerInput.LEFT);
	public static bool RightPressed() => Input.IsActionJustPressed(PlayerInput.RIGHT);
	public static bool UpHeld() => Input.IsActionPressed(PlayerInput.UP);
	public static bool DownHeld() => Input.IsActionPressed(PlayerInput.DOWN);

	/// <summary>
	/// Either left or up counts as previous, and right or down as next, so a list can be stepped
	/// along either axis.
	/// </summary>
	public static bool DpadPreviousPressed() => LeftPressed() || UpPressed();
	public static bool DpadNextPressed() => RightPressed() || DownPressed();

	public static bool FullscreenTogglePressed() => Input.IsActionJustPressed(PlayerInput.FULLSCREEN);
	public static bool ConsolePressed() => Input.IsActionJustPressed(PlayerInput.CONSOLE);
	public static bool ScreenshotPressed() => Input.IsActionJustPressed(PlayerInput.SCREENSHOT);
	public static bool QuicksavePressed() => Input.IsActionJustPressed(PlayerInput.QUICKSAVE);
	public static bool QuickloadPressed() => Input.IsActionJustPressed(PlayerInput.QUICKLOAD);

	/// <summary>
	/// The x value comes from left and right and the y value from up and down, with positive y
	/// meaning down; its length never exceeds 1.
	/// </summary>
	public static Vector2 GetDpadAxis() => Input.GetVector(PlayerInput.LEFT, PlayerInput.RIGHT, PlayerInput.UP, PlayerInput.DOWN);
}
