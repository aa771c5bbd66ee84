/*
 * Holds a character's base stats, growth multipliers, equipment IDs and current HP, MP and XP.
 * Each effective stat is derived from the base value plus the equipment bonus plus level growth,
 * clamped to a cap. Equip copies an item's stat fields from Data.Items into the per-slot
 * EquipmentStats, and EquipStat sums one stat across the four slots. Copy rebuilds a character
 * from a model by re-equipping through Equip, and the Roll methods draw random values through
 * Utility.RandomRange for attack resolution.
 */
using System;
using System.Collections.Generic;
using Godot;

namespace PelroVex
{
    public class Character
    {
        /// <summary>
        /// HP_CAP limits MaxHp, and STAT_CAP limits MaxMp and most other derived stats; Speed and
        /// Defense use their own limits of 16 and 256.
        /// </summary>
        public const int HP_CAP = 999;
        public const int STAT_CAP = 99;
        public const int DAMAGE_MULT = 4;
        /// <summary>
        /// DefensePercent divides Defense by this value, so the 256 Defense cap gives 1.0.
        /// </summary>
        public const float MAX_STAT = 256f;
        private const float ATTACK_POWER_MULT = 1.3333f;
        private const float ATTACK_WEAPON_MULT = 0.5555f;
        private const float EXTRA_DAMAGE_DIVISOR = 3f;
        public const float MAX_STAMINA = 10f;

        /// <summary>
        /// One EquipStats per slot; both constructors fill all four Slot keys, which EquipStat and
        /// Equip then index directly.
        /// </summary>
        public Dictionary<Slot, EquipStats> EquipmentStats;

        public string Id { get; set; }
        public string Name { get; set; }
        public string Class { get; set; }
        public int BaseHp { get; set; }
        public int BaseMp { get; set; }
        public int BaseHit { get; set; }
        public int BasePower { get; set; }
        public int BaseGuard { get; set; }
        public int BaseEvasion { get; set; }
        public int BaseMagicPower { get; set; }
        public int BaseMagicDefense { get; set; }
        public int BaseSpeed { get; set; }
        public int BaseCrit { get; set; }
        public int HpMultiplier { get; set; }
        public int MpMultiplier { get; set; }
        public int DefenseMultiplier { get; set; }
        public int Hp { get; set; }
        public int Mp { get; set; }
        public int Xp { get; set; }
        public string WeaponType { get; set; }
        public string WeaponId { get; set; }
        public string HelmetId { get; set; }
        public string ArmorId { get; set; }
        public string AccessoryId { get; set; }
        public int Gold { get; set; }
        public string Sprite { get; set; }
        public string AnimGroup { get; set; }
        public string AttackSound { get; set; }
        public string CritSound { get; set; }
        public string Portrait { get; set; }
        public string Icon { get; set; }
        public List<Ability> Abilities = new List<Ability>();

        public Character()
        {
            EquipmentStats = new Dictionary<Slot, EquipStats>
            {
                { Slot.Weapon, new EquipStats() },
                { Slot.Armor, new EquipStats() },
                { Slot.Helmet, new EquipStats() },
                { Slot.Accessory, new EquipStats() }
            };
        }

        /// <summary>
        /// Takes the source character as the model to initialize to.
        /// Values are copied (overwritten).
        /// </summary>
        public Character(Character character)
        {
            // Copy also builds a fresh EquipmentStats, so this constructor needs no separate
            // setup.
            Copy(character);
        }

