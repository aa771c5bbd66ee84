/*
 * The four equipment slots, numbered 0 for Weapon through 3 for Accessory.
 */
namespace PelroVex;

public enum Slot {
	Weapon,
	Armor,
	Helmet,
	Accessory
}
