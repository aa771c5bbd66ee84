/*
 * Runs the title menu: Activate shows the fader and fades it out, starts the title music and turns
 * processing back on. _Process then polls the text choice each frame while the control is visible.
 * A confirmed option starts a new game, opens the file menu for loading, or quits. Starting turns
 * processing off during the fade, then hides the title on success or restores the menu on failure.
 */
using Godot;
using System;
using System.Threading.Tasks;
using Range = Godot.Range;

namespace PelroVex
{
    public partial class Title : Control
    {
        /// <summary>
        /// Set in _Ready so the static Activate can reach this node, which means _Ready must have
        /// run before Activate is called.
        /// </summary>
        static Title _instance;

        [Export] FileMenu _fileMenu;
        [Export] TextChoice _textChoice;

        public override void _Ready()
        {
            _instance = this;
            _textChoice.UpdatePointerPosition();
        }

        public static void Activate()
        {
            Fader.ShowImmediate();
            Fader.FadeOut(2);
            Music.PlayStream(Data.Start.TitleMusic, Data.Start.TitleMusicVolume);
            // New Game hides the choice, so it is shown again each time the title comes back.
            _instance._textChoice.Show();
            _instance.SetProcess(true);
            _instance.Show();
        }

        public override void _Process(double delta)
        {
            if (!Visible)
            {
                // Hiding the control stops processing on the next frame, until Activate turns it
                // back on.
                SetProcess(false);
                return;
            }

            ProcessTextChoice();
        }

        void ProcessTextChoice()
        {
            if (!_textChoice.Visible) { return; }

            bool changed = _textChoice.UpdateInput();

            if (changed)
            {
                SelectOption(_textChoice.Index);
            }
        }

        void SelectOption(int index)
        {
            switch (index)
            {
                // Start.
                case 0:
                    Sounds.Play("cursor.ogg");
                    _textChoice.Hide();
                    TryStartGame();
                    break;

                // Load.
                case 1:
                    Sounds.Play("cursor.ogg");
                    OpenLoadMenu();
                    break;

                // Quit.
                case 2:
                    _textChoice.Hide();
                    GetTree().Quit(0);
                    break;
            }
        }

        void TryStartGame()
        {
            // Processing goes off before the unawaited start, so the menu reads no input while the
            // fade and map switch run.
            SetProcess(false);
            StartGameAsync();
        }

        void TryLoadGame()
        {
            SetProcess(false);
            LoadGameAsync(Data.SaveIndex);
        }

        async Task StartGameAsync()
        {
            await Fader.FadeInAsync(2);

            // On failure, processing and the choice come back and the fader is removed at once,
            // returning to a usable menu.
            if (StartGame())
            {
                SetProcess(false);
                Hide();
            }
            else
            {
                SetProcess(true);
                _textChoice.Show();
                Fader.HideImmediate();
                Debug.Log("Game failed to start.");
            }
        }

        async Task LoadGameAsync(int index)
        {
            await Fader.FadeInAsync(2);

            if (World.LoadGame(index))
            {
                SetProcess(false);
                Hide();
            }
            else
            {
                SetProcess(true);
                Fader.HideImmediate();
                Debug.Log("Game failed to start.");
            }
        }

        bool StartGame()
        {
            Data.SetDefault();

            if (string.IsNullOrEmpty(Data.Start.Map))
            {
                Debug.Log("Cannot start game, no map specified.");
                return false;
            }

            // Start X and Y are tile coordinates scaled to a world position; e.g. X 3 becomes 3 *
            // TILE_SIZEF.
            return World.MapSwitch(Data.Start.Map, new Vector2(Data.Start.X * World.TILE_SIZEF, Data.Start.Y * World.TILE_SIZEF));
        }

        async Task OpenLoadMenu()
        {
            SetProcess(false);
            // The fader covers the screen before the title hides and the file menu swaps in, and
            // the file menu reads input only after the fade-out finishes.
            await Fader.FadeInAsync(5);
            Hide();
            _fileMenu.SetLoadMode();
            _fileMenu.Show();
            await Fader.FadeOutAsync(2);
            _fileMenu.SetProcess(true);
        }
    }
}
