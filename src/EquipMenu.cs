/*
 * An equipment screen that moves one pointer through three modes: picking a party member, picking
 * an equipment slot, and picking an item from the list. Each frame, _Process refreshes the clock
 * label and then either advances the running slide animations or, only when none is running, reads
 * gamepad input. Opening slot mode slides the equipment list upward, and the character panels move
 * with it; they also scroll one row when the cursor passes the third visible row. Hovering over an
 * item equips it briefly to measure stat changes and then puts the old item back, while confirming
 * moves items between the inventory and the character.
 */
using Godot;
using System;
using System.Collections.Generic;

namespace PelroVex {

  public partial class EquipMenu : Panel {
    /// <summary>
    /// Order matches the slot pointer rows; index 0 is the row that UpdatePointerPosition treats as
    /// the weapon slot.
    /// </summary>
    private readonly string[] SLOTS = { "Weapon", "Helmet", "Armor", "Accessory" };
    /// <summary>
    /// GetSelectedSlot goes from row index to name to enum through this table, so every entry in
    /// SLOTS needs a key here.
    /// </summary>
    private readonly Dictionary<string, Slot> SLOT_MAPPING = new() {
      { "Weapon", Slot.Weapon },
      { "Helmet", Slot.Helmet },
      { "Armor",  Slot.Armor },
      { "Accessory", Slot.Accessory },
    };

    /// <summary>
    /// Panels are indexed by party position, and _charPanelStartPositions holds one resting
    /// position per panel.
    /// </summary>
    [Export] private CharacterPanel[] _characterPanels;
    [Export] private EquipPanel _mainPanel;
    [Export] private EquipList _equipList;
    [Export] private Control _pointer;
    [Export] private Label _goldLabel;
    [Export] private Label _timeLabel;

    // slide
    [Export] private double _slideSpeed = 600;
    /// <summary>
    /// -1 slides the list up (open), +1 slides it down (closed), 0 means at rest; any nonzero value
    /// blocks input.
    /// </summary>
    private int _equipSlideDirection = 0;
    /// <summary>
    /// Stays between -EQUIP_SLIDE_MAX when fully open and 0 when closed.
    /// </summary>
    private float _equipSlideAmount = 0;
    private const float EQUIP_SLIDE_MAX = 180;
    /// <summary>
    /// -1 scrolls the panels up one row, +1 down one row.
    /// </summary>
    private int _panelSlideDirection = 0;
    private float _panelSlideAmount = 0.0f;
    /// <summary>
    /// Extra upward shift so a selected lower panel is pushed up by the rising list.
    /// </summary>
    private float _panelSlideEquipAmount = 0.0f;
    /// <summary>
    /// Distance travelled in the current one-row scroll; reset once it reaches a full row.
    /// </summary>
    private float _panelSlideCounter;
    private Vector2 _equipListStartPos;
    private Vector2[] _charPanelStartPositions;

    // cursor parameters
    private const float CHAR_POINTER_X = 2;
    private const float CHAR_POINTER_Y = 12;
    private const float CHAR_POINTER_Y_SPACING = 60;
    /// <summary>
    /// Visible row of the cursor (0 to 2); the party index is _charIndex + _charOffset.
    /// </summary>
    private int _charIndex = 0;
    private int _charOffset = 0;
    private const float SLOT_POINTER_X = 156;
    private const float SLOT_POINTER_Y = 92;
    private const float SLOT_POINTER_Y_SPACING = 14;
    private int _slotIndex = 0;
    private const float ITEM_POINTER_X = 2;
    private const float ITEM_POINTER_Y = 91;
    private const float ITEM_POINTER_Y_SPACING = 14;
    private int _itemIndex = 0;

    // state
    private enum MenuMode {
      SelectChar,
      SelectSlot,
      SelectItem
    }
    private MenuMode _mode = MenuMode.SelectChar;

    /// <summary>
    /// Records resting positions before any slide so every later offset is measured from them;
    /// processing starts disabled.
    /// </summary>
    public override void _Ready() {
      SetProcess(false);
      _pointer.Hide();
      VisibilityChanged += HandleVisibilityChanged;
      _equipListStartPos = _equipList.GlobalPosition;
      _charPanelStartPositions = new Vector2[_characterPanels.Length];
      for (int i = 0; i < _characterPanels.Length; i++) {
        _charPanelStartPositions[i] = _characterPanels[i].GlobalPosition;
      }
    }

    public override void _Process(double delta) {
      _timeLabel.Text = CTTimer.GetElapsedText();
      // While either slide runs, input is skipped, so mode changes cannot overlap an animation.
      if (_equipSlideDirection != 0 || _panelSlideDirection != 0) {
        if (_equipSlideDirection != 0) {
          EquipPanelSlide(delta);
        }
        if (_panelSlideDirection != 0) {
          CharPanelSlide(delta);
        }
        UpdatePanelPositions();
      } else {
        ProcessInput();
      }
    }

