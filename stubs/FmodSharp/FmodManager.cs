// A stand-in for FMOD written for this project. It loads no native library and plays no
// audio; Init only records that the system is up.

using System;

namespace FmodSharp;

public static class FmodManager {
	public static bool Initialized { get; private set; }

	/// <summary>
	/// The library path and the channel and buffer counts are accepted and ignored.
	/// </summary>
	public static bool Init(string dllPath, int a, int b, int c) {
		Initialized = true;
		Console.WriteLine("FMOD init");
		return true;
	}

	public static void Update() {
	}

	public static void Unload() {
		Initialized = false;
		Console.WriteLine("FMOD unloaded");
	}
}
