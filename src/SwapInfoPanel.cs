/*
 * Holds six editor-assigned labels for experience, next level and four equipment slots; its ready
 * and per-frame hooks are empty, so nothing here fills them.
 */
using Godot;
namespace PelroVex;

public partial class SwapInfoPanel : NinePatchRect
{
    [Export] private Label _expLabel;
    [Export] private Label _nextLabel;
	[Export] private Label _WeaponLabel;
	[Export] private Label _ArmorLabel;
	[Export] private Label _HelmetLabel;
	[Export] private Label _AccessoryLabel;

    public override void _Ready()
    {

    }

    public override void _Process(double delta)
	{

	}
}
