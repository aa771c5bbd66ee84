/*
 * Builds direction-suffixed animation names such as "walk_up" and carries per-animation frame
 * data. GetDirStr picks the dominant axis of a vector, and GetTargetDirStr and the vector overload
 * of GetDirAnim both route through it. GetDirAnim caches each combined name, so repeated lookups
 * reuse one string instead of formatting it again.
 */
using System;
using System.Collections.Generic;
using Godot;

namespace PelroVex
{
    public struct Anim
    {
        private const string DIR_ANIM_FORMAT = "{0}_{1}";
        
        public const string DEFAULT_GROUP = "core";

        public const string Up = "up";
        public const string Down = "down";
        public const string Left = "left";
        public const string Right = "right";
        public const string Face = "face";
        public const string Walk = "walk";
        public const string Run = "run";
        public const string Dead = "dead";
        public const string Hurt = "hurt";
        public const string Crit = "crit";
        public const string Attack = "attack";
        public const string AttackIdle = "attack_idle";
        public const string DrawWeapon = "attack_draw";
        public const string JumpToward = "attack_jump";
        public const string JumpAway = "attack_jump_land";
        public const string CastSpell = "spell_cast";
        
        public string Id { get; set; }
        public string Group { get; set; }
        public bool Loop { get; set; }
        public int[] Frames { get; set; }
        public double Framerate { get; set; }
        public double FrameInterval { get; set; }

        /// <summary>
        /// Shared static cache keyed by (anim, direction); entries are only ever added, one per
        /// distinct pair.
        /// </summary>
        private static Dictionary<(string, string), string> _dirAnims = new Dictionary<(string, string), string>();

        /// <summary>
        /// Gets the direction string between origin and target.
        /// </summary>
        public static string GetTargetDirStr(Vector2 position, Vector2 target, bool inverse = false)
        {
            // inverse reverses the vector, so the result faces away from target rather than toward
            // it.
            return GetDirStr(inverse ? (position - target).Normalized() : (target - position).Normalized());
        }

        /// <summary>
        /// Gets direction appended animation name string.
        /// </summary>
        public static string GetDirAnim(string anim, Vector2 dir)
        {
            return GetDirAnim(anim, GetDirStr(dir));
        }

        public static string GetDirStr(Vector2 dir)
        {
            // Vertical wins only when |Y| is strictly larger, so ties and the zero vector go
            // horizontal: (0, 0) gives right, while (0.2, -0.9) gives up because negative Y maps
            // to up.
            return Math.Abs(dir.X) < Math.Abs(dir.Y)
                ? (dir.Y < 0 ? Anim.Up : Anim.Down)
                : (dir.X < 0 ? Anim.Left : Anim.Right);
        }

        public static string GetDirAnim(string anim, string dirStr)
        {
            if (!_dirAnims.ContainsKey((anim, dirStr)))
            {
                _dirAnims.Add((anim, dirStr), string.Format(DIR_ANIM_FORMAT, anim, dirStr));
            }

            return _dirAnims[(anim, dirStr)];
        }
    }
}
