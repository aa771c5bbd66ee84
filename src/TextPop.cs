/*
 * Shows a short label centred on a point, tinted by effect type, which moves vertically along a
 * curve for _seconds and then hides itself. Each Pop restarts the animation, and timing uses the
 * system clock rather than frame deltas.
 */
using System.Collections.Generic;
using Godot;

namespace PelroVex;

public partial class TextPop : Label
{
	private static readonly Dictionary<EffectType, Color> COLORS = new()
	{
		{ EffectType.Physical, Colors.White },
		{ EffectType.Heal, Colors.LightGreen },
	};

	[Export] private Curve _curve;
	[Export] private float _threshold = -16;
	[Export] private double _seconds = 1;
	private double _endTime;
	private Vector2 _origin;

	public override void _Ready()
	{
		Hide();
		SetProcess(false);
	}

	public void Pop(Vector2 position, string text, EffectType effect = EffectType.Physical)
	{
		Text = text;
		Show();
		SetProcess(true);
		_origin = position - Size / 2f;
		_endTime = Time.GetUnixTimeFromSystem() + _seconds;
		// Effect types without an entry fall back to white.
		Modulate = COLORS.ContainsKey(effect) ? COLORS[effect] : Colors.White;
		UpdatePosition();
	}

	public override void _Process(double _delta)
	{
		if (!Visible) { SetProcess(false); return; }
		UpdatePosition();
	}

	private void UpdatePosition()
	{
		double time = Time.GetUnixTimeFromSystem();
		if (time >= _endTime) { Hide(); SetProcess(false); return; }
		// Progress runs from 0 to 1; with _seconds 1 and 0.25 s left it is 0.75. The curve value
		// is scaled by _threshold, so -16 lifts the label upward.
		double progress = 1.0 - ((_endTime - time) / _seconds);
		Position = _origin + new Vector2(0, _curve.Sample((float)progress) * _threshold);
	}
}
