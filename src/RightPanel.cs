using System;
using System.Collections.Generic;
using Godot;

namespace PelroVex;

public partial class RightPanel : NinePatchRect
{
	[Export] private Member[] _members;

	private MainPanel _mainPanel;
	private List<Entity> _entities;

	/// <summary>
	/// Slots past the party size are hidden; party members beyond the slot count get no slot. The
	/// main panel must be set before this call.
	/// </summary>
	public void Populate(List<Entity> party)
	{
		for (int i = 0; i < _members.Length; i++)
		{
			_members[i].SetMainPanel(_mainPanel);
			_members[i].Populate(party.Count > i ? party[i] : null);
		}

		_entities = party;
	}

	public void SetMemberSelected(Entity entity, bool selected)
	{
		// Relies on party order matching slot order; unknown entities and those past the slots are
		// ignored.
		var index = _entities.IndexOf(entity);

		if (index < 0 || index >= _members.Length)
		{
			return;
		}

		_members[index].SetSelected(selected);
	}

	public void SetMainPanel(MainPanel mainPanel)
	{
		_mainPanel = mainPanel;
	}
}
