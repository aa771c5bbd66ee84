/*
 * Pool of TextPop nodes used in turn to show floating text at a screen position, optionally above
 * an entity.
 */
using Godot;

namespace PelroVex;

public partial class TextPops : Control
{
    [Export] private TextPop[] _textPops;
    private int _index;

    public override void _Ready() => SetProcess(false);
    
    public void PopText(Entity target, string text, EffectType effect = EffectType.Physical)
    {
        if (target is null)
        {
            return;
        }
        
        // Converts the entity's position to canvas coordinates, the space the other overload
        // takes.
        PopText(target.GetGlobalTransformWithCanvas().Origin, text, effect);
    }

    public void PopText(Vector2 position, string text, EffectType effect = EffectType.Physical)
    {
        _textPops[_index].Pop(position, text, effect);
        // Wraps around the array, so with three pops index 2 goes back to 0 and the oldest pop is
        // reused.
        _index = (_index + 1) % _textPops.Length;
    }
}
