/*
 * Provides a three-option battle command menu (attack, tech, items) for one entity, driven by
 * UpdateInput calls rather than by its own per-frame processing. SetMainPanel and Populate must be
 * called before SetActive or UpdateInput, since both use the stored panel and entity. Left and
 * right input hand control to the neighbouring panel through the MainPanel. Choosing Attack passes
 * the panel to SelectPointers, which later calls TargetSelected or TargetsSelected to build and
 * queue a BattleAction.
 */
using System;
using System.Collections.Generic;
using Godot;

namespace PelroVex;

public partial class ActionPanel : Control
{
    /// <summary>
    /// Bounds the wrap-around of Index and must match the number of entries in _labels.
    /// </summary>
    private const int OPTIONS_COUNT = 3;

    [Export]
    private Control _pointer;
    [Export]
    private Label _attackLabel;
    [Export]
    private Label _techLabel;
    [Export]
    private Label _itemLabel;

    private List<Label> _labels;

    private bool _active;
    /// <summary>
    /// Set while a target is being picked, so the chosen row stays highlighted after the panel is
    /// deactivated.
    /// </summary>
    private bool _paused;

    private Entity _entity;
    private MainPanel _mainPanel;

    public int Index { get; set; }

    public override void _Ready()
    {
        _labels = new List<Label> { _attackLabel, _techLabel, _itemLabel };

        this.SetProcess(false);
    }

    public bool IsAlive => _entity != null && _entity.IsAlive;

    public void SetActive(bool isActive)
    {
        _active = isActive;
        _pointer.Visible = isActive;
        UpdatePointerPosition();

        if (isActive)
        {
            _paused = false;

            SelectOutlines.SetTarget(_entity);
        }

        _mainPanel.SetMemberSelected(_entity, _active);
    }

    private void UpdatePointerPosition()
    {
        // Each row is 14 pixels apart, so Index 2 puts the pointer 6 + 28 = 34 pixels below the
        // panel's origin.
        _pointer.GlobalPosition = GlobalPosition + new Vector2(1, 6 + Index * 14);

        for (int i = 0; i < _labels.Count; i++)
        {
            // Only the selected row turns gold, and only while the panel is active or paused.
            _labels[i].Modulate = i == Index && (_active || _paused) ? Colors.Gold : Colors.White;
        }
    }

    public void UpdateInput()
    {
        if (!_active || !Visible)
            return;

        // A dead entity cannot act, so its panel hides itself and passes control to the previous
        // panel.
        if (!_entity.IsAlive)
        {
            HideSwitchActionPanel();
            return;
        }

        if (Gamepad.UpPressed())
        {
            // Moving up from the first row wraps to the last, for example 0 becomes 2.
            Index = Index == 0 ? OPTIONS_COUNT - 1 : Index - 1;
            UpdatePointerPosition();
            Sounds.Play("cursor.ogg");
            return;
        }

        if (Gamepad.DownPressed())
        {
            // Moving down from the last row wraps to the first, for example 2 becomes 0.
            Index = (Index + 1) % OPTIONS_COUNT;
            UpdatePointerPosition();
            Sounds.Play("cursor.ogg");
            return;
        }

        // Switchs panel
        if (Gamepad.LeftPressed())
        {
            SetActive(false);
            _mainPanel.PreviousActionPanel(0);

            Sounds.Play("cursor.ogg");
            return;
        }

        if (Gamepad.RightPressed())
        {
            SetActive(false);
            _mainPanel.NextActionPanel(0);

            Sounds.Play("cursor.ogg");
            return;
        }

        if (Gamepad.PressedA())
        {
            SelectOption();
        }
    }

    public void HideSwitchActionPanel()
    {
        Hide();
        _mainPanel.PreviousActionPanel(0);
    }

    public void SelectOption()
    {
        switch (Index)
        {
            // Attack

            case 0:
                // _paused is set before SetActive(false), which leaves it unchanged, so the Attack
                // row stays highlighted during target selection.
                _paused = true;
                Sounds.Play("cursor.ogg");
                SelectPointers.SelectTarget(Battle.Enemies, this);
                SetActive(false); 
                break;

            // Tech

            case 1:
                SetActive(false);
                _mainPanel.ShowTechPanel(_entity, this);

                Sounds.Play("cursor.ogg");
                break;

            // Items

            case 2:
                SetActive(false);
                _mainPanel.ShowItemPanel(_entity);
                
                Sounds.Play("cursor.ogg");
                break;
        }
    }

    public void SetMainPanel(MainPanel mainPanel)
    {
        _mainPanel = mainPanel;
    }

    public void Populate(Entity entity)
    {
        _entity = entity;
    }

    public void TargetSelected(Entity target)
    {
        _paused = false;
        SetActive(false);
        Hide();

        var battleAction = BattleAction.Get();

        // When an ability is pending, each listed character that Battle finds by id becomes an
        // actor and receives the same ability; ids that are not found are skipped. Otherwise this
        // entity makes a plain attack.
        if (_entity.NextAbility != null)
        {
            battleAction.Ability = _entity.NextAbility;

            foreach(var actorId in _entity.NextAbility.CharacterIds)
            {
                var actor = Battle.GetEntityById(actorId);
                if (actor != null)
                {
                    actor.NextAbility = _entity.NextAbility;
                    battleAction.Actors.Add(actor);
                }
            }
        }
        else
        {
            _entity.NextAttack = true;
            battleAction.Actors.Add(_entity);
        }

        battleAction.Targets.Add(target);
        Battle.QueueAction(battleAction);

        // Called only after the action is queued, so the main panel can move on to the next
        // member.
        _mainPanel.TrySetCurrentPanel();
    }

    /// <summary>
    /// Same as TargetSelected, but adds every entity in the list as a target of the single queued
    /// action.
    /// </summary>
    public void TargetsSelected(List<Entity> targets)
    {
        _paused = false;
        Hide();
        SetActive(false);

        var battleAction = BattleAction.Get();

        if (_entity.NextAbility != null)
        {
            battleAction.Ability = _entity.NextAbility;

            foreach (var actorId in _entity.NextAbility.CharacterIds)
            {
                var actor = Battle.GetEntityById(actorId);
                if (actor != null)
                {
                    actor.NextAbility = _entity.NextAbility;
                    battleAction.Actors.Add(actor);
                }
            }
        }
        else
        {
            _entity.NextAttack = true;
            battleAction.Actors.Add(_entity);
        }

        battleAction.Targets.AddRange(targets);
        Battle.QueueAction(battleAction);

        _mainPanel.TrySetCurrentPanel();
    }
}
