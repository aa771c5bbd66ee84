/*
 * Gives static access to the scene's pool of outlines, registered in _Ready, so the static methods
 * need that node to be ready first. Outlines are filled in order from the given targets, and the
 * outlines left over are cleared and hidden.
 */
using System.Collections.Generic;
using Godot;

namespace PelroVex;

public partial class SelectOutlines : Control
{
	[Export] private SelectOutline[] _selectOutlines;

	private static SelectOutlines _instance;

	public override void _Ready()
	{
		_instance = this;
		SetProcess(false);
	}

	public static void SetTarget(Entity target)
	{
		for (int i = 0; i < _instance._selectOutlines.Length; i++)
		{
			_instance._selectOutlines[i].SetTarget(i == 0 ? target : null);
		}
	}

	public static void SetTargets(List<Entity> targets)
	{
		for (int i = 0; i < _instance._selectOutlines.Length; i++)
		{
			var target = targets != null && targets.Count > i ? targets[i] : null;
			_instance._selectOutlines[i].SetTarget(target);
		}
	}
}
