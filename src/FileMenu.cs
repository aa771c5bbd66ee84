/*
 * Shows a list of save files and lets the player save to or load from one with the gamepad. Each
 * time the panel becomes visible, every save is read from disk and the slot labels and detail
 * panels are refilled. While processing is on, each frame either animates the slot list sliding or
 * reads input. The selected save is the cursor row (0–2) plus the scroll offset. The mode starts
 * as save in _Ready, and choosing a file saves or loads depending on it.
 */
using Godot;
using System;

namespace PelroVex;
public partial class FileMenu : Panel
{
	private enum Mode
	{
		Save,
		Load
	}
	const int MAX_SLOTS = 10;
	const float POINTER_X = 44;
	const float POINTER_Y = 44;
	const float POINTER_Y_SPACING = 40;
	[Export] private SaveSlot[] _saveSlots;
	[Export] private PartySlot[] _partySlots;
	[Export] private Control _pointer;
	[Export] private Label _saveLoadLabel;
	[Export] private Label _locationLabel;
	[Export] private Label _goldLabel;
	[Export] private Label _timeLabel;
	// slide effect on the file slots
	[Export] private double _slideSpeed = 600;

	private Save[] _saves;
	int _slotIndex;
	int _offset;
	int _slideDirection;
	float _slideAmount;
	float _slideCounter;
	Vector2[] _slotStartPositions;
	private Mode _mode;

	public override void _Ready()
	{
		SetSaveMode();
		
		SetProcess(false);
		_pointer.Hide();
		VisibilityChanged += HandleVisibilityChanged;
		_saves = new Save[MAX_SLOTS];

		// Start positions are captured once, so each slide frame sets an absolute position from
		// them instead of adding up movement.
		_slotStartPositions = new Vector2[_saveSlots.Length];
		for (int i = 0; i < _saveSlots.Length; i++)
			_slotStartPositions[i] = _saveSlots[i].GlobalPosition;
	}

	private void HandleVisibilityChanged()
	{
		if (Visible)
		{
			PopulateSlots();
			PopulatePanels();
		}
	}

	public void PopulateSlots()
	{
		for (int i = 0; i < _saves.Length; i++)
		{
			Save save = Save.Load(i);
			_saves[i] = save;
			_saveSlots[i].SetChapter(save.ChapterName);
		}
	}
	public void PopulatePanels()
	{
		// Cursor row plus scroll offset gives the save index; for example, row 2 with offset 3
		// shows save 5.
		int index = _slotIndex + _offset;
		Save save = _saves[index];
		_locationLabel.Text = save.Location;
		_goldLabel.Text = $"{save.Gold}";
		_timeLabel.Text = save.Time ?? "";
		
		// There are three party panels, and any panel beyond the save's party count is cleared.
		for (int i = 0; i < 3; i++)
		{
			if (i < save.Party.Count)
				_partySlots[i].Populate(save.Party[i]);
			else
				_partySlots[i].Clear();
		}
	}

	public override void _Process(double delta)
	{
		// hacky to get the pointer in position
		// before the fileMenu pointer appears
		if (!_pointer.Visible)
		{
			_pointer.Show();
			UpdatePointerPosition();
		}
		if (_slideDirection != 0)
			SlotSlide(delta);
		else
			ProcessInput();
	}

	private void SlotSlide(double delta)
	{
		// A positive direction moves the slots down when scrolling up, and a negative one moves
		// them up when scrolling down.
		float movement = (float)(_slideDirection * delta * _slideSpeed);
		_slideAmount += movement;
		_slideCounter += Math.Abs(movement);
		// A slide stops after one row spacing and snaps to -(spacing × offset), which drops
		// per-frame overshoot; offset 3 gives -120.
		if (_slideCounter >= POINTER_Y_SPACING)
		{
			_slideDirection = 0;
			_slideCounter = 0;
			_slideAmount = -(POINTER_Y_SPACING * _offset);
		}
		Vector2 offset = new Vector2(0, _slideAmount);
		for (int i = 0; i < _saveSlots.Length; i++)
			_saveSlots[i].GlobalPosition = _slotStartPositions[i] + offset;
	}

	public void SetSaveMode()
	{
		_mode = Mode.Save;
		_saveLoadLabel.Text = "Save Game";
	}
	public void SetLoadMode()
	{
		_mode = Mode.Load;
		_saveLoadLabel.Text = "Load Game";
	}
	private void ProcessInput()
	{
		if (Gamepad.UpPressed())
			ScrollUp();
		else if (Gamepad.DownPressed())
			ScrollDown();
		else if (Gamepad.PressedB())
			Close();
		else if (Gamepad.PressedA())
			FileSelected();
	}
	private void FileSelected()
	{
		if (_mode == Mode.Save)
			SaveSelected();
		else
			LoadSelected();
	}
	private void ScrollUp()
	{
		// no more scrolling up after reaching top
		if (_slotIndex + _offset <= 0)
			return;

		if (_slotIndex > 0)
			_slotIndex--;
		else
		{
			_offset--;
			_slideDirection = 1;
		}
		Sounds.Play("cursor.ogg");
		UpdatePointerPosition();
	}
	private void ScrollDown()
	{
		// The last valid save index is MAX_SLOTS - 1.
		if (_slotIndex + _offset + 1 >= MAX_SLOTS)
			return;

		// The cursor moves among three visible rows, and from row 2 the list scrolls instead.
		if (_slotIndex < 2)
			_slotIndex++;
		else
		{
			_offset++;		
			_slideDirection = -1;
		}
		Sounds.Play("cursor.ogg");
		UpdatePointerPosition();
	}
	private void UpdatePointerPosition()
	{
		// The pointer is placed relative to the panel; row 1 gives y = 44 + 40 = 84.
		_pointer.GlobalPosition = GlobalPosition + new Vector2(POINTER_X, POINTER_Y + POINTER_Y_SPACING * _slotIndex);
		PopulatePanels();
	}
	public void Close()
	{
		_pointer.Hide();
		SetProcess(false);

		// Load mode returns to the title screen, and save mode returns to the main menu.
		if (_mode == Mode.Load)
		{
			Hide();
			Title.Activate();
		}
		else
		{
			MainMenu.OpenFromSubMenu();
		}
	}
	private void SaveSelected()
	{
		Data.SaveIndex = _slotIndex + _offset;
		World.SaveGame();
		// The saves are reloaded from disk so the slot shows what was just written.
		PopulateSlots();
		PopulatePanels();
	}
	private void LoadSelected()
	{
		Save save = _saves[_slotIndex + _offset];
		// A negative ChapterIndex marks a slot that can't be loaded, so the press is ignored.
		if (save.ChapterIndex < 0) // not unlocked
			return;
		Data.SaveIndex = _slotIndex + _offset;
		Fader.FadeOut(2);
		World.LoadGame(Data.SaveIndex);
		Hide();
		SetProcess(false);
	}
}
