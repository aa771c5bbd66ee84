using System.Collections.Generic;

namespace PelroVex;

/// <summary>
/// New-game settings from startup.json. X and Y are the start position in tiles.
/// </summary>
public class Startup {
	public List<string> Party { get; set; }
	public List<string> Inventory { get; set; }
	public int Gold { get; set; }
	public string Map { get; set; }
	public int X { get; set; }
	public int Y { get; set; }
	public string TitleMusic { get; set; }
	public float TitleMusicVolume { get; set; } = 1f;
	public string BattleMusic { get; set; }
	public float BattleMusicVolume { get; set; } = 1f;
	public bool ShowMouse { get; set; }
	public bool Fullscreen { get; set; }

	public void Sanitize() {
		if (Party == null) {
			Party = new List<string>();
		}
		if (Inventory == null) {
			Inventory = new List<string>();
		}
	}
}
