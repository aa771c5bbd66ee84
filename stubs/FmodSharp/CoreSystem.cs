// A stand-in for FMOD written for this project. It decodes nothing; a sound only keeps the
// bytes it was given.

namespace FmodSharp;

public static class CoreSystem {
	public static Sound LoadStreamedSound(byte[] data) {
		if (data == null || data.Length == 0) {
			return null;
		}

		return new Sound(data);
	}
}
