/*
 * Draws a fixed-size outline that follows one entity on screen, offset up and to the left of its
 * canvas position. SetTarget shows it and turns on per-frame tracking for a non-null target; a
 * freed or cleared target hides it.
 */
using Godot;

namespace PelroVex;

public partial class SelectOutline : NinePatchRect
{
	private static readonly Vector2 _offset = new(-12, -26);

	private Entity _target;

	public void SetTarget(Entity target)
	{
		_target = target;

		Visible = _target != null;
		SetProcess(Visible);

		SetPosition();
	}

	public override void _Process(double delta)
	{
		if (!Visible)
		{
			SetProcess(false);
			return;
		}

		if (_target == null)
		{
			Hide();
			return;
		}

		SetPosition();
	}

	private void SetPosition()
	{
		if (!GodotObject.IsInstanceValid(_target))
		{
			_target = null;
		}

		if (_target == null)
		{
			Hide();
			return;
		}

		Size = new Vector2(24, 32);
		Position = _target.GetGlobalTransformWithCanvas().Origin + _offset;
	}
}
