/*
 * Plain data record for an ability, holding its name, cast sound, effect kind, targeting kind and
 * listed character IDs.
 */
using System.Collections.Generic;

namespace PelroVex
{
    public class Ability
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string CastSfx { get; set; }
        public EffectType Effect { get; set; }
        public TargetType TargetType { get; set; }
        public List<string> CharacterIds { get; set; }
    }
}
