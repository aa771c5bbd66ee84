/*
 * A CharacterPanel with an exported image whose overrides only call the base versions.
 */
using Godot;

namespace PelroVex;

public partial class SwapCharPanel : CharacterPanel
{
	[Export]
	private TextureRect _charImage;

	public override void _Ready()
	{
		base._Ready();
	}

	public override void Populate(Character character)
	{
		base.Populate(character);
	}
}
