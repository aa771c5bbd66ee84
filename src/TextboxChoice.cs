/*
 * Builds a choice list from Act entries, showing each act's String. Selecting an entry resolves
 * its Key into a script that NextScript exposes for the caller to run.
 */
using Godot;
using System;
namespace PelroVex;

public partial class TextboxChoice : TextChoice
{
    private Act[] _options;
	public Script NextScript { get; set; }

	public void Populate(Act[] options)
	{
		// Cleared on every populate, so a script from an earlier choice isn't picked up again.
		NextScript = null;
		_options = options;
		if (_options == null || _options.Length == 0)
		{
			Hide();
			SetProcess(false);
			return;
		}
		string[] strings = new string[_options.Length];
		for (int i = 0; i < options.Length; i++)
		{
			strings[i] = options[i].String;
		}
		base.Populate(strings);
		_activeOptionsCount = options.Length;
	}

	protected override void SelectOption()
	{
		if (_options == null || _options.Length <= Index) return;
		NextScript = World.GetScript(_options[Index].Key);
	}
}
