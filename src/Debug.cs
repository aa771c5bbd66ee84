/*
 * Sends each message to Godot's output and appends it, newline-terminated, to the History string;
 * null values log as "(null)".
 */
namespace PelroVex;

public static class Debug {
    public static string History {get;set;}
	public static void Log(string message) {
        History += message + "\n";
        Godot.GD.Print(message);
    }
	public static void Log(object value) {
		if(value == null) {
			Log("(null)");
			return;
		}
        Log(value.ToString());
    }
}
