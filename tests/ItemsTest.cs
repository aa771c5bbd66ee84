/*
 * Opens the item menu in a fresh game and checks it through its labels: the held items and whether
 * each is greyed, the description beside the pointer, single and held up/down presses, and L/R
 * paging judged by where the scroll bar sits. The test ends by backing out with B twice so the map
 * is left unpaused.
 */
using System.Threading.Tasks;
using Godot;

namespace PelroVex;

/// <summary>
/// Items: held items with counts and types, greyed when not usable from the menu; the description
/// follows the pointer; up/down move, a held direction repeats and scrolls; L/R page; B closes.
/// </summary>
public class ItemsTest : BaseTest {
	/// <summary>
	/// Row 0 maps to the node "Row" and any later index to "Row" plus one more, so Row(2, "Name")
	/// reads "Rows/Row3/Name".
	/// </summary>
	static Label Row(int i, string label) => Game.Find<Label>($"Main/MainMenu/ItemMenu/Container/Rows/Row{(i > 0 ? i + 1 : "")}/{label}");

	protected override async Task RunAsync() {
		await Game.NewGameAsync();
		await Game.CloseTextAsync();
		var pointer = Game.Find<Control>("Main/MainMenu/ItemMenu/Pointer");
		var scrollBar = Game.Find<Control>("Main/MainMenu/ItemMenu/ScrollBar");
		var description = Game.Find<Label>("Main/MainMenu/ItemMenu/Description");
		// Rows are 14 pixels apart and the +1 absorbs a pointer one pixel above its row: an offset
		// of 27 gives (27 + 1) / 14 = 2.
		int PointerRow() => (int)(pointer.GlobalPosition.Y - Row(0, "Name").GlobalPosition.Y + 1) / 14;

		await Game.OpenMenuAsync("ItemMenu");
		await PressAsync("a");
		// The scroll bar's top position before any scrolling, which the L presses must bring it
		// back to.
		float start = scrollBar.GlobalPosition.Y;
		Check(Row(0, "Name").Text == "Potion" && Row(0, "Amount").Text == "3" && Row(0, "Type").Text == "Item" && Row(2, "Name").Text == "Tent",
			"the held items, counts or types are wrong");
		Check(Row(0, "Name").SelfModulate == Colors.White && Row(2, "Name").SelfModulate == Colors.Gray && Row(2, "Type").SelfModulate == Colors.Gray,
			"an item not usable from the menu is not greyed, or a usable one is");
		Check(PointerRow() == 0 && description.Text == Data.Items["potion"].Description, "the pointer does not start on the first item");

		await PressAsync("down");
		await PressAsync("down");
		Check(PointerRow() == 2 && description.Text == Data.Items["tent"].Description, "the description does not follow the pointer");
		await Game.HoldAsync("down", 0.8);
		int row = PointerRow();
		// The wide range tolerates repeat timing, so that any repeat past the two single presses
		// passes.
		Check(row > 4 && row < 11, $"holding down did not repeat ({row})");
		await Game.HoldAsync("down", 1.2);
		// The pointer row stays at 11 while the first row no longer shows Potion, so the list
		// itself has scrolled.
		Check(PointerRow() == 11 && Row(0, "Name").Text != "Potion", "holding down did not scroll the list");

		float top = scrollBar.GlobalPosition.Y;
		await PressAsync("r");
		Check(scrollBar.GlobalPosition.Y > top, "R did not page down");
		await PressAsync("l");
		await PressAsync("l");
		Check(scrollBar.GlobalPosition.Y == start && Row(0, "Name").Text == "Potion", "L did not page up to the top");

		await Game.HoldAsync("up", 1.8);
		Check(PointerRow() == 0 && description.Text == Data.Items["potion"].Description, "holding up did not go back to the first item");
		await PressAsync("b");
		Check(Game.Find<Control>("Main/MainMenu/Icons").Visible && !Game.Find<Node>("Main/MainMenu/ItemMenu").IsProcessing(), "B did not close the items");
		await PressAsync("b");
		await Utility.WaitForSeconds(1);
	}
}
