/*
 * Shows a vertical list of gamepad-selectable text options, with a pointer node that follows the
 * highlighted row. Populate fills the fields and resets the selection to the first row. The caller
 * polls UpdateInput each frame; it moves the cursor with wraparound inside the active count, and
 * on A it calls the overridable SelectOption hook and returns true.
 */
using Godot;
using System;
namespace PelroVex;
public partial class TextChoice : Control
{
	[Export] private Control _pointer;
	[Export] private float _optionSpacing = 14.0f;
	[Export] private Vector2 _pointerOffset = Vector2.Zero;
	[Export] private RichTextLabel[] _textfields;

	// index of which option is selected
	public int Index { get; set; }
	// active option count
	protected int _activeOptionsCount;

	// Called when the node enters the scene tree for the first time.
	public override void _Ready()
	{
		SetProcess(false);
		// Until Populate runs, every text field counts as active.
		_activeOptionsCount = _textfields.Length;
	}

	// Called when a choice is made
	protected virtual void SelectOption() {}
	
	private const string EMPTY_OPTION = "(Empty)";
	// Populates main choices
	public void Populate(string[] options)
	{
		Index = 0;
		Show();
		UpdatePointerPosition();
		_pointer.Show();
		for (int i=0; i<_textfields.Length; i++)
		{
			// Fields past the end of options show the placeholder and fall outside the active
			// count; a null or empty option inside the count shows the placeholder but can still
			// be selected.
			string s = i < options.Length ? options[i] : string.Empty;
			_textfields[i].Text = string.IsNullOrEmpty(s) ? EMPTY_OPTION : s;
		}

		_activeOptionsCount = Mathf.Min(options.Length, _textfields.Length);
	}

	public bool UpdateInput()
	{
		if (!Visible)
		{
			return false;
		}
		if (Gamepad.UpPressed() && _activeOptionsCount > 0)
		{
			// Up from the first row wraps to the last active row; with 3 active options, Index 0
			// becomes 2.
			Index = Index == 0 ? _activeOptionsCount - 1 : Index - 1;
			UpdatePointerPosition();
			Sounds.Play("cursor.ogg");
		}
		else if (Gamepad.DownPressed() && _activeOptionsCount > 0)
		{
			// Down wraps by modulo; with 3 active options, Index 2 becomes 0.
			Index = (Index + 1) % _activeOptionsCount;
			UpdatePointerPosition();
			Sounds.Play("cursor.ogg");
		}
		else if (Gamepad.PressedA())
		{
			SelectOption();
			// A is accepted even when no options are active, and true tells the caller a choice
			// was made.
			return true;
		}
		return false;
	}

	public void UpdatePointerPosition()
	{
		// Rows sit _optionSpacing apart, starting 6 units down; Index 2 with spacing 14 puts the
		// pointer at (1, 34) plus the offset from this control's position, and only that row turns
		// gold.
		_pointer.GlobalPosition = GlobalPosition + new Vector2(1.0f, 6.0f + Index * _optionSpacing) + _pointerOffset;
		for (int i=0; i<_textfields.Length; i++)
		{
			_textfields[i].Modulate = i == Index ? Colors.Gold : Colors.White;
		}
	}
}
