/*
 * Routes target selection from a static entry point to an array of SelectPointer controls through
 * the single instance stored in _Ready. SelectTarget drives only the first pointer and hides the
 * rest. SelectAll places one pointer per target, and this node then polls confirm and cancel
 * itself. Confirming passes the whole list to the ActionPanel; cancelling clears all pointers and
 * returns to the panel according to its Index.
 */
using Godot;
using System.Collections.Generic;

namespace PelroVex;

public partial class SelectPointers : Control
{
	private static SelectPointers _instance;

	[Export]
	private SelectPointer[] _selectPointers;

	private bool _selectAll;

	private List<Entity> _targets;

	private ActionPanel _previousActionPanel;

	public override void _Ready()
	{
		_instance = this;
		SetProcess(false);
	}

	public void InstanceSelectAll(List<Entity> targets, ActionPanel panel)
	{
		_selectAll = true;
		_targets = targets;
		_previousActionPanel = panel;

		for (int i = 0; i < _selectPointers.Length; i++)
		{
			SelectPointer pointer = _selectPointers[i];
			// Pointers beyond the target count get an empty list, which hides them; targets beyond
			// the pointer count get no pointer.
			if (i >= targets.Count)
			{
				pointer.SetPotentialTargets(null, null);
			}
			else
			{
				pointer.SetTarget(targets[i]);
			}
		}

		SetProcess(true);
	}

	public static void SelectAll(List<Entity> targets, ActionPanel panel)
	{
		_instance.InstanceSelectAll(targets, panel);
	}

	public static void SelectTarget(List<Entity> targets, ActionPanel panel)
	{
		_instance.InstanceSelectTarget(targets, panel);
	}

	public void InstanceSelectTarget(List<Entity> targets, ActionPanel panel)
	{
		_targets = null;

		_selectAll = false;
		_previousActionPanel = panel;
		_selectPointers[0].SetPotentialTargets(targets, panel);

		for (int i = 1; i < _selectPointers.Length; i++)
		{
			_selectPointers[i].SetPotentialTargets(null, null);
		}

		// In single-target mode the first pointer's own _Process polls input, so this node stops
		// processing.
		SetProcess(false);
	}

	public override void _Process(double delta)
	{
		if (!_selectAll)
		{
			return;
		}

		if (Gamepad.PressedA())
		{
			_selectAll = false;
			Sounds.Play("cursor.ogg");

			_previousActionPanel.TargetsSelected(_targets);
			InfoPanel.Populate(string.Empty);

			_targets = null;

			for (int i = 0; i < _selectPointers.Length; i++)
			{
				_selectPointers[i].SetTarget(null);
			}

			SetProcess(false);
		}
		else if (Gamepad.PressedB())
		{
			_selectAll = false;
			SetProcess(false);
			Sounds.Play("cursor.ogg");
			InfoPanel.Populate(string.Empty);

			InfoPanel.Populate(string.Empty);

			foreach (SelectPointer pointer in _selectPointers)
			{
				pointer.SetTarget(null);
			}

			switch (_previousActionPanel.Index)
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
}
