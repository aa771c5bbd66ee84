/*
 * Overlay that mirrors the debug log history into a label, and also polls gamepad shortcuts for
 * fullscreen, console toggling and screenshots.
 */
using Godot;

namespace PelroVex
{
	public partial class LogText : Control
	{
		private static LogText _instance;
		[Export] RichTextLabel _label;
		public override void _Ready()
		{
			_instance = this;
		}
		
		public static void Open()
		{
			_instance.Show();
		}

		public static void Close()
		{
			_instance.Hide();
		}

		public override void _Process(double delta)
		{
			if (Gamepad.FullscreenTogglePressed())
			{
				Utility.ToggleFullscreen();
			}
			if (Gamepad.ConsolePressed())
			{
				Visible = !Visible;
			}
			if (Gamepad.ScreenshotPressed())
			{
				Utility.SaveScreenshot(this);
			}
			// The shortcuts sit above this check so they still work while hidden, and the label is
			// only rewritten when the history changed.
			if(!Visible) return;
			if(_label.Text == Debug.History) return;
			_label.Text = Debug.History;
		}
	}
}
