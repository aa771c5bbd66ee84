/*
 * Target choices, stored in JSON as their names rather than numbers.
 */
using System.Text.Json.Serialization;

namespace PelroVex;

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum TargetType {
	SingleEnemy,
	AllEnemy,
	SingleAlly,
	AllAlly
}
