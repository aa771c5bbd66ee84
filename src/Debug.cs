namespace PelroVex;

public static class Debug {
    /// <summary>
    /// Accumulates every logged line for the whole session and is never trimmed.
    /// </summary>
    public static string History {get;set;}
	public static void Log(string val) {
        History += val + "\n";
        Godot.GD.Print(val);
    }
	public static void Log(object val) {
		// Null is logged as a marker so the history keeps a line for every call.
		if(val == null) {
			Log("(null)");
			return;
		}
        Log(val.ToString());
    }
}
