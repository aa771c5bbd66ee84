using System.Collections.Generic;
using Godot;

namespace PelroVex;

public partial class LeftPanel : Control {
    [Export] private Label _label1;
    [Export] private Label _label2;
    [Export] private Label _label3;
    private List<Label> _labels;

    public override void _Ready() {
        _labels = [_label1, _label2, _label3];
    }

    public void Populate(List<Entity> enemies) {
        for (int i = 0; i < _labels.Count; i++) {
            var label = _labels[i];
            // Labels beyond the enemy count are hidden, and shown again for a later call with more
            // enemies.
            if (enemies.Count <= i) {
                label.Hide();
                continue;
            }
            label.Show();
            label.Text = enemies[i].CharacterName;
        }
    }
}
