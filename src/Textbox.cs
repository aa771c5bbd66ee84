/*
 * Runs one on-screen dialogue box that types queued lines out a character at a time, reached
 * through static methods that all go through the instance stored in _Ready. QueueText opens the
 * box with a first line or appends later ones. Each frame, _Process runs the mask opening
 * animation, then printing and input, and finally the closing animation, which hides the box and
 * stops processing. Pressing A, or an unpaused timeout, finishes the current line or moves to the
 * next queued one, closing the box when none are left. While choices are visible they take the
 * input, and a confirmed pick closes the box.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PelroVex;

public partial class Textbox : Control
{

	private const float _lerpSpeed = 7;

	// Y position for near top textbox
	private const float NEAR_TOP_Y = 100;

	/// <summary>
	/// The unprinted tail is drawn fully transparent so it still takes up layout space, and word
	/// wrapping stays the same as characters appear.
	/// </summary>
	private const string _TEXT_FMT = "{0}[color=#ffffff00]{1}[/color]";

	private const float TOP_POSITION = 20;
	private const float BOTTOM_POSITION = 182;

	// Timeout on textboxes
	private const double TIMEOUT_SECONDS = 6;

	private const int PRINT_SPEED_MSEC = 25;
	/// <summary>
	/// Every static member goes through this, so calling one before _Ready has run throws a
	/// NullReferenceException.
	/// </summary>
	private static Textbox _instance;

	[Export]
	private RichTextLabel _textLabel;

	[Export]
	private Control _topMask;

	[Export]
	private Control _bottomMask;

	[Export]
	private TextboxChoice _textChoice;

	private int _curIndex = 0;

	private string _targetText;
	private ulong _nextPrintMsec = 0;
	private static readonly Vector2 _topOpen = new Vector2(0, -30);
	private static readonly Vector2 _topClosed = new Vector2(0, 0);
	private static readonly Vector2 _bottomOpen = new Vector2(0, 60);
	private static readonly Vector2 _bottomClosed = new Vector2(0, 30);
	/// <summary>
	/// Progress of the current mask animation, from 0 to 1; it is reset to 0 at the start of each
	/// open and close.
	/// </summary>
	private float _maskPercent = 0;
	private double _timeoutTime;
	private bool _printing = false;
	private bool _isOpening = false;
	private bool _isClosing = false;
	private List<string> _queuedText;
	/// <summary>
	/// Open reads this to place the box and Close clears it, so SetSpeaker must be called before
	/// each QueueText that opens the box.
	/// </summary>
	private static Entity _speaker;
	
	public static Script NextScript => _instance._textChoice.NextScript;

	public static bool IsActive => _instance.Visible;


	public override void _Ready()
	{
		_instance = this;

		_queuedText = new();
	}
	
	public static void SetSpeaker(Entity speaker)
	{
		_speaker = speaker;
	}

	public static async Task WaitUntilHidden()
	{
		while (_instance.Visible)
		{
			await Utility.WaitForSeconds(0.1);
		}
	}

	public static void ForceClose()
	{
		// On a visible box this only starts the closing animation; the box hides a few frames
		// later.
		if (!_instance.Visible)
		{
			return;
		}

		_instance.Close();
	}

	public static void PopulateChoices(Act[] options = null)
	{
		_instance._textChoice.Populate(options);
	}

	public override void _Process(double delta)
	{
		if (!Visible)
		{
			// Processing stays off until Open turns it back on.
			SetProcess(false);
			return;
		}

		if (_isOpening)
		{
			ProcessOpening(delta);
			return;
		}

		if (_isClosing)
		{
			ProcessClosing(delta);
			return;
		}

		if (_printing)
		{
			Print();
		}

		ProcessInput();
	}

	private void ProcessOpening(double delta)
	{
		// The masks slide from closed to open as the percent rises at _lerpSpeed per second.
		_maskPercent = Mathf.Min(_maskPercent + (float)delta * _lerpSpeed, 1);
		_topMask.Position = _topClosed.Lerp(_topOpen, _maskPercent);
		_bottomMask.Position = _bottomClosed.Lerp(_bottomOpen, _maskPercent);

		if (_maskPercent >= 1)
		{
			_isOpening = false;
		}
	}

	private void ProcessClosing(double delta)
	{
		// The reverse of opening; the box hides once the masks are closed.
		_maskPercent = Mathf.Min(_maskPercent + (float)delta * _lerpSpeed, 1);
		_topMask.Position = _topOpen.Lerp(_topClosed, _maskPercent);
		_bottomMask.Position = _bottomOpen.Lerp(_bottomClosed, _maskPercent);

		if (_maskPercent >= 1)
		{
			_isClosing = false;
			Hide();
		}
	}

	private void Print()
	{
		// below allows go-when-held behavior
		var curMsec = Time.GetTicksMsec();
		if (curMsec <= _nextPrintMsec)
		{
			return;
		}

		// At most one character appears per frame, so at 30 fps (about 33 ms per frame) printing
		// runs slower than one character every 25 ms.
		_nextPrintMsec = curMsec + PRINT_SPEED_MSEC;
		if (_curIndex < _targetText.Length)
		{
			_curIndex++;
			SetLabel();
		}

		// Also catches empty text, which stops printing at once.
		if (_curIndex >= _targetText.Length)
		{
			_printing = false;
		}
	}

	private void ProcessInput()
	{
		if (_isOpening || _isClosing)
		{
			return;
		}

		// The timeout only fires while unpaused, yet the deadline keeps running, so it may fire as
		// soon as the pause ends. Choices wait for the player's pick.
		if (World.Paused == false && !_textChoice.Visible && Time.GetUnixTimeFromSystem() >= _timeoutTime)
		{
			NextPressed();
			return;
		}

		if (Gamepad.PressedY())
		{
			SwapPositionPressed();
		}

		if (_textChoice.Visible)
		{
			if (_textChoice.UpdateInput())
			{
				_textChoice.Hide();
				Close();
			}
			return;
		}

		if (Gamepad.PressedA())
		{
			NextPressed();
		}
	}

	private void SwapPositionPressed()
	{
		// Any Y other than TOP goes to TOP; 182 becomes 20 and 20 becomes 182.
		SetPositionY(Position.Y == TOP_POSITION ? BOTTOM_POSITION : TOP_POSITION);
	}

	private void SetPositionY(float y)
	{
		Position = new Vector2(Position.X, y);
	}

	private void NextPressed()
	{
		// The first press reveals the rest of the line, and a second press advances.
		if (_curIndex < _targetText.Length)
		{
			_curIndex = _targetText.Length;
			SetLabel();
			return;
		}

		if (_queuedText.Count == 0)
		{
			Close();
			return;
		}

		// get next
		var next = _queuedText[0];
		_queuedText.RemoveAt(0);

		SetText(next);
	}

	private void Close()
	{
		// Repeated calls while closing would otherwise restart the animation.
		if (_isClosing)
		{
			return;
		}

		_speaker = null;
		_maskPercent = 0;
		_isOpening = false;
		_isClosing = true;
		// The masks snap open first, so closing looks the same even if opening was cut short.
		_topMask.Position = _topOpen;
		_bottomMask.Position = _bottomOpen;
		// Lines still waiting in the queue are dropped.
		_queuedText.Clear();
	}

	public static void QueueText(string text)
	{
		if (_instance.Visible)
		{
			_instance._queuedText.Add(text);
			return;
		}

		_instance.Open();
		_instance.SetText(text);
	}

	private void Open()
	{
		Show();

		Position = new Vector2(Position.X, TOP_POSITION);

		_isClosing = false;
		_isOpening = true;
		_maskPercent = 0;
		_topMask.Position = _topClosed;
		_bottomMask.Position = _bottomClosed;
		
		// A speaker above Y 100 on the canvas would sit under a top box, so the box moves to the
		// bottom; a speaker at Y 80 puts it at 182.
		var shouldNearTop = _speaker != null && _speaker.GetGlobalTransformWithCanvas().Origin.Y < NEAR_TOP_Y;
		SetPositionY(shouldNearTop ? BOTTOM_POSITION : TOP_POSITION);

		SetProcess(true);
	}

	private void SetText(string text)
	{
		_curIndex = 0;
		_printing = true;
		_textLabel.Text = "";
		_targetText = GetFinalText(text);
		// The deadline counts from the start of printing, so a long line leaves less time after it
		// finishes.
		_timeoutTime = Time.GetUnixTimeFromSystem() + TIMEOUT_SECONDS;
		// With the index at 0, the whole line starts out transparent.
		SetLabel();
	}

	// translate character IDs starting with ~#
	private string GetFinalText(string text)
	{
		if (!text.Contains("~#"))
		{
			return text;
		}

		// Replaces every character ID found, longest first, so an ID that is a prefix of another
		// does not match inside the longer one.
		foreach (var kvp in Data.Characters.OrderByDescending(c => c.Value.Id.Length))
		{
			if (text.Contains("~#" + kvp.Value.Id))
			{
				text = text.Replace("~#" + kvp.Value.Id, kvp.Value.Name);
			}
		}

		return text;
	}

	private void SetLabel()
	{
		// With "Hello" at index 2, the label becomes "He[color=#ffffff00]llo[/color]".
		string first = _targetText.Substr(0, _curIndex);
		string last = _targetText.Substr(_curIndex, _targetText.Length);
		_textLabel.Text = string.Format(_TEXT_FMT, first, last);
	}
}
