/*
 * The stats EquipStats.Get reads; Attack and Defense get no equipment bonus.
 */
namespace PelroVex;

public enum Stat {
	Attack,
	Defense,
	MaxHP,
	MaxMP,
	Power,
	Guard,
	Hit,
	Evasion,
	MagicPower,
	MagicDefense,
	Speed,
	Crit
}
