/*
 * Shows one character's portrait, level, stats, experience and equipped item names in exported
 * labels, and tints labels to mark changes. _Ready maps slot and stat values to labels, and
 * Populate fills every label and stores the character for later redraws. Highlight calls change
 * only tint, so ClearHighlights whitens both groups and redraws the text.
 */
using Godot;
using System.Collections.Generic;

namespace PelroVex;

public partial class EquipPanel : Node
{
	[Export]
	
	TextureRect _portrait;
		
	[Export]
	
	Label _nameLabel;
	
	[Export]
	
	Label _levelLabel;
	
	[Export]
	
	Label _classLabel;
	
	[Export]
	
	Label _pwrLabel;
	
	[Export]
	
	Label _hitLabel;
	
	[Export]
	
	Label _magLabel;
	
	[Export]
	
	Label _mdefLabel;
	
	[Export]
	
	Label _spdLabel;
	
	[Export]
	
	Label _evadeLabel;
	
	[Export]
	
	Label _defLabel;
	
	[Export]
	
	Label _critLabel;
	
	[Export]
	
	Label _expLabel;
	
	[Export]
	
	Label _nextLabel;
	
	[Export]
	
	Label _weaponLabel;
	
	[Export]
	
	Label _armorLabel;
	
	[Export]
	
	Label _helmetLabel;
	
	[Export]
	
	Label _accLabel;

	/// <summary>
	/// Built in _Ready, so the highlight methods need _Ready to have run first.
	/// </summary>
	Dictionary<Slot, Label> _slotLabels;
	Dictionary<Stat, Label> _statLabels;
	
	Character _character;
	
    public override void _Ready()
    {
		_slotLabels = new Dictionary<Slot, Label>{
			{ Slot.Weapon, _weaponLabel },
			{ Slot.Armor, _armorLabel },
			{ Slot.Helmet, _helmetLabel },
			{ Slot.Accessory, _accLabel },
		};
		_statLabels = new Dictionary<Stat, Label>{
			{ Stat.Power, _pwrLabel },
			{ Stat.Hit, _hitLabel },
			{ Stat.MagicPower, _magLabel },
			{ Stat.MagicDefense, _mdefLabel },
			{ Stat.Speed, _spdLabel },
			{ Stat.Evasion, _evadeLabel },
			{ Stat.Guard, _defLabel },
			{ Stat.Crit, _critLabel },
		};
		
        SetProcess(false);
    }
    
    public void Populate(Character character)
    {
		// Stored so Repopulate can redraw the same character later.
		_character = character;
		_nameLabel.Text = character.Name;
		_levelLabel.Text = $"Level {character.Level}";
		_classLabel.Text = character.Class ?? "";
		_pwrLabel.Text = $"{character.Power}";
		_hitLabel.Text = $"{character.Hit}";
		_magLabel.Text = $"{character.MagicPower}";
		_mdefLabel.Text = $"{character.MagicDefense}";
		_spdLabel.Text = $"{character.Speed}";
		_evadeLabel.Text = $"{character.Evasion}";
		_defLabel.Text = $"{character.Guard}";
		_critLabel.Text = $"{character.Crit}%";
		_expLabel.Text = $"{character.Xp}";
		_nextLabel.Text = $"{character.Next}";
		_portrait.Texture = Data.TryGetSprite(character.Portrait);
		
		// Each equipment id indexes Data.Items directly, so every id must be present there; a null
		// item name shows as empty text.
		_weaponLabel.Text = Data.Items[character.WeaponId].Name ?? "";
		_armorLabel.Text = Data.Items[character.ArmorId].Name ?? "";
		_helmetLabel.Text = Data.Items[character.HelmetId].Name ?? "";
		_accLabel.Text = Data.Items[character.AccessoryId].Name ?? "";
    }
    
    public void Repopulate()
    {
		Populate(_character);
    }
    
    public void HighlightStat(Stat stat, int difference)
    {
		Color color;
		// A rise shows yellow, a drop gray and no change white; for example a difference of -3 on
		// Power grays the Power label.
		if (difference > 0) {
			color = Colors.Yellow;
		} else if (difference < 0) {
			color = Colors.Gray;
		} else {
			color = Colors.White;
		}
		_statLabels[stat].SelfModulate = color;
    }
    
    public void HighlightEquip(Slot highlightSlot)
    {
		// Only the chosen slot stays white; the other three dim to gray.
		foreach (Slot slot in _slotLabels.Keys) {
			if (highlightSlot == slot) {
				_slotLabels[slot].SelfModulate = Colors.White;
			} else {
				_slotLabels[slot].SelfModulate = Colors.Gray;
			}
		
		}
    }
    
    public void ClearHighlights()
    {
		foreach (Label label in _slotLabels.Values) {
			label.SelfModulate = Colors.White;
		}
		foreach (Label label in _statLabels.Values) {
			label.SelfModulate = Colors.White;
		}
		// Redraws the text so the panel shows the stored character's current values again.
		Repopulate();
    }
}
