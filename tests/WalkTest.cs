/*
 * Drives the leader with held input actions and reads positions afterwards. The walk distance is
 * the baseline for the dash check, and the later holds push into a wall and then into the
 * villager.
 */
using System.Threading.Tasks;
using Godot;

namespace PelroVex;

/// <summary>
/// Walk: held directions move the leader, B held dashes, walls and entities stop it, the camera
/// follows inside the map's edges and the others follow.
/// </summary>
public class WalkTest : BaseTest {
	protected override async Task RunAsync() {
		await Game.NewGameAsync();
		await Game.CloseTextAsync();
		var camera = Game.Find<Camera2D>("Main/World/Camera");
		Vector2 start = World.Player.Position;

		await Game.HoldAsync("right", 0.5);
		float walked = World.Player.Position.X - start.X;
		Input.ActionPress("b");
		await Game.HoldAsync("right", 0.5);
		Input.ActionRelease("b");
		// Both the start and the walked distance are subtracted, leaving only the dash hold's
		// movement. For example, 24 walked and 70 in total gives 46, which beats 24 × 1.5 = 36.
		float dashed = World.Player.Position.X - start.X - walked;
		Check(walked > 15 && walked < 40 && dashed > walked * 1.5f, $"walking ({walked}) or dashing ({dashed}) moved wrongly");
		Check(camera.Position == World.GetClampedCameraPosition(World.Player.Position), "the camera does not follow the leader");
		Check(World.Party[1].Position.DistanceTo(World.Player.Position) < 60 && World.Party[1].Position.X > start.X,
			"the others do not follow");

		await Game.HoldAsync("left", 3.5);
		// The 3.5 second hold is long enough to reach the left wall. An X between 16 and 26 means
		// the wall stopped the leader, and a camera X of 160 means the camera stopped at the map's
		// edge.
		Check(World.Player.Position.X > 16 && World.Player.Position.X < 26 && camera.Position.X == 160, "the wall or the map's edge did not stop the leader and the camera");

		await Game.HoldAsync("right", 1.3);
		await Game.HoldAsync("up", 1.5);
		// The villager object sits at Y 88 and is 16 tall, so a leader blocked from below stays
		// near Y 104.
		Check(World.Player.Position.Y > 104 && World.Player.Position.Y < 120, "the villager did not block the leader");
	}
}
