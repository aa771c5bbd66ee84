/*
 * Plays one background track at a time, either a tracker module through FMOD or a Godot audio
 * stream on this player. _Ready must run before any static call: it stores the shared instance and
 * initialises FMOD, and _Process then pumps FMOD every frame. Cleanup releases the module and
 * unloads FMOD.
 */
using Godot;
using System;
using System.Collections.Generic;
using FmodSharp;

namespace PelroVex
{
	public partial class Music : AudioStreamPlayer
	{
		public static float GLOBAL_VOLUME = 0.7f;
		private static readonly List<string> MODULE_FILE_EXT = new List<string>
		{
			"mod", "s3m", "it", "xm"
		};
		private static Music _instance;
		public static bool IsPlaying => _instance.Playing || _moduleIsPlaying;
		private const string FMOD_DLL = "fmod.dll";
		private static string _currentFilename;

		private static FmodSharp.Sound _currentModule;
		private static bool _moduleIsPlaying = false;
		
		public override void _Ready()
		{
			_instance = this;
			Finished += HandleStreamFinished;
			_currentFilename = string.Empty;
			SetupFmod();
		}
		
		
		public static void SetupFmod()
		{
			FmodManager.Init(Utility.WriteDllAndReturnPath(FMOD_DLL), 256, 4, 32);
		}

		public override void _Process(double delta)
		{
			FmodManager.Update();
		}

		public static void Cleanup()
		{
			DisposeCurrentModule();
			FmodManager.Unload();
		}

		private static void StopCurrentModule()
		{
			if(_currentModule == null) return;
			// The module object stays loaded, so ResumeStream can start it again.
			_currentModule.Play(true);
			_moduleIsPlaying = false;
		}

		private static void DisposeCurrentModule()
		{
			if (_currentModule == null) return;
			_currentModule.Dispose();
			_currentModule = null;
		}

		private void HandleStreamFinished()
		{
			// Replaying on Finished makes streams loop until stopped.
			_instance.Play();
		}

		public static void PlayStream(string filename, float vol = 1f)
		{
			if (String.IsNullOrEmpty(filename))
			{
				StopStream();
				return;
			}
			// Asking for the file already playing does nothing, while the same name when stopped
			// reloads it.
			if (_currentFilename == filename && IsPlaying) return;
			StopCurrentModule();
			DisposeCurrentModule();
			_currentFilename = filename;
			// The extension match ignores case, so "Theme.XM" gives "xm" and goes to FMOD, and
			// anything else loads as a stream.
			if (MODULE_FILE_EXT.Contains(filename?.GetExtension().ToLower()))
			{
				// The module replaces a playing stream, which is stopped like the old module.
				_instance.Stop();
				PlayModule(filename, vol);
				return;
			}
			PlayStream(Data.TryLoadAudio(filename), vol);
		}

		public static void PlayModule(string filename, float vol = 1f)
		{
			if (!FmodManager.Initialized)
			{
				Debug.Log("FMOD Failed to initialize. Cannot play module.");
				return;
			}
			var module = Data.TryLoadMusicModule(filename);
			// If loading fails nothing plays and _currentModule stays null, since the old module
			// was already disposed.
			if(module == null) return;
			_currentModule = module;
			_currentModule.Volume = vol * GLOBAL_VOLUME;
			 _currentModule.Play();
			 _moduleIsPlaying = true;
		}

		public static void PlayStream(AudioStream audioStream, float vol = 1f)
		{
			_instance.Stop();
			if (audioStream == null) return;
			// Passing the same stream object again skips disposal, so the stream being assigned is
			// not freed.
			if (_instance.Stream != null && _instance.Stream != audioStream)
			{
				_instance.Stream.Dispose();
			}
			_instance.Stream = audioStream;
			// Track volume is scaled by the global one, as for a module.
			_instance.VolumeDb = Utility.GetDbFromPercent(vol * GLOBAL_VOLUME);
			_instance.Play();
		}

		public static void ResumeStream()
		{
			// Resume and stop act on the module whenever one is loaded, and fall back to the
			// stream player otherwise.
			if (_currentModule != null)
			{
				_currentModule.Play();
				_moduleIsPlaying = true;
				return;
			}
			_instance.Play();
		}

		public static void StopStream()
		{
			if (_currentModule != null)
			{
				_currentModule.Play(true);
				_moduleIsPlaying = false;
				return;
			}
			_instance.Stop();
		}
	}
}