        /// <summary>
        /// Growth starts after level 1: e.g. BaseHp 30, equipment +5 and HpMultiplier 10 at level 4
        /// give 30 + 5 + 30 = 65, capped at 999; levels 0 and below add nothing.
        /// </summary>
        public int MaxHp => Mathf.Min(BaseHp + EquipStat(Stat.MaxHP) + HpMultiplier * Mathf.Max(0, Level - 1), HP_CAP);
        public int MaxMp => Mathf.Min(BaseMp + EquipStat(Stat.MaxMP) + MpMultiplier * Mathf.Max(0, Level - 1), STAT_CAP);
        /// <summary>
        /// Level / 2 is integer division before the floor, so level 5 adds 2.
        /// </summary>
        public int MagicPower => Mathf.Min(BaseMagicPower + EquipStat(Stat.MagicPower) + Mathf.FloorToInt(Level / 2), STAT_CAP);
        public int MagicDefense => Mathf.Min(BaseMagicDefense + EquipStat(Stat.MagicDefense) + Mathf.Max(0, Level - 1), STAT_CAP);
        public int Power => Mathf.Min(BasePower + EquipStat(Stat.Power) + Mathf.Max(0, Level - 1), STAT_CAP);
        public int Guard => Mathf.Min(BaseGuard + EquipStat(Stat.Guard) + Mathf.Max(0, Level - 1), STAT_CAP);
        /// <summary>
        /// (Level - 1) / 5 is integer division, so levels 1 to 5 add 0 and levels 6 to 10 add 1;
        /// the same step applies to Evasion, Speed and Crit.
        /// </summary>
        public int Hit => Mathf.Min(BaseHit + EquipStat(Stat.Hit) + Mathf.FloorToInt((Level - 1) / 5), STAT_CAP);
        public int Evasion => Mathf.Min(BaseEvasion + EquipStat(Stat.Evasion) + Mathf.FloorToInt((Level - 1) / 5), STAT_CAP);
        public int Speed => Mathf.Min(BaseSpeed + EquipStat(Stat.Speed) + Mathf.FloorToInt((Level - 1) / 5), 16);
        public int Crit => Mathf.Min(BaseCrit + EquipStat(Stat.Crit) + Mathf.FloorToInt((Level - 1) / 5), STAT_CAP);
        /// <summary>
        /// Power 10 gives floor(13.333) = 13, and times DAMAGE_MULT 4 that makes 52.
        /// </summary>
        public int Attack => Mathf.FloorToInt(Power * ATTACK_POWER_MULT) * DAMAGE_MULT;
        /// <summary>
        /// Guard already includes level growth, and DefenseMultiplier adds more on top; e.g. Guard
        /// 20 with multiplier 2 at level 6 gives 30, capped at 256.
        /// </summary>
        public int Defense => Mathf.Min(Guard + DefenseMultiplier * Mathf.Max(0, Level - 1), 256);

        /// <summary>
        /// Sums the stat over all four slot entries, so every Slot key must be present in
        /// EquipmentStats.
        /// </summary>
        public int EquipStat(Stat stat) => EquipmentStats[Slot.Weapon].Get(stat) + EquipmentStats[Slot.Armor].Get(stat) + EquipmentStats[Slot.Helmet].Get(stat) + EquipmentStats[Slot.Accessory].Get(stat);

        /// <summary>
        /// Random damage component for attacks, does not include weapon damage.
        /// </summary>
        public int RollExtraDamage()
        {
            // Float division then floor: Power 10 gives floor(3.33) = 3 as the roll's upper bound.
            var damage = Mathf.FloorToInt(Power / EXTRA_DAMAGE_DIVISOR);
            return Utility.RandomRange(0, damage);
        }

        /// <summary>
        /// Random value between 0 and this character's Evasion.
        /// </summary>
        public int RollEvasion()
        {
            return Utility.RandomRange(0, Evasion);
        }

        /// <summary>
        /// Gets a random value between 0-255 to determine Crit effect.
        /// </summary>
        public bool RollCrit()
        {
            // Succeeds when the draw is at most Crit, so each point of Crit widens the success
            // range by one value.
            return Utility.RandomRange(0, 256) <= Crit;
        }

        /// <summary>
        /// Random value between 0 and this character's Hit.
        /// </summary>
        public int RollHit()
        {
            return Utility.RandomRange(0, Hit);
        }

        /// <summary>
        /// Reduces HP to a minimum of 0, used for attacks.
        /// </summary>
        public void ReduceHp(int damage)
        {
            Hp = Mathf.Max(Hp - damage, 0);
        }

        /// <summary>
        /// Higher value means more protection.
        /// </summary>
        public float DefensePercent => Defense / MAX_STAT;

        public int Level { get; set; }
        public int Next => 100;

