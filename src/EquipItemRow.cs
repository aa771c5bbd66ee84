/*
 * A row in an equipment list that shows an item name and can grey it out or restore it to white.
 */
using Godot;
using System.Collections.Generic;

namespace PelroVex;

public partial class EquipItemRow : Control
{
    [Export] private Label _nameLabel;

    private List<Label> _labelList;
    
    public void Populate(string name)
    {
        _nameLabel.Text = name;
        // The list is built here, so Populate must run before SetFontDisabled or SetFontEnabled,
        // which iterate it.
        _labelList = new() { _nameLabel };
    }

    public void SetFontDisabled()
    {
        foreach (var label in _labelList)
        {
            label.SelfModulate = Colors.Gray;
        }
    }

    public void SetFontEnabled()
    {
        foreach (var label in _labelList)
        {
            label.SelfModulate = Colors.White;
        }
    }
}
