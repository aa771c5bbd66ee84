using System.Collections.Generic;
using Godot;

namespace PelroVex;

/// <summary>
/// Panel displayed per item entry in item list.
/// </summary>
public partial class ItemRow : Control
{
    #region variables

    [Export]
    public Label _nameLabel;

    [Export]
    private Label _amountLabel;

    [Export]
    private Label _typeLabel;

    private List<Label> _labelList;
    #endregion

    #region functions

    /// <summary>
    /// Set text in the labels.
    /// </summary>
    public void Populate(string name, string amount, string type)
    {
        _nameLabel.Text = name;
        _amountLabel.Text = amount;
        _typeLabel.Text = type;

        // The list is rebuilt here, so SetFontDisabled and SetFontEnabled require Populate to have
        // been called at least once.
        _labelList = [_nameLabel, _amountLabel, _typeLabel];
    }

    /// <summary>
    /// Grey out labels, if we can't use the item anywhere (cloak item).
    /// </summary>
    public void SetFontDisabled()
    {
        foreach (var label in _labelList) label.SelfModulate = Colors.Gray;
    }

    /// <summary>
    /// Restore label color.
    /// </summary>
    public void SetFontEnabled()
    {
        foreach (var label in _labelList) label.SelfModulate = Colors.White;
    }
    #endregion
}
