using System.Collections.Generic;

namespace PelroVex
{
    public class Collection
    {
        public List<Item> Items { get; set; }
        public List<Act> Actions { get; set; }
        public List<Script> Scripts { get; set; }
        public List<Character> Characters { get; set; }
        public List<Ability> Abilities { get; set; }
        public List<Anim> Animations { get; set; }
        public List<AnimGroup> AnimGroups { get; set; }
        public List<string> Sprites { get; set; }
        public List<string> Audio { get; set; }
        public List<string> Maps { get; set; }
        public List<string> ExportFiles { get; set; }

        /// <summary>
        /// Only used for the core collection where all items exist.
        /// Applys scripts from given group to the defined scripts.
        /// If item exists with ID, enemy with ID, etc.
        /// </summary>
        public void ApplyGroupScripts(List<Script> scripts, string groupId)
        {
            // Adds this collection's scripts whose Group equals groupId to the given list. The
            // list passed in must not be null.
            if (Scripts == null || string.IsNullOrEmpty(groupId)) { return; }

            foreach (var script in Scripts)
            {
                if (script.Group == groupId)
                {
                    scripts.Add(script);
                }
            }
        }

        /// <summary>
        /// Create lists if any are null as Core collection should
        /// have already containing arbitrary values.
        /// </summary>
        public void Sanitize()
        {
            // Every list is non-null after this runs, so later code may loop over any of them
            // without null checks.
            if (Items == null) { Items = new List<Item>(); }
            if (Actions == null) { Actions = new List<Act>(); }
            if (Scripts == null) { Scripts = new List<Script>(); }
            if (Characters == null) { Characters = new List<Character>(); }
            if (ExportFiles == null) { ExportFiles = new List<string>(); }

            if (Abilities == null) { Abilities = new List<Ability>(); }
            if (Animations == null) { Animations = new List<Anim>(); }
            if (AnimGroups == null) { AnimGroups = new List<AnimGroup>(); }

            if (Sprites == null) { Sprites = new List<string>(); }
            if (Audio == null) { Audio = new List<string>(); }
            if (Maps == null) { Maps = new List<string>(); }
        }
    }
}