    /// <summary>
    /// Up and down are handled before the mode's A/B check, so both can act in the same frame.
    /// </summary>
    private void ProcessInput() {
      if (Gamepad.UpPressed()) {
        ScrollUp();
      }
      if (Gamepad.DownPressed()) {
        ScrollDown();
      }

      switch (_mode) {
      case MenuMode.SelectChar:
        UpdateCharInput();
        break;
      case MenuMode.SelectSlot:
        UpdateSlotInput();
        break;
      case MenuMode.SelectItem:
        UpdateItemInput();
        break;
      }
    }

    /// <summary>
    /// Example at 600 px/s with delta 0.1: each frame moves 60 px, so the list goes from 0 to -180
    /// in three frames; any overshoot is clamped and the slide stops.
    /// </summary>
    private void EquipPanelSlide(double delta) {
      var slideAmount = (float)(_equipSlideDirection * delta * _slideSpeed);
      _equipSlideAmount += slideAmount;
      if (_equipSlideAmount < -EQUIP_SLIDE_MAX || _equipSlideAmount > 0) {
        _equipSlideAmount = Math.Clamp(_equipSlideAmount, -EQUIP_SLIDE_MAX, 0);
        _equipSlideDirection = 0;
      }
      _equipList.GlobalPosition = _equipListStartPos + new Vector2(0, _equipSlideAmount);
      // Row 1 starts moving only after the list passes -120 and row 2 after -60: at -180, row 1 is
      // shifted by -60 and row 2 by -120, while row 0 never moves.
      if (_charIndex == 1 && _equipSlideAmount < -120) {
        _panelSlideEquipAmount = _equipSlideAmount + 120;
      } else if (_charIndex == 2 && _equipSlideAmount < -60) {
        _panelSlideEquipAmount = _equipSlideAmount + 60;
      } else {
        _panelSlideEquipAmount = 0;
      }
    }

    /// <summary>
    /// Distance is accumulated as an absolute value so the stop check works in both directions.
    /// </summary>
    private void CharPanelSlide(double delta) {
      var slideAmount = (float)(_panelSlideDirection * delta * _slideSpeed);
      _panelSlideAmount += slideAmount;
      _panelSlideCounter += Math.Abs(slideAmount);
      // When a full row (60 px) has been covered, the position snaps to the exact row offset; for
      // example, _charOffset 1 gives -60, which removes per-frame overshoot.
      if (_panelSlideCounter >= CHAR_POINTER_Y_SPACING) {
        _panelSlideDirection = 0;
        _panelSlideCounter = 0;
        // Holds the row offset in pixels while resting.
        _panelSlideAmount = -CHAR_POINTER_Y_SPACING * _charOffset;
      }
    }

    /// <summary>
    /// All panels get the same shift, combining row scrolling with the equip-list push.
    /// </summary>
    private void UpdatePanelPositions() {
      var position = new Vector2(0, _panelSlideAmount + _panelSlideEquipAmount);
      for (int i = 0; i < _characterPanels.Length; i++) {
        _characterPanels[i].GlobalPosition = _charPanelStartPositions[i] + position;
      }
    }

    private void HandleVisibilityChanged() {
      if (Visible) {
        Populate();
      }
    }

    /// <summary>
    /// Panels beyond the party size are hidden, so panel i always shows Data.Party[i].
    /// </summary>
    private void Populate() {
      for (int i = 0; i < _characterPanels.Length; i++) {
        if (i < Data.Party.Count) {
          _characterPanels[i].Show();
          _characterPanels[i].Populate(Data.Party[i]);
        } else {
          _characterPanels[i].Hide();
        }
      }
      _goldLabel.Text = $"{Data.Gold}";
      PopulateMainPanel();
      UpdatePointerPosition();
    }

    private void PopulateMainPanel() {
      _mainPanel.Populate(GetSelectedCharacter());
    }

    /// <summary>
    /// Row plus scroll offset; for example, row 2 with offset 1 selects party member 3.
    /// </summary>
    private Character GetSelectedCharacter() {
      return Data.Party[_charIndex + _charOffset];
    }

    private Slot GetSelectedSlot() {
      return SLOT_MAPPING[SLOTS[_slotIndex]];
    }

    private Item GetSelectedEquipment() {
      var character = GetSelectedCharacter();
      var slot = GetSelectedSlot();
      return character.GetEquipment(slot);
    }

    /// <summary>
    /// Uses the same index as the party because panel i holds party member i.
    /// </summary>
    private CharacterPanel GetSelectedCharacterPanel() {
      return _characterPanels[_charIndex + _charOffset];
    }

