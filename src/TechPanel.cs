/*
 * Shows an entity's abilities in a scrolling three-row menu. Populate loads the list, shows the
 * panel and turns on per-frame processing. _Process then reads gamepad input and redraws the rows
 * each frame until the panel is hidden. Choosing an ability checks that every other participant is
 * ready and has no queued command, stores the ability on the entity and passes target choice to
 * SelectPointers along with the action panel. Cancel clears the stored ability and hands control
 * back to the main panel, so SetMainPanel must have been called first.
 */
using Godot;
using System.Collections.Generic;

namespace PelroVex;

public partial class TechPanel : NinePatchRect
{
    [Export] private Label _label1;
    [Export] private Label _label2;
    [Export] private Label _label3;
    [Export] private Control _pointer;
    private int _index;
    private List<Label> _labels;
    private List<Ability> _options;
    private Entity _entity;
    private int _topIndex = 0;
    private MainPanel _mainPanel;
    private ActionPanel _actionPanel;

    public override void _Ready()
    {
        _labels = [_label1, _label2, _label3];
        _options = [];
        SetProcess(false);
    }

    public void SetMainPanel(MainPanel mainPanel) => _mainPanel = mainPanel;

    public void UpdateVisibleOptions()
    {
        // Scrolls the three-row window just enough to keep the cursor visible; for example, with
        // _index 5 and _topIndex 2, 2+2<5 gives _topIndex 3, showing options 3 to 5.
        if (_topIndex + 2 < _index) { _topIndex = _index - 2; }
        else if (_index < _topIndex) { _topIndex = _index; }

        for (int i = 0; i < _labels.Count; i++)
        {
            // Rows past the end of the list get null and are shown blank.
            var option = (_topIndex + i < _options.Count) ? _options[_topIndex + i] : null;
            bool valid = false;
            if (option != null)
            {
                valid = true;
                foreach (var id in option.CharacterIds)
                {
                    // The entity choosing the ability is skipped, so its own state never grays an
                    // option.
                    if (id == _entity.Id) continue;
                    var entity = Battle.GetEntityById(id);
                    // A missing entity does not gray the row, but any other participant that is
                    // not ready or already has a command does.
                    if (entity != null && (!entity.IsReady || entity.HasNextCommand)) { valid = false; break; }
                }
            }

            var index = _index - _topIndex;
            var color = (i == index) ? Colors.Gold : Colors.White;

            _labels[i].Text = (option == null) ? string.Empty : option.Name;
            _labels[i].Modulate = valid ? color : Colors.Gray;
        }
    }

    public override void _Process(double delta)
    {
        // Turns itself off once the panel is hidden.
        if (!Visible) { SetProcess(false); return; }

        UpdateInput();
        UpdateVisibleOptions();
    }

    private void UpdatePointerPosition()
    {
        int i = _index - _topIndex;
        // Rows are 14 units apart starting at y 6, so row 2 puts the pointer at y 34.
        _pointer.GlobalPosition = GlobalPosition + new Vector2(1, 6 + i * 14);
    }

    public void UpdateInput()
    {
        // Cursor wraps at both ends; Max(count, 1) keeps an empty list at index 0 and avoids a
        // modulo by zero when moving down.
        if (Gamepad.UpPressed()) { ChangeIndex(_index == 0 ? Mathf.Max(_options.Count, 1) - 1 : _index - 1); return; }
        if (Gamepad.DownPressed()) { ChangeIndex((_index + 1) % Mathf.Max(_options.Count, 1)); return; }
        if (Gamepad.PressedA()) { SelectOption(); return; }
        if (Gamepad.PressedB()) { Cancel(); return; }
    }

    private void SelectOption()
    {
        if (_options.Count == 0) { return; }

        Sounds.Play("cursor.ogg");

        Ability option = _options[_index];
        foreach (var id in option.CharacterIds)
        {
            var entity = Battle.GetEntityById(id);
            // Unlike the row coloring, a missing participant blocks selection here; a blocked
            // choice still plays the sound and leaves input processing on.
            if (entity == null) { return; }
            if (!entity.IsReady || entity.HasNextCommand) { return; }
        }

        // Input stops while targets are picked, but the panel stays visible.
        SetProcess(false);
        _entity.NextAbility = option;

        switch (option.TargetType)
        {
            case TargetType.SingleEnemy: SelectPointers.SelectTarget(Battle.Enemies, _actionPanel); break;
            case TargetType.AllEnemy: SelectPointers.SelectAll(Battle.Enemies, _actionPanel); break;
            case TargetType.SingleAlly: SelectPointers.SelectTarget(Battle.Party, _actionPanel); break;
            case TargetType.AllAlly: SelectPointers.SelectAll(Battle.Party, _actionPanel); break;
        }
    }

    private void ChangeIndex(int index)
    {
        _index = Mathf.Clamp(index, 0, _options.Count);
        UpdateVisibleOptions();
        UpdatePointerPosition();
        UpdateOutlines();
        Sounds.Play("cursor.ogg");
    }

    private void Cancel()
    {
        Hide();
        SetProcess(false);
        _entity.NextAbility = null;
        _mainPanel.ReturnToActionPanel(_entity);
        Sounds.Play("cursor.ogg");
    }

    private void UpdateOutlines()
    {
        if (_options.Count == 0) { return; }

        // Outlines every existing participant of the highlighted ability.
        Ability option = _options[_index];
        var targets = new List<Entity>();
        foreach (var id in option.CharacterIds)
        {
            Entity entity = Battle.GetEntityById(id);
            if (entity != null) { targets.Add(entity); }
        }

        SelectOutlines.SetTargets(targets);
    }

    public void Populate(Entity entity, ActionPanel actionPanel) 
    { 
        _topIndex = 0;
        _actionPanel = actionPanel;
        // Reopening for the same entity keeps the cursor; the window is rebuilt from it because
        // _topIndex was reset.
        if (_entity != entity) { _index = 0; }
        _entity = entity; 
        _entity.NextAbility = null;
        Show();
        // The same list object is refilled rather than replaced.
        _options.Clear();
        _options.AddRange(entity.Abilities);
        SetProcess(true);
        UpdateOutlines();
        UpdateVisibleOptions();
        UpdatePointerPosition(); 
    }
}
