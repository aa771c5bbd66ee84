namespace PelroVex;

/// <summary>
/// An item loaded from data. Type is "Helmet", "Armor", "Accessory" or a weapon type; the stat
/// fields are the bonuses Character.Equip copies into its slot.
/// </summary>
public class Item {
	public string Id { get; set; }
	public string Name { get; set; }
	public string Type { get; set; }
	public string Description { get; set; }
	public bool UseInMenu { get; set; }
	public bool UseOnlyAtSave { get; set; }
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
}