    private void UpdateCharInput() {
      // _Ready hides the pointer, so it first appears on the first input frame in character mode.
      if (!_pointer.Visible) {
        _pointer.Show();
      }
      if (Gamepad.PressedB()) {
        Close();
      } else if (Gamepad.PressedA()) {
        OpenEquipList();
      }
    }

    private void UpdateSlotInput() {
      if (Gamepad.PressedB()) {
        CloseEquipList();
      } else if (Gamepad.PressedA()) {
        // Selecting from an empty list only plays the error sound and stays in slot mode.
        if (_equipList.ItemCount() > 0) {
          SelectEquipment();
        } else {
          Sounds.Play("error.ogg");
        }
      }
    }

    /// <summary>
    /// Both buttons return to slot mode with the item cursor back at the top and highlights
    /// cleared; A commits the swap first.
    /// </summary>
    private void UpdateItemInput() {
      if (Gamepad.PressedB()) {
        _mode = MenuMode.SelectSlot;
        _mainPanel.ClearHighlights();
        GetSelectedCharacterPanel().ClearHighlights();
        _itemIndex = 0;
        UpdatePointerPosition();
      } else if (Gamepad.PressedA()) {
        SwapEquipment();
        _mainPanel.ClearHighlights();
        GetSelectedCharacterPanel().ClearHighlights();
        _mode = MenuMode.SelectSlot;
        _itemIndex = 0;
        UpdatePointerPosition();
      }
    }

    /// <summary>
    /// Besides moving the pointer, each mode refreshes what it shows. Character mode reloads the
    /// main panel, slot mode rebuilds the list, and item mode previews stats. Example: slot row 2
    /// puts the pointer at y = 92 + 14 × 2 = 120 from the menu origin.
    /// </summary>
    private void UpdatePointerPosition() {
      switch (_mode) {
      case MenuMode.SelectChar:
        _pointer.GlobalPosition = GlobalPosition + new Vector2(
          CHAR_POINTER_X,
          CHAR_POINTER_Y + CHAR_POINTER_Y_SPACING * _charIndex
        );
        PopulateMainPanel();
        break;
      case MenuMode.SelectSlot: {
        var slot = SLOTS[_slotIndex];
        _pointer.GlobalPosition = GlobalPosition + new Vector2(
          SLOT_POINTER_X,
          SLOT_POINTER_Y + SLOT_POINTER_Y_SPACING * _slotIndex
        );
        _equipList.SetHeader(slot);
        // The weapon row filters the list by the character's weapon type; the other rows filter by
        // slot name.
        if (_slotIndex == 0) { // weapon
          _equipList.Populate(GetSelectedCharacter().WeaponType);
        } else {
          _equipList.Populate(slot);
        }
        break; }
      case MenuMode.SelectItem:
        _pointer.GlobalPosition = GlobalPosition + new Vector2(
          ITEM_POINTER_X,
          ITEM_POINTER_Y + ITEM_POINTER_Y_SPACING * _itemIndex
        );
        CompareStats();
        break;
      }
    }

    private void ScrollUp() {
      switch (_mode) {
      case MenuMode.SelectChar:
        // Moving up from row 0 with an offset scrolls the panels down a row instead of moving the
        // pointer.
        if (_charIndex + _charOffset > 0) {
          if (_charIndex > 0) {
            _charIndex--;
          } else if (_charOffset > 0) {
            _charOffset--;
            _panelSlideDirection = 1;
          }
          Sounds.Play("cursor.ogg");
          UpdatePointerPosition();
        }
        break;
      case MenuMode.SelectSlot:
        if (_slotIndex > 0) {
          _slotIndex--;
          Sounds.Play("cursor.ogg");
          UpdatePointerPosition();
        }
        break;
      case MenuMode.SelectItem:
        if (_itemIndex > 0) {
          _itemIndex--;
          Sounds.Play("cursor.ogg");
          UpdatePointerPosition();
        }
        break;
      }
    }

    private void ScrollDown() {
      switch (_mode) {
      case MenuMode.SelectChar:
        // Example with five members: row 2 at offset 0 is member 2; Down scrolls to offset 1
        // (member 3), then offset 2 (member 4); after that, 4 + 1 < 5 fails and nothing happens.
        if (_charIndex + _charOffset + 1 < Data.Party.Count) {
          if (_charIndex < 2) {
            _charIndex++;
          } else {
            _charOffset++;
            _panelSlideDirection = -1;
          }
          Sounds.Play("cursor.ogg");
          UpdatePointerPosition();
        }
        break;
      case MenuMode.SelectSlot:
        if (_slotIndex + 1 < SLOTS.Length) {
          _slotIndex++;
          Sounds.Play("cursor.ogg");
          UpdatePointerPosition();
        }
        break;
      case MenuMode.SelectItem:
        // Limited to the visible rows as well as to the number of items.
        if (_itemIndex + 1 < EquipList.MAX_ROWS && _itemIndex + 1 < _equipList.ItemCount()) {
          _itemIndex++;
          Sounds.Play("cursor.ogg");
          UpdatePointerPosition();
        }
        break;
      }
    }

