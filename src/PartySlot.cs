/*
 * Shows one party member's icon, name, level and maximum HP and MP, and stays hidden until
 * Populate supplies a state. Repopulate redraws from the last stored state, so Populate must run
 * first.
 */
using Godot;

namespace PelroVex;

public partial class PartySlot : Control
{
	[Export]
	private TextureRect _icon;
	[Export]
	private Label _nameLabel;
	[Export]
	private Label _levelLabel;
	[Export]
	private Label _hpLabel;
	[Export]
	private Label _mpLabel;

	private MemberState _characterState;

	public override void _Ready()
	{
		SetProcess(false);
		Visible = false;
	}

	public void Populate(MemberState state)
	{
		Visible = true;
		_characterState = state;

		var character = Data.Characters[state.Id];
		_icon.Texture = Data.TryGetSprite(character.Icon);
		_nameLabel.Text = character.Name;
		_levelLabel.Text = $"LV {state.Level}";
		_hpLabel.Text = $"HP {state.MaxHp}";
		_mpLabel.Text = $"MP {state.MaxMp}";
	}

	public void Clear()
	{
		Visible = false;
		// The icon texture and the stored state are left as they are.
		_nameLabel.Text = "";
		_levelLabel.Text = "";
		_hpLabel.Text = "";
		_mpLabel.Text = "";
	}

	public void Repopulate()
	{
		Populate(_characterState);
	}
}
