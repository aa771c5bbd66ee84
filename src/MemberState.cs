namespace PelroVex;

/// <summary>
/// One party member as written in a save.
/// </summary>
public class MemberState {
	public string Id { get; set; }
	public int Level { get; set; }
	public int Xp { get; set; }
	public int Hp { get; set; }
	public int Mp { get; set; }
	public int MaxHp { get; set; }
	public int MaxMp { get; set; }
}
