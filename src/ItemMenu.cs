using System.Collections.Generic;
using Godot;

namespace PelroVex;

/// <summary>
/// Item list menu behavior.
/// </summary>
public partial class ItemMenu : Panel
{
    private const float _rowX = 11.0f;
    private const float _rowY = 8.0f;
    private const float _scrollX = 284.0f;
    private const float _scrollY = 8.0f;
    private const float _pointerX = -6.0f;
    private const float _pointerY = 7.0f;
    private const float _rowSpacingY = 14.0f;

    private const int _maxRows = 12;
    private const int _maxScroll = 500;

    private const double _scrollDelay = 0.35; // How long to wait when the scroll button is held down before scrolling.
    private const double _repeatDelay = 0.1; // How fast to scroll, after the initial delay.

    private List<Item> _itemList;
    private List<ItemRow> _rowList;

    [Export]
    private Control _pointer;

    [Export]
    private Control _scrollBar;

    [Export]
    private Control _itemContainer;

    [Export]
    private Control _rowParent;

    [Export]
    private PackedScene _rowScene;

    [Export]
    private Label _descLabel;

    private bool _held; // Is a scroll button held?
    private int _scroll; // To support scrolling when there are more than 12 items.
    private int _position;
    private int _scrollRange;
    private double _delayTimer;

    /// <summary>
    /// Mode of the menu.
    /// </summary>
    private enum MenuMode
    {
        TopMenu, // Show list of top-level menus. Return to top level when this menu is called.
        ItemMenu, // Show list of items. Return to items when this menu is called.
        ItemSelected, // Show use and description options.
    }

    #region initialize

    public override void _Ready()
    {
        CreateRows();
        // Input is processed only while the menu is active; Close turns it off again.
        SetProcess(false);

        // Create the inventory list. We're not using a dictionary because we need indexes.
        _itemList = [];

        VisibilityChanged += HandleVisibilityChanged;
    }

    private void HandleVisibilityChanged()
    {
        if (Visible) Populate();
        else _pointer.Hide();
    }
    #endregion

    #region process

    public override void _Process(double delta)
    {
        UpdateInput(delta);
    }
    #endregion

    #region functions

    /// <summary>
    /// Populate the list of items in the inventory.
    /// </summary>
    public void Populate()
    {
        _itemList.Clear();
        foreach (string key in Data.Inventory.Keys)
        {
            if (Data.Inventory[key] > 0) _itemList.Add(Data.Items[key]);
        }

        // The "16" is managed with the blank model item in the scene. See the rows.tscn scene in the editor.
        _scrollRange = (int) (_itemContainer.Size.Y - _pointer.Size.Y * 2) - 16;

        for (int i = 0; i < _maxRows; i++) // Assume 12 rows for now.
        {
            // Clearing first means a row that is skipped below never keeps the text of a previous
            // scroll position.
            _rowList[i].Populate(string.Empty, string.Empty, string.Empty); // Reset.

            // _scroll can run up to _maxScroll regardless of item count, so rows past the end of
            // the list stay blank instead of indexing out of range.
            if (i + _scroll >= _itemList.Count) continue; // Item doesn't exist, so skip.

            var item = _itemList[i + _scroll];
            if (item == null) continue;

            _rowList[i].Populate(item.Name, Data.Inventory[item.Id].ToString(), item.Type);

            // Color is set on every populated row because rows are reused and would otherwise keep
            // the previous item's shade.
            if (!item.UseInMenu || item.UseOnlyAtSave) _rowList[i].SetFontDisabled();
            else _rowList[i].SetFontEnabled();
        }
        UpdatePointerPosition();
    }

    /// <summary>
    /// Create item name rows, reuse if already created.
    /// </summary>
    private void CreateRows()
    {
        _rowList ??= [];
        // Rows are built once; later calls keep the existing instances under _rowParent.
        if (_rowList.Count > 0) return;

        for (int i = 0; i < _maxRows; i++)
        {
            var row = _rowScene.Instantiate() as ItemRow;

            _rowParent.AddChild(row);
            row.Position = new Vector2(_rowX, _rowY + (_rowSpacingY * i));

            _rowList.Add(row);
        }
    }

