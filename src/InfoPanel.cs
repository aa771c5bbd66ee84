/*
 * Shows one line of text in a single shared panel, hiding the panel whenever the text is null or
 * empty.
 */
using Godot;
using System;

namespace PelroVex;

public partial class InfoPanel : Control
{
  [Export] private Label _label;

  private static InfoPanel _instance;

  public override void _Ready()
  {
    _instance = this;
  }

  public static void Populate(string text)
  {
    _instance._label.Text = text;
    _instance.Visible = !String.IsNullOrEmpty(text);
  }
}
