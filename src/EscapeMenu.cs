/*
 * Pause menu offering resume or quit to title, opened through the static Open on the single
 * instance registered in _Ready.
 */
using static PelroVex.PlayerInput;
using static Godot.Input;

namespace PelroVex;

public partial class EscapeMenu : TextChoice
{
	static EscapeMenu _instance;

	bool _frameSkipped;

    public override void _Ready()
    {
		_instance = this;
        base._Ready();
    }
    
    public static void Open()
    {
		World.Paused = true;
		Sounds.Play("cursor.ogg");
		// Reset so the first processed frame after opening reads no input.
		_instance._frameSkipped = false;
		_instance.Show();
		_instance.SetProcess(true);
		_instance.Index = 0;
		_instance.UpdatePointerPosition();
    }
    
    protected override void SelectOption()
    {
        switch (Index) {
		case 0:
			Resume();
		break;
		case 1:
			Quit();
		break;
        }
    }
    
    void Resume()
    {
		Hide();
		Sounds.Play("cursor.ogg");
		World.Paused = false;
    }
    
    void Quit()
    {
		Hide();
		Sounds.Play("cursor.ogg");
		World.ClearMap();
		Title.Activate();
    }
    
    public override void _Process(double delta)
    {
        if (!Visible) {
			return;
        }

		if (!_frameSkipped) {
			_frameSkipped = true;
			return;
		}

		if (UpdateInput()) {
			return;
		}

		// Any of select, Y, B or X closes the menu and unpauses the world, once the base input
		// handling has declined the frame.
		if (Gamepad.PressedSelect() || Gamepad.PressedY() || Gamepad.PressedB() || Gamepad.PressedX()) {
			Resume();
			return;
		}
    }
}
