/*
 * Displays a chapter string in its label and never processes per frame.
 */
using Godot;

namespace PelroVex;

public partial class SaveSlot : Control
{
	[Export]
	private Label _chapterLabel;

	public override void _Ready()
	{
		SetProcess(false);
	}

	public void SetChapter(string chapter)
	{
		_chapterLabel.Text = chapter;
	}
}
