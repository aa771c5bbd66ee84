// A stand-in for FMOD written for this project. It produces no audio; it keeps the module's
// bytes, volume and paused state and prints a line when the module starts, pauses or is freed.

using System;
using System.Globalization;

namespace FmodSharp;

public class Sound : IDisposable {
	private readonly byte[] _data;

	public float Volume { get; set; } = 1f;
	public bool Paused { get; private set; } = true;

	public Sound(byte[] data) {
		_data = data;
	}

	public void Play(bool paused = false) {
		Paused = paused;
		string volume = Volume.ToString("0.##", CultureInfo.InvariantCulture);
		if (paused) {
			Console.WriteLine($"FMOD: module paused (volume {volume})");
		} else {
			Console.WriteLine($"FMOD: module started ({_data.Length} bytes, volume {volume})");
		}
	}

	public void Dispose() {
		Paused = true;
		Console.WriteLine("FMOD: module freed");
	}
}