        public void Copy(Character chr)
        {
            Id = chr.Id;
            Name = chr.Name;
            Class = chr.Class;
            BaseSpeed = chr.BaseSpeed;
            BaseHp = chr.BaseHp;
            BaseMp = chr.BaseMp;
            BaseHit = chr.BaseHit;
            BaseCrit = chr.BaseCrit;
            BasePower = chr.BasePower;
            BaseGuard = chr.BaseGuard;
            BaseEvasion = chr.BaseEvasion;
            BaseMagicPower = chr.BaseMagicPower;
            BaseMagicDefense = chr.BaseMagicDefense;
            HpMultiplier = chr.HpMultiplier;
            MpMultiplier = chr.MpMultiplier;
            DefenseMultiplier = chr.DefenseMultiplier;
            Gold = chr.Gold;
            Hp = chr.Hp;
            Mp = chr.Mp;
            Xp = chr.Xp;
            Level = chr.Level;
            WeaponType = chr.WeaponType;
            // IDs are cleared first so that the Equip calls below set again only the model IDs
            // found in Data.Items; empty or unknown ones leave the slot with a fresh, unfilled
            // EquipStats.
            WeaponId = HelmetId = ArmorId = AccessoryId = null;
            EquipmentStats = new Dictionary<Slot, EquipStats>
            {
                { Slot.Weapon, new EquipStats() },
                { Slot.Armor, new EquipStats() },
                { Slot.Helmet, new EquipStats() },
                { Slot.Accessory, new EquipStats() }
            };
            // Slot stats are rebuilt from the current Data.Items entries rather than copied from
            // the model, so the copy and the model never share EquipStats objects.
            Equip(Slot.Weapon, chr.WeaponId);
            Equip(Slot.Helmet, chr.HelmetId);
            Equip(Slot.Armor, chr.ArmorId);
            Equip(Slot.Accessory, chr.AccessoryId);
            Sprite = chr.Sprite;
            Portrait = chr.Portrait;
            Icon = chr.Icon;
            AnimGroup = chr.AnimGroup;
            AttackSound = chr.AttackSound;
            CritSound = chr.CritSound;
            // A new list, so adding or removing abilities on the copy leaves the model's list
            // unchanged; the Ability objects themselves are shared.
            Abilities = new List<Ability>(chr.Abilities);
        }

        public Item GetEquipment(Slot slot)
        {
            switch (slot)
            {
                // Looks up the item by the stored ID; a Slot value outside these four returns
                // null.
                case Slot.Weapon: return Data.Items[WeaponId];
                case Slot.Armor: return Data.Items[ArmorId];
                case Slot.Helmet: return Data.Items[HelmetId];
                case Slot.Accessory: return Data.Items[AccessoryId];
            }

            return null;
        }

        /// <summary>
        /// Equip a new item by ID (key) and refresh stats.
        /// </summary>
        public void Equip(Slot slot, string id)
        {
            // Empty or unknown IDs change nothing, so the slot keeps its previous ID and stats,
            // and this method cannot clear a slot.
            if (!string.IsNullOrEmpty(id) && Data.Items.ContainsKey(id))
            {
                switch (slot)
                {
                    case Slot.Weapon: WeaponId = id; break;
                    case Slot.Armor: ArmorId = id; break;
                    case Slot.Helmet: HelmetId = id; break;
                    case Slot.Accessory: AccessoryId = id; break;
                }

                // Every stat field of the slot is overwritten from the item, so values from a
                // previously equipped item do not linger.
                EquipmentStats[slot].Power = Data.Items[id].Power;
                EquipmentStats[slot].Hit = Data.Items[id].Hit;
                EquipmentStats[slot].Magic = Data.Items[id].Magic;
                EquipmentStats[slot].MDef = Data.Items[id].MDef;
                EquipmentStats[slot].Speed = Data.Items[id].Speed;
                EquipmentStats[slot].Evade = Data.Items[id].Evade;
                EquipmentStats[slot].Guard = Data.Items[id].Guard;
                EquipmentStats[slot].HP = Data.Items[id].HP;
                EquipmentStats[slot].MP = Data.Items[id].MP;
                EquipmentStats[slot].MaxHP = Data.Items[id].MaxHP;
                EquipmentStats[slot].MaxMP = Data.Items[id].MaxMP;
                EquipmentStats[slot].Crit = Data.Items[id].Crit;
            }
        }

        /// <summary>
        /// Parses either a JSON string or an ID and resolves the character.
        /// </summary>
        public static Character TryParseString(string str)
        {
            if (string.IsNullOrEmpty(str)) { return null; }

            // JSON is tried first; a null parse falls through to looking up the whole string as a
            // character ID.
            if (Utility.LooksLikeJson(str))
            {
                var parse = Utility.LoadJsonFromString<Character>(str);
                if (parse != null) { return parse; }
            }

            if (Data.Characters.ContainsKey(str))
            {
                // Returns the stored instance itself rather than a copy, so changes made to it
                // show up in Data.Characters.
                return Data.Characters[str];
            }

            return null;
        }
    }
}