    /// <summary>
    /// Hides the pointer, stops per-frame work and passes control back to the main menu.
    /// </summary>
    public void Close() {
      _pointer.Hide();
      SetProcess(false);
      MainMenu.OpenFromSubMenu();
    }

    private void OpenEquipList() {
      _mode = MenuMode.SelectSlot;
      Sounds.Play("cursor.ogg");
      // The list slides up over the next frames, and input stays blocked until it reaches
      // -EQUIP_SLIDE_MAX.
      _equipSlideDirection = -1;
      // update pointer position
      UpdatePointerPosition();
    }

    private void CloseEquipList() {
      _mode = MenuMode.SelectChar;
      Sounds.Play("cursor.ogg");
      _equipSlideDirection = 1;
      // update pointer position
      UpdatePointerPosition();
    }

    private void SelectEquipment() {
      _mode = MenuMode.SelectItem;
      Sounds.Play("cursor.ogg");
      _mainPanel.HighlightEquip(GetSelectedSlot());
      UpdatePointerPosition();
    }

    /// <summary>
    /// Saves twelve stats, equips the candidate, and repopulates both panels so they show the
    /// candidate's values. It then highlights each difference, with attack, defense, HP and MP on
    /// the character panel and the other eight on the main panel. Finally it puts the old item
    /// back.
    /// </summary>
    private void CompareStats() {
      var item = _equipList.GetItem(_itemIndex);
      var currentEquip = GetSelectedEquipment();
      var character = GetSelectedCharacter();
      var slot = GetSelectedSlot();
      var characterPanel = GetSelectedCharacterPanel();
      characterPanel.ClearHighlights();
      var oldAttack = character.Attack;
      var oldDefense = character.Defense;
      var oldPower = character.Power;
      var oldGuard = character.Guard;
      var oldHit = character.Hit;
      var oldEvasion = character.Evasion;
      var oldMagicPower = character.MagicPower;
      var oldMagicDefense = character.MagicDefense;
      var oldCrit = character.Crit;
      var oldSpeed = character.Speed;
      var oldMaxHp = character.MaxHp;
      var oldMaxMp = character.MaxMp;
      character.Equip(slot, item.Id);
      _mainPanel.Repopulate();
      characterPanel.Repopulate();
      characterPanel.HighlightStat(Stat.Attack, character.Attack - oldAttack);
      characterPanel.HighlightStat(Stat.Defense, character.Defense - oldDefense);
      characterPanel.HighlightStat(Stat.MaxHP, character.MaxHp - oldMaxHp);
      characterPanel.HighlightStat(Stat.MaxMP, character.MaxMp - oldMaxMp);
      _mainPanel.HighlightStat(Stat.Power, character.Power - oldPower);
      _mainPanel.HighlightStat(Stat.Guard, character.Guard - oldGuard);
      _mainPanel.HighlightStat(Stat.MagicPower, character.MagicPower - oldMagicPower);
      _mainPanel.HighlightStat(Stat.MagicDefense, character.MagicDefense - oldMagicDefense);
      _mainPanel.HighlightStat(Stat.Evasion, character.Evasion - oldEvasion);
      _mainPanel.HighlightStat(Stat.Crit, character.Crit - oldCrit);
      _mainPanel.HighlightStat(Stat.Speed, character.Speed - oldSpeed);
      _mainPanel.HighlightStat(Stat.Hit, character.Hit - oldHit);
      // Only the character is restored; the panels keep showing the preview until they are
      // repopulated.
      character.Equip(slot, currentEquip.Id);
    }

    /// <summary>
    /// The current item returns to the inventory before the new one is taken out. The list and both
    /// panels are then rebuilt to show the new counts and stats.
    /// </summary>
    private void SwapEquipment() {
      // update inventory
      Sounds.Play("open.ogg");
      Data.AddToInventory(GetSelectedEquipment().Id);
      var item = _equipList.GetItem(_itemIndex);
      Data.SubtractFromInventory(item.Id);
      // update character
      var character = GetSelectedCharacter();
      character.Equip(GetSelectedSlot(), item.Id);
      _equipList.Repopulate();
      _mainPanel.Populate(character);
      GetSelectedCharacterPanel().Populate(character);
    }
  }
}
