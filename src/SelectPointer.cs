/*
 * Draws a cursor over one chosen entity and lets the gamepad cycle through candidate targets,
 * confirm one or back out. SetPotentialTargets fills the candidate list and enables processing.
 * Each frame, _Process polls input through SelectTarget, replaces dead targets and moves the
 * control over the current one. Confirm and cancel both report back to the stored ActionPanel.
 */
using Godot;
using System.Collections.Generic;

namespace PelroVex;

public partial class SelectPointer : Control
{
	private static readonly Vector2 OFFSET = new Vector2(-20, -16);

	private Entity _target;

	private ActionPanel _previousActionPanel;

	private List<Entity> _potentialTargets = new List<Entity>();

	public override void _Ready()
	{
		SetProcess(false);
	}

	public void SetTarget(Entity target)
	{
		if (_target != null && !_target.IsAlive)
		{
			_target = null;
		}
		_target = target;

		// Visibility and per-frame processing follow whether a target exists, so passing null
		// hides the pointer and stops input polling.
		Visible = _target != null;
		SetProcess(Visible);

		SetPosition();

		if (target == null)
		{
			InfoPanel.Populate(string.Empty);
		}
		else
		{
			InfoPanel.Populate(target.CharacterName);
		}
	}

	public void SetPotentialTargets(List<Entity> targets, ActionPanel panel)
	{
		SetProcess(true);

		_potentialTargets.Clear();
		if (targets != null)
		{
			_potentialTargets.AddRange(targets);
		}
		_previousActionPanel = panel;

		Visible = _potentialTargets != null && _potentialTargets.Count > 0;

		if (!Visible)
		{
			return;
		}

		// Keeps the previous target if it is still a candidate, otherwise defaults to the first
		// one.
		if (_target == null || !_potentialTargets.Contains(_target))
		{
			_target = _potentialTargets[0];
		}

		SetTarget(_target);
		SetPosition();
	}

	private void SelectTarget()
	{
		if (_potentialTargets == null || _potentialTargets.Count == 0)
		{
			return;
		}

		if (Gamepad.DpadPreviousPressed())
		{
			Prev();
		}
		else if (Gamepad.DpadNextPressed())
		{
			Next();
		}
		else if (Gamepad.PressedA())
		{
			Sounds.Play("cursor.ogg");

			_previousActionPanel.TargetSelected(_target);
			_potentialTargets.Clear();

			Hide();
			SetProcess(false);
			InfoPanel.Populate(string.Empty);
		}
		else if (Gamepad.PressedB())
		{
			Hide();
			SetProcess(false);
			_potentialTargets.Clear();
			InfoPanel.Populate(string.Empty);

			// Cancelling hands control back by the panel's Index: 0 reactivates the panel, 1 and 2
			// re-run its option selection, and any other value just returns.
			switch(_previousActionPanel.Index)
				{
					case 0:
						_previousActionPanel.SetActive(true);
						return;
					case 1:
						_previousActionPanel.SelectOption();
						return;
					case 2:
						_previousActionPanel.SelectOption();
						return;
				}
				return;
		}
	}

	private void Prev()
	{
		int index = _target != null ? _potentialTargets.IndexOf(_target) : 0;
		// Wraps backwards, so with 3 targets index 0 becomes 2.
		index = index == 0 ? _potentialTargets.Count - 1 : index - 1;

		if (index < 0)
		{
			return;
		}

		SetTarget(_potentialTargets[index]);

		Sounds.Play("cursor.ogg");
	}

	private void Next()
	{
		int index = _target != null ? _potentialTargets.IndexOf(_target) : 0;
		// Wraps forwards with modulo, so with 3 targets index 2 becomes 0.
		index = (index + 1) % _potentialTargets.Count;

		if (index < 0)
		{
			return;
		}

		SetTarget(_potentialTargets[index]);

		Sounds.Play("cursor.ogg");
	}

	public override void _Process(double delta)
	{
		if (!Visible)
		{
			return;
		}

		SelectTarget();

		if (_target == null)
		{
			Hide();
			return;
		}

		if (_previousActionPanel != null && !_previousActionPanel.IsAlive)
		{
			_previousActionPanel.HideSwitchActionPanel();
			_target = null;

			Hide();
			_potentialTargets.Clear();
		}
		else if (!_target.IsAlive)
		{
			// A dead target is dropped and the first remaining candidate takes its place; with
			// none left, the panel is reactivated.
			_potentialTargets.Remove(_target);
			_target = null;

			if (_potentialTargets.Count == 0)
			{
				_previousActionPanel.SetActive(true);
				return;
			}

			_target = _potentialTargets[0];
		}
		else
		{
			SetPosition();
		}
	}

	private void SetPosition()
	{
		if (_target == null)
		{
			return;
		}

		Position = _target.GetGlobalTransformWithCanvas().Origin + OFFSET;
	}
}
