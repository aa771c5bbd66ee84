/*
 * Shows one character's name, level, HP, MP, attack and defense in exported labels, and tints stat
 * labels to mark changes. _Ready maps each Stat to its label. Populate stores the character so
 * that Repopulate and ClearHighlights can refresh the texts later, which means Populate must run
 * before either of them.
 */
using Godot;
using System.Collections.Generic;

namespace PelroVex;

public partial class CharacterPanel : Control
{
    [Export] private Label _nameLabel, _levelLabel, _hpLabel, _mpLabel, _atkLabel, _defLabel;

    private Dictionary<Stat, Label> _statLabels;
    private Character _character;

    public override void _Ready()
    {
        // Only these four stats are mapped, so HighlightStat with any other Stat throws
        // KeyNotFoundException from the dictionary indexer.
        _statLabels = new()
        {
            { Stat.Attack, _atkLabel }, { Stat.Defense, _defLabel },
            { Stat.MaxHP, _hpLabel }, { Stat.MaxMP, _mpLabel }
        };
        SetProcess(false);
    }

    public virtual void Populate(Character character)
    {
        _character = character;
        _nameLabel.Text = character.Name;
        _levelLabel.Text = $"LV {character.Level}";
        _hpLabel.Text = $"{character.Hp} / {character.MaxHp}";
        _mpLabel.Text = $"{character.Mp} / {character.MaxMp}";
        _atkLabel.Text = $"{character.Attack}";
        _defLabel.Text = $"{character.Defense}";
    }

    public void Repopulate()
    {
        Populate(_character);
    }

    public void HighlightStat(Stat stat, int difference)
    {
        Color color;
        
        // Only the sign of the difference matters: +3 gives yellow, -2 gives gray and 0 gives
        // white.
        if (difference > 0)
        {
            color = Colors.Yellow;
        }
        else if (difference < 0)
        {
            color = Colors.Gray;
        }
        else
        {
            color = Colors.White;
        }
        
        _statLabels[stat].SelfModulate = color;
    }

    public void ClearHighlights()
    {
        _atkLabel.SelfModulate = Colors.White;
        _defLabel.SelfModulate = Colors.White;
        _hpLabel.SelfModulate = Colors.White;
        _mpLabel.SelfModulate = Colors.White;
        // Rewrites every text from the stored character after the tints are reset.
        Repopulate();
    }
}
