/*
 * Shows a three-row scrolling menu of inventory items whose count is positive and whose id has
 * item data. PopulateCharacter resets the cursor, shows the panel, enables processing and builds
 * the list. Each frame, _Process reads up, down and B from the gamepad, moving the wrapping _index
 * and shifting the _topIndex window. Pressing B, or having no items, hides the panel and hands
 * control back through ReturnToActionPanel, so SetMainPanel must be called first.
 */
using System.Collections.Generic;
using Godot;

namespace PelroVex;

public partial class ItemPanel : NinePatchRect {
    [Export] private Label _label1;
    [Export] private Label _label2;
    [Export] private Label _label3;
    [Export] private Control _pointer;
    private List<Label> _labels;
    private List<Item> _options;
    private int _index;
    private int _topIndex;
    private Entity _entity;
    private MainPanel _mainPanel;

    public override void _Ready() {
        _labels = [_label1, _label2, _label3];
        _options = [];
    }

    public void SetMainPanel(MainPanel mainPanel) {
        _mainPanel = mainPanel;
    }

    public void UpdateVisibleOptions() {
        if (_options.Count == 0) return;

        // Keeps _index inside the three-row window: with _topIndex 0 and _index 3, the window
        // moves to 1 and shows rows 1 to 3; moving above the window snaps it to _index.
        if (_topIndex + 2 < _index) _topIndex = _index - 2;
        else if (_index < _topIndex) _topIndex = _index;

        _labels[0].Text = _options[_topIndex].Name;
        // Rows past the end of the list are blanked, so a two-item list leaves the third label
        // empty.
        _labels[1].Text = _topIndex + 1 < _options.Count ? _options[_topIndex + 1].Name : string.Empty;
        _labels[2].Text = _topIndex + 2 < _options.Count ? _options[_topIndex + 2].Name : string.Empty;
    }

    public override void _Process(double delta) {
        if (!Visible) {
            SetProcess(false);
            return;
        }

        UpdateInput();
    }

    private void UpdatePointerPosition() {
        // The cursor row within the window is 0 to 2, and rows are 14 units apart, so row 2 sits
        // 34 units down.
        int idx = _index - _topIndex;
        _pointer.GlobalPosition = GlobalPosition + new Vector2(1, 6 + (idx * 14));
        for (int i = 0; i < _labels.Count; i++) _labels[i].Modulate = i == idx ? Colors.Gold : Colors.White;
    }

    public void UpdateInput() {
        // An empty list closes the panel at once, the same as pressing B.
        if (_options.Count == 0) {
            Hide();
            _mainPanel.ReturnToActionPanel(_entity);
            Sounds.Play("cursor.ogg");
            return;
        }

        if (Gamepad.UpPressed()) {
            // Moving up from the first item wraps to the last one, and the window then scrolls to
            // the bottom.
            _index = _index == 0 ? _options.Count - 1 : _index - 1;
            UpdateVisibleOptions();
            UpdatePointerPosition();
            Sounds.Play("cursor.ogg");
        } else if (Gamepad.DownPressed()) {
            _index = (_index + 1) % _options.Count;
            UpdateVisibleOptions();
            UpdatePointerPosition();
            Sounds.Play("cursor.ogg");
        } else if (Gamepad.PressedB()) {
            Hide();
            _mainPanel.ReturnToActionPanel(_entity);
            Sounds.Play("cursor.ogg");
        }
    }

    private void PopulateItems() {
        _options.Clear();

        foreach (var item in Data.Inventory.Keys) {
            // Items with a zero or negative count are skipped, as are ids with no entry in the
            // item data.
            if (Data.Inventory[item] <= 0 || !Data.Items.ContainsKey(item)) continue;
            _options.Add(Data.Items[item]);
        }

        UpdateVisibleOptions();
        UpdatePointerPosition();
    }

    public void PopulateCharacter(Entity entity) {
        _index = 0;
        _topIndex = 0;
        _entity = entity;
        SetProcess(true);
        Show();
        PopulateItems();
        UpdateVisibleOptions();
        UpdatePointerPosition();
    }
}
