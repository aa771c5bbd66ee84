/*
 * Submenu panel that polls the gamepad every frame while processing is on, and on B closes itself
 * and returns control to the main menu.
 */
using Godot;

namespace PelroVex;

public partial class ConfigMenu : Panel
{
    public override void _Ready() => SetProcess(false);

    public override void _Process(double delta) => UpdateInput();

    private void UpdateInput()
    {
        if (Gamepad.PressedB())
        {
            Close();
        }
    }

    public void Close()
    {
        // Polling stops first, so later frames no longer read input here.
        SetProcess(false);
        MainMenu.OpenFromSubMenu();
    }
}
