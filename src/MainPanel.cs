/*
 * Runs the battle command menu: up to three action panels are bound by position to party members,
 * alongside tech, item, enemy and party-status panels. PopulateParty binds the panels,
 * CharacterReadied reveals a member's panel, Next/PreviousActionPanel move focus, and
 * TrySetCurrentPanel hands focus to the first ready member without a queued command. _current is
 * the one panel fed input each frame, and only after Battle.Started.
 */
using Godot;
using System;
using System.Collections.Generic;

namespace PelroVex;

public partial class MainPanel : Panel {
	[Export]
	private ItemPanel _itemPanel;
	[Export]
	private TechPanel _techPanel;
	[Export]
	private LeftPanel _leftPanel;
	[Export]
	private RightPanel _rightPanel;
	[Export]
	private ActionPanel _actionPanel1;
	[Export]
	private ActionPanel _actionPanel2;
	[Export]
	private ActionPanel _actionPanel3;

	private List<Entity> _enemies;
	private List<Entity> _party;
	private List<ActionPanel> _actionPanels;
	private List<ActionPanel> _allActionPanels;
	private ActionPanel _current;

	public override void _Ready() {
		_party = new List<Entity>();
		_techPanel.SetMainPanel(this);
		_itemPanel.SetMainPanel(this);
		_rightPanel.SetMainPanel(this);
		_actionPanels = new List<ActionPanel>();
		_allActionPanels = new List<ActionPanel>() {
			_actionPanel1, _actionPanel2, _actionPanel3
		};

		foreach(var p in _allActionPanels) {
			p.SetMainPanel(this);
		}
	}

	public void Clear() {
		_party.Clear();
		_itemPanel.Hide();
		_itemPanel.SetProcess(false);
		_techPanel.Hide();
		_techPanel.SetProcess(false);
		// Passing _party itself means it is cleared before AddRange copies it, so the party ends
		// empty and every panel is unbound.
		PopulateParty(_party);
	}

	public void PopulateParty(List<Entity> characters) {
		_current = null;
		_party.Clear();
		_party.AddRange(characters);

		foreach(var p in _actionPanels) {
			p.Populate(null);
			p.SetActive(false);
		}
		_actionPanels.Clear();

		for(int i = 0; i < _allActionPanels.Count; i++) {
			// _actionPanels gets panels only for existing members, in party order, so index i in
			// _party matches index i in _actionPanels.
			var entity = i < _party.Count ? _party[i] : null;
			var panel = _allActionPanels[i];
			panel.Populate(entity);
			panel.Hide();
			
			if(entity != null) {
				_actionPanels.Add(panel);
			}
		}
		
		_rightPanel.Populate(_party);
	}

	public void PopulateEnemies(List<Entity> enemies) {
		_enemies = enemies;
		_leftPanel.Populate(_enemies);
	}

	public override void _Process(double delta) {
		if(!Battle.Started) { return; }

		_current?.UpdateInput();
	}

	public void NextActionPanel(int count = 0) {
		// With a single panel there is nowhere to move, so it is just reactivated.
		if(_actionPanels.Count == 1) {
			_current.SetActive(true);
			return;
		}

		var optionIndex = _current != null ? _current.Index : 0;
		// A null _current gives -1 here, so the step below lands on 0; with three panels, 2 wraps
		// to 0.
		var index = _actionPanels.IndexOf(_current);
		index = (index + 1) % _actionPanels.Count;
		_current = _actionPanels[index];
		// Carries the highlighted option row over to the newly focused panel.
		_current.Index = optionIndex;

		if(_current.Visible) {
			_current.SetActive(true);
		} else if(count < 3) {
			NextActionPanel(count + 1);
		}
	}
	
	public void PreviousActionPanel(int count = 0) {
		if(_actionPanels.Count == 1) {
			_current.SetActive(true);
			return;
		}
		
		var optionIndex = _current != null ? _current.Index : 0;
		
		var index = _actionPanels.IndexOf(_current);
		// Index 0 wraps to the last panel, e.g. 0 becomes 2 with three panels.
		index = index == 0 ? _actionPanels.Count - 1 : index - 1;
		_current = _actionPanels[index];
		_current.Index = optionIndex;

		if(_current.Visible) {
			_current.SetActive(true);
		} else if(count < 3) {
			PreviousActionPanel(count + 1);
		}
	}

	public void ShowTechPanel(Entity entity, ActionPanel actionPanel) {
		_current = null;
		_techPanel.Populate(entity, actionPanel);
	}

	public void ShowItemPanel(Entity entity) {
		_current = null;
		_itemPanel.PopulateCharacter(entity);
	}

	public void ReturnToActionPanel(Entity entity) {
		var index = _party.IndexOf(entity);
		if(index < 0) { return; }
		_current = _actionPanels[index];
		_current.SetActive(true);
	}

	public void SetMemberSelected(Entity entity, bool selected) {
		_rightPanel.SetMemberSelected(entity, selected);
	}

	public void CharacterReadied(Entity entity) {
		var index = _party.IndexOf(entity);
		var panel = _actionPanels[index];
		panel.Show();
		Sounds.Play("open.ogg");

		// While a tech or item menu is open, the panel is shown but does not take focus.
		if(_techPanel.Visible || _itemPanel.Visible) {
			return;
		}

		if(_current == null) {
			_current = panel;
			_current.SetActive(true);
		}
	}

	public void TrySetCurrentPanel() {
		_techPanel.Hide();
		_itemPanel.Hide();
		// -1 marks that there is no option row to restore.
		var previous = _current == null ? -1 : _current.Index;
		_current = null;

		foreach(var entity in _party) {
			if(entity.HasNextCommand || !entity.IsReady) {
				_actionPanels[_party.IndexOf(entity)].Hide();
			}
		}

		foreach(var entity in _party) {
			if(!entity.HasNextCommand && entity.IsReady) {
				_current = _actionPanels[_party.IndexOf(entity)];
				if(previous >= 0) {
					_current.Index = previous;
				}
				_current.SetActive(true);
				return;
			}
		}

		// No member is waiting for a command, so target outlines are cleared.
		SelectOutlines.SetTargets(null);
	}
}
