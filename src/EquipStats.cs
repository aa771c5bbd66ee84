namespace PelroVex;

/// <summary>
/// The bonuses of the item in one equipment slot.
/// </summary>
public class EquipStats {
	public int Power { get; set; }
	public int Hit { get; set; }
	public int Magic { get; set; }
	public int MDef { get; set; }
	public int Speed { get; set; }
	public int Evade { get; set; }
	public int Guard { get; set; }
	public int HP { get; set; }
	public int MP { get; set; }
	public int MaxHP { get; set; }
	public int MaxMP { get; set; }
	public int Crit { get; set; }

	/// <summary>
	/// Stats with no equipment bonus (Attack, Defense) give 0.
	/// </summary>
	public int Get(Stat stat) {
		switch (stat) {
			case Stat.Power: return Power;
			case Stat.Hit: return Hit;
			case Stat.MagicPower: return Magic;
			case Stat.MagicDefense: return MDef;
			case Stat.Speed: return Speed;
			case Stat.Evasion: return Evade;
			case Stat.Guard: return Guard;
			case Stat.MaxHP: return MaxHP;
			case Stat.MaxMP: return MaxMP;
			case Stat.Crit: return Crit;
		}

		return 0;
	}
}
