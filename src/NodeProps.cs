using System.Collections.Generic;
using Godot;

namespace PelroVex
{
    /// <summary>
    /// The properties a map object carries as node metadata. X and Y are in pixels.
    /// </summary>
    public class NodeProps
    {
        public string Type { get; set; }
        public string BattleId { get; set; }
        public bool OnTouch { get; set; }
        public string Action { get; set; }
        public string Value { get; set; }
        public float X { get; set; }
        public float Y { get; set; }
        public string Anim { get; set; }
        /// <summary>
        /// A character id or a character as JSON.
        /// </summary>
        public string Character { get; set; }
        /// <summary>
        /// The group of the map scripts this object runs.
        /// </summary>
        public string Group { get; set; }

        public void Populate(Node node)
        {
            Type = Utility.GetNodeMetaString(node, "Type");
            BattleId = Utility.GetNodeMetaString(node, "BattleId");
            OnTouch = Utility.GetNodeMetaBool(node, "OnTouch");
            Action = Utility.GetNodeMetaString(node, "Action");
            Value = Utility.GetNodeMetaString(node, "Value");
            X = Utility.GetNodeMetaFloat(node, "X");
            Y = Utility.GetNodeMetaFloat(node, "Y");
            Anim = Utility.GetNodeMetaString(node, "Anim");
            Character = Utility.GetNodeMetaString(node, "Character");
            Group = Utility.GetNodeMetaString(node, "Group");
        }

        public Character GetCharacter()
        {
            // The property named Character hides the type here, so the type is named in full.
            return PelroVex.Character.TryParseString(Character);
        }

        /// <summary>
        /// The first of this object's scripts whose requirements pass, or null.
        /// </summary>
        public Script GetScript(Dictionary<string, int> keys)
        {
            List<Script> scripts = new List<Script>();
            World.MapData.ApplyGroupScripts(scripts, Group);

            foreach (Script script in scripts)
            {
                if (script.PassesRequirements(keys)) { return script; }
            }

            return null;
        }
    }
}
