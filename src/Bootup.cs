/*
 * Runs startup: it opens the log and either runs the test suite and quits, or loads Data. It then
 * applies the mouse and fullscreen settings, closes the log, activates Title and removes itself.
 */
using Godot;


namespace PelroVex
{
    public partial class Bootup : Node
    {
        public override void _Ready()
        {
            Input.MouseMode = Input.MouseModeEnum.Hidden;
            LogText.Open();
            Debug.Log($"Bootup Cross Tempus MOD");
            SetProcess(false);
            // Not awaited, so _Ready returns while loading continues across later frames.
            BootupAsync();
        }

        async void BootupAsync()
        {
            if (Utility.HasCommandLineArgument("test"))
            {
                await BaseTest.RunTestSuiteAsync();
                GetTree().Quit();
                return;
            }
            await Utility.WaitForSeconds(0.25);
            // If loading fails, the message stays up for 3 seconds and the app then quits with
            // exit code 1.
            if (!await Data.LoadAsync())
            {
                Debug.Log("An error occurred. Application will exit (todo: dump log)...");
                await Utility.WaitForSeconds(3);
                GetTree().Quit(1);
                return;
            }
            Debug.Log("Load complete. Bootup Game...");

            Input.MouseMode = Data.Start.ShowMouse ? Input.MouseModeEnum.Visible : Input.MouseModeEnum.Hidden;
            if (Data.Start.Fullscreen && !Utility.IsFullscreen())
            {
                Utility.ToggleFullscreen();
            }

            await Utility.WaitForSeconds(0.25);

            LogText.Close();

            await Utility.WaitForSeconds(0.25);

            Title.Activate();

            // Detaching before QueueFree takes the node out of the tree at once, before it is
            // freed at the end of the frame.
            GetParent().RemoveChild(this);
            QueueFree();
        }
    }
}
