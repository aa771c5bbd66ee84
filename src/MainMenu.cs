/*
 * Runs the pause menu through one static instance saved in _Ready. Open pauses the world, then
 * fades the panel in before input processing starts. Per-frame input moves an index across the
 * icons and shows only the menu at that index. Selecting hands input to that menu by hiding the
 * icons and stopping this node's processing, until OpenFromSubMenu restores both. Close stops
 * processing first, then fades out and unpauses the world.
 */
using Godot;
using System.Threading.Tasks;

namespace PelroVex;

public partial class MainMenu : Panel
{
	private static readonly Vector2 _pointerOffset = new Vector2(12, -13);

	[Export]
	private Control _pointer;
	[Export]
	private Control[] _icons;
	[Export]
	private Control[] _menus;
	[Export]
	private Control _iconContainer;

	private static MainMenu _instance;

	private int _index;

	private enum MenuOrder
	{
		Equip = 0,
		Item = 1,
		Tech = 2,
		Swap = 3,
		Config = 4,
		File = 5
	}

	public override void _Ready()
	{
		_instance = this;
		SetProcess(false);
	}

	public static void Open()
	{
		Textbox.ForceClose();
		Sounds.Play("open.ogg");
		World.Paused = true;
		OpenAsync();
	}

	private static async Task OpenAsync()
	{
		await Fader.FadeInAsync(5);
		_instance.Show();
		_instance.UpdatePointerPosition();
		await Fader.FadeOutAsync(5);
		// Input is read only after the fade finishes, so presses made during the transition are
		// ignored.
		_instance.SetProcess(true);
	}

	public override void _Process(double delta)
	{
		UpdateInput();
	}

	public void Close()
	{
		Sounds.Play("open.ogg");
		SetProcess(false);
		CloseAsync();
	}

	private async Task CloseAsync()
	{
		await Fader.FadeInAsync(5);
		Hide();
		await Fader.FadeOutAsync(5);
		World.Paused = false;
	}

	private void UpdateInput()
	{
		if (Gamepad.LeftPressed())
		{
			// Wraps to the end: with five icons, index 0 becomes 4.
			_index = _index == 0 ? _icons.Length - 1 : _index - 1;
			UpdatePointerPosition();
			Sounds.Play("cursor.ogg");
		}
		else if (Gamepad.RightPressed())
		{
			_index = (_index + 1) % _icons.Length;
			UpdatePointerPosition();
			Sounds.Play("cursor.ogg");
		}
		else if (Gamepad.PressedA())
		{
			SelectOption();
		}
		else if (Gamepad.PressedB() || Gamepad.PressedSelect() || Gamepad.PressedX())
		{
			Close();
		}
	}

	private void UpdatePointerPosition()
	{
		_pointer.GlobalPosition = _icons[_index].GlobalPosition + _pointerOffset;
		// Menus are matched to icons by their array position.
		for (var i = 0; i < _menus.Length; i++)
			_menus[i].Visible = i == _index;
	}

	public static void OpenFromSubMenu()
	{
		Sounds.Play("cursor.ogg");
		_instance.SetProcess(true);
		_instance._iconContainer.Show();
	}

	private void SelectOption()
	{
		Sounds.Play("cursor.ogg");
		_iconContainer.Hide();
		SetProcess(false);
		_menus[_index].Show();
		_menus[_index].SetProcess(true);
	}
}
