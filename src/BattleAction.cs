/*
 * Pooled record of one battle action: the acting and targeted entities, plus an optional item or
 * ability that fixes its kind. Get reuses a released instance when the shared pool has one, and
 * Release clears every field before returning the instance to the pool.
 */
using System.Collections.Generic;

namespace PelroVex
{
    public class BattleAction
    {
        static List<BattleAction> _pool = new List<BattleAction>();

        public List<Entity> Actors = new List<Entity>();
        public List<Entity> Targets = new List<Entity>();

        // One of these is always null,
        // Attack has no item/ability obviously.
        public Item Item;
        public Ability Ability;

        public enum Type
        {
            Attack,
            Ability,
            Item
        }

        /// <summary>
        /// Ability takes precedence over Item; with neither set, the action is a plain Attack.
        /// </summary>
        public Type ActionType => Ability != null ? Type.Ability : Item != null ? Type.Item : Type.Attack;

        public static void Release(BattleAction action)
        {
            action.Item = null;
            action.Ability = null;
            action.Actors.Clear();
            action.Targets.Clear();
            _pool.Add(action);
        }

        public static BattleAction Get()
        {
            if (_pool.Count > 0)
            {
                var action = _pool[0];
                _pool.RemoveAt(0);
                return action;
            }

            return new BattleAction();
        }
    }
}
