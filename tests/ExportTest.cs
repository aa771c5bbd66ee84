using System.IO;
using System.Threading.Tasks;

namespace PelroVex;

/// <summary>
/// Export: "export" writes the files default.json lists and the maps beside the executable, PNGs
/// re-saved from their texture; in the editor the maps are exported on each load.
/// </summary>
public class ExportTest : BaseTest {
	protected override async Task RunAsync() {
		string png = Path.Combine(Game.ExeDir, "gfx", "arlen_icon.png");
		string map = Path.Combine(Game.ExeDir, "maps", "second.tmj");
		if (File.Exists(png)) File.Delete(png);

		var (_, output) = await Game.RunAsync("wait 1\nquit\n", null, "export");
		byte[] bytes = File.Exists(png) ? File.ReadAllBytes(png) : new byte[0];
		File.Delete(png);
		Check(bytes.Length > 8 && bytes[1] == 'P' && bytes[2] == 'N' && bytes[3] == 'G', "the listed PNG was not exported as a PNG");
		Check(output.Contains("Write File: " + Path.Combine(Game.ExeDir, "json", "items.json")) && output.Contains("Write File: " + map),
			"the listed files and the maps were not exported");

		(_, output) = await Game.RunAsync("wait 1\nquit\n", null, "--editor");
		Check(output.Contains("Exporting Default Internal Maps...") && output.Contains("Write File: " + map), "the editor did not export the maps");
	}
}
