/*
 * Plays one-shot sound effects by cycling through a fixed set of exported players, so several can
 * overlap, and caches loaded audio by filename in Data.Sfx.
 */
using Godot;
using System;

namespace PelroVex
{
	public partial class Sounds : Node
	{
		public static float GLOBAL_VOLUME = 0.8f;
		[Export] private AudioStreamPlayer[] _queue;
		private static Sounds _instance;
		private static int _queueIndex = 0;
		public override void _Ready()
		{
			_instance = this;
			SetProcess(false);
		}

		public static void Play(string filename)
		{
			if (String.IsNullOrEmpty(filename)) return;
			if (!Data.Sfx.ContainsKey(filename))
			{
				// A failed load is cached as null, so later calls log a failure instead of
				// retrying.
				Data.Sfx[filename] = Data.TryLoadAudio(filename);
				Play(filename);
				return;
			}

			if (Data.Sfx[filename] != null)
			{
				Play(Data.Sfx[filename]);
				return;
			}
			Debug.Log("Failed to play SFX " + filename);
		}
		
		public static void Play(AudioStream stream)
		{
			var player = _instance._queue[_queueIndex];
			player.Stream = stream;
			player.VolumeDb = Utility.GetDbFromPercent(GLOBAL_VOLUME);
			player.Play();
			// With four players the index runs 0, 1, 2, 3, 0, so the fifth sound takes over the
			// first player.
			_queueIndex = (_queueIndex + 1) % _instance._queue.Length;
		}
	}
}
