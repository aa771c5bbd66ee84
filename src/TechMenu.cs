/*
 * Sits idle until something else enables processing; after that, pressing B turns polling off and
 * returns to the main menu.
 */
using Godot;
namespace PelroVex;
public partial class TechMenu : Panel
{
	public override void _Ready()
	{
		// Disabled at start so B is ignored while the menu is closed.
		SetProcess(false);
	}

	public override void _Process(double delta)
	{
		UpdateInput();
	}

	private void UpdateInput()
	{
		if (Gamepad.PressedB())
		{
			Close();
		}
	}

	public void Close()
	{
		SetProcess(false);
		MainMenu.OpenFromSubMenu();
	}
}