    public void Close()
    {
        SetProcess(false);
        _pointer.Hide();
        MainMenu.OpenFromSubMenu();
    }

    private void SetDescription()
    {
        // The index may point past the list when scrolled beyond the items, so the bounds check
        // below leaves the description empty.
        int selectedIndex = _position + _scroll; // Scroll setting plus pointer position for an accurate ID, since we're only showing 12 rows per entry.
        _descLabel.Text = selectedIndex < _itemList.Count ? _itemList[selectedIndex].Description ?? string.Empty : string.Empty;
    }

    private void ScrollUp()
    {
        if (_position > 0) _position--;
        else if (_scroll > 0) _scroll--;

        Populate();

        Sounds.Play("cursor.ogg");
    }

    private void ScrollDown()
    {
        // The pointer moves within the visible rows first; only at the last row does the list
        // itself scroll.
        if (_position < _rowList.Count - 1) _position++;
        else if (_scroll < _maxScroll) _scroll++;

        Populate();

        Sounds.Play("cursor.ogg");
    }

    private void ScrollPageUp()
    {
        // Page up clamps at 0 so _scroll never goes negative.
        _scroll = _scroll > _maxRows ? _scroll - _maxRows : 0;
        Populate();

        Sounds.Play("cursor.ogg");
    }

    private void ScrollPageDown()
    {
        _scroll = _scroll + _maxRows < _maxScroll ? _scroll + _maxRows : _maxScroll;
        Populate();

        Sounds.Play("cursor.ogg");
    }

    private void UpdateInput(double delta)
    {
        _pointer.Show(); // Because there's another menu that's force-hiding it during rebalance.

        // Button press events.
        if (Gamepad.UpPressed()) { ScrollUp(); return; }
        if (Gamepad.DownPressed()) { ScrollDown(); return; }
        if (Gamepad.PressedL()) { ScrollPageUp(); return; }
        if (Gamepad.PressedR()) { ScrollPageDown(); return; }
        // A consumes the frame so it cannot fall through to the held-button repeat logic.
        if (Gamepad.PressedA()) return;
        if (Gamepad.PressedB()) { Close(); return; }

        // If the directional buttons are held, wait a moment then scroll repeatedly.
        if (Gamepad.UpHeld() || Gamepad.DownHeld() || Gamepad.HeldL() || Gamepad.HeldR())
        {
            // The first held frame only arms the initial delay, because the press itself already
            // scrolled once above. _delayTimer must be exactly 0 here, which the release branch
            // guarantees.
            if (!_held && _delayTimer == 0)
            {
                _delayTimer = _scrollDelay;
                _held = true;
            }
            else
            {
                if (_delayTimer <= 0)
                {
                    // Adding the repeat delay instead of assigning it keeps any overshoot below
                    // zero, so repeats stay evenly spaced even with uneven frame times.
                    _delayTimer += _repeatDelay;
                    if (Gamepad.UpHeld()) ScrollUp();
                    else if (Gamepad.DownHeld()) ScrollDown();
                    else if (Gamepad.HeldL()) ScrollPageUp();
                    else if (Gamepad.HeldR()) ScrollPageDown();
                }
                else
                {
                    _delayTimer -= delta;
                }
            }
        }
        else
        {
            // Resetting both fields on release is what lets the next hold start with the longer
            // initial delay again.
            _held = false;
            _delayTimer = 0;
        }
    }

    /// <summary>
    /// Update the position of the pointer and the scrollbar in the item menu.
    /// </summary>
    private void UpdatePointerPosition()
    {
        // Because this is called by Populate(), recalculate and readjust scrollbar position if needed.
        float currentY = _scrollY + (_scroll * _scrollRange / _maxScroll);

        // Move the icons based on current highlighted row and scroll setting.
        _pointer.GlobalPosition = _itemContainer.GlobalPosition + new Vector2(_pointerX, _pointerY + (_rowSpacingY * _position));
        _scrollBar.GlobalPosition = _itemContainer.GlobalPosition + new Vector2(_scrollX, currentY);

        SetDescription();
    }
    #endregion
}
