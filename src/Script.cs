using System.Collections.Generic;

namespace PelroVex
{
    /// <summary>
    /// A chain of acts run behind key requirements, loaded from a map's data JSON (Collection.Scripts).
    /// JSON: { "Group": "npc_guard", "Requires": { "chapter": 0 }, "Actions": [ { "Action": "text", "String": "Halt!" } ] }
    /// </summary>
    public class Script
    {
        public string Group { get; set; }
        /// <summary>
        /// Each key must hold exactly this value; a key that is not set counts as 0.
        /// </summary>
        public Dictionary<string, int> Requires { get; set; }
        public List<Act> Actions { get; set; }

        public bool PassesRequirements(Dictionary<string, int> keys)
        {
            if (Requires == null) { return true; }

            foreach (var requirement in Requires)
            {
                keys.TryGetValue(requirement.Key, out int value);
                if (value != requirement.Value) { return false; }
            }

            return true;
        }

        public bool CanExecute()
        {
            return Actions != null && Actions.Count > 0;
        }

        public void Execute(Entity actor)
        {
            if (!CanExecute()) { return; }

            Act.ExecuteChain(Actions, actor);
        }
    }
}
