using System.Text.Json.Serialization;

namespace PelroVex;

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum EffectType {
	Physical,
	Heal,
	// TextPop names Heal and Battle names Healing; both are the same effect.
	Healing = Heal
}
