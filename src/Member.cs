/*
 * Displays one party member's name, HP, MP and stamina bar. Populate binds an entity, or hides the
 * slot when given null; once the battle has started, each frame copies HP and MP, then advances
 * stamina unless the entity is already ready or dead. SetMainPanel must run before stamina fills,
 * since the main panel is told on the frame the entity becomes ready.
 */
using Godot;

namespace PelroVex;

public partial class Member : Control
{
	[Export] private Label _nameLabel;
	[Export] private Label _hpLabel;
	[Export] private Label _mpLabel;
	[Export] private ProgressBar _progressBar;

	private Entity _entity;
	private Character _character;
	private MainPanel _mainPanel;

	private int _hp;
	private int _mp;

	public override void _Process(double delta)
	{
		if (_entity == null || !Battle.Started)
		{
			return;
		}

		SetHp(_character.Hp);
		SetMp(_character.Mp);

		if (_entity.IsReady)
		{
			return;
		}

		if (_entity.IsDead)
		{
			if (_progressBar.Value != 0)
			{
				_progressBar.Value = 0;
			}

			SetSelected(false);
			return;
		}

		_entity.UpdateStamina((float)delta);
		SetProgressBar();

		// This line is reached only if the entity was not ready at the start of this frame, so the
		// main panel is notified once per readiness rather than every frame.
		if (_entity.IsReady)
		{
			_mainPanel.CharacterReadied(_entity);
		}
	}

	private void SetProgressBar()
	{
		_progressBar.MaxValue = Entity.MAX_STAMINA;
		_progressBar.Value = _entity.Stamina;
	}

	public void SetSelected(bool selected)
	{
		var targetColor = selected ? Colors.Gold : Colors.White;

		if (_nameLabel.Modulate != targetColor)
		{
			_nameLabel.Modulate = targetColor;
		}
	}

	public void Populate(Entity entity)
	{
		if (entity == null)
		{
			Hide();
			return;
		}

		_entity = entity;
		_character = _entity.GetCharacter();
		_nameLabel.Text = entity.CharacterName;
		SetHp(_character.Hp);
		SetMp(_character.Mp);
		Show();
		SetProgressBar();
	}

	private void SetHp(int hp)
	{
		if (_hp == hp)
		{
			return;
		}

		_hp = hp;
		_hpLabel.Text = $"{_hp}";
	}

	private void SetMp(int mp)
	{
		if (_mp == mp)
		{
			return;
		}

		_mp = mp;
		_mpLabel.Text = $"{_mp}";
	}

	public void SetMainPanel(MainPanel mainPanel)
	{
		_mainPanel = mainPanel;
	}
}
