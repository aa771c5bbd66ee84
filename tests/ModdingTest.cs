using System.IO;
using System.Threading.Tasks;

namespace PelroVex;

/// <summary>
/// Modding: the bundled JSON is written beside the executable only where no copy exists, an edited
/// copy wins on the next run, and an image or sound beside the executable wins over the bundled one.
/// </summary>
public class ModdingTest : BaseTest {
	protected override async Task RunAsync() {
		string json = Path.Combine(Game.ExeDir, "json");
		string startup = Path.Combine(json, "startup.json");
		string sprite = Path.Combine(Game.ExeDir, "gfx", "arlen.png");
		string sound = Path.Combine(Game.ExeDir, "audio", "battle.ogg");
		await Game.LoadDataAsync();
		string original = File.ReadAllText(startup);
		try {
			File.Delete(Path.Combine(json, "items.json"));
			File.WriteAllText(startup, original.Replace("\"title.ogg\"", "\"battle.ogg\""));
			Directory.CreateDirectory(Path.GetDirectoryName(sprite));
			Directory.CreateDirectory(Path.GetDirectoryName(sound));
			File.Copy("gfx/wolf.png", sprite, true);
			File.Copy("audio/cure.ogg", sound, true);

			var (_, output) = await Game.RunAsync("wait 1.5\nscreen\na\nwait 2\nscreen\nquit\n");
			Check(output.Contains("Write File: " + Path.Combine(json, "items.json")) && !output.Contains("Write File: " + startup),
				"the bundled JSON was not written once beside the executable");
			Check(output.Contains("audio /root/Main/Music: " + sound), "the edited startup.json or the external sound did not win");
			Check(output.Contains("sprite " + sprite), "the external image did not win");
		} finally {
			File.WriteAllText(startup, original);
			File.Delete(sprite);
			File.Delete(sound);
		}
	}
}
