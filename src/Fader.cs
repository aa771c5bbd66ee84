/*
 * Drives a full-screen black overlay whose alpha is eased between opaque and transparent, reached
 * through static methods that use the single instance stored in _Ready, so _Ready must run before
 * any of them is called. A fade routine sets the start and target alpha, resets progress, and
 * turns on per-frame processing. _Process then advances the progress until it reaches 1 and
 * switches itself off. The awaiting side only polls that shared progress.
 */
using Godot;
using System;
using System.Threading.Tasks;

namespace PelroVex;

public partial class Fader : ColorRect
{
    #region fields

    private static Fader _instance;

    private Color _color;
    private float _lerpSpeed;
    private float _lerpPercent;
    private float _startAlpha;
    private float _targetAlpha;

    #endregion

    #region Godot methods

    public override void _Ready()
    {
        _color = new Color(0, 0, 0, 1);
        _startAlpha = 1;
        _targetAlpha = 1;
        _instance = this;
        SetProcess(false);
    }

    public override void _Process(double delta)
    {
        UpdateLerping(delta);
    }

    #endregion

    #region update methods

    private void UpdateLerping(double delta)
    {
        // Progress grows by delta times speed, so the default speed of 2 completes a fade in about
        // 0.5 seconds; clamping makes it land exactly on 1.
        _lerpPercent = Mathf.Clamp(_lerpPercent + (float)delta * _lerpSpeed, 0, 1);
        var alpha = Mathf.Lerp(_startAlpha, _targetAlpha, _lerpPercent);
        SetAlpha(alpha);

        // The exact comparison works because the clamp above returns exactly 1 at the end.
        if (_lerpPercent == 1)
            SetProcess(false);
        if (alpha <= 0)
            Hide();
    }

    #endregion

    public static void ShowImmediate()
    {
        _instance._startAlpha = 1;
        _instance._targetAlpha = 1;
        // Marking progress complete lets any awaiting routine's loop exit.
        _instance._lerpPercent = 1;
        _instance.SetAlpha(1);
        _instance.Show();
    }

    public static void HideImmediate()
    {
        _instance._startAlpha = 0;
        _instance._targetAlpha = 0;
        _instance._lerpPercent = 1;
        _instance.SetAlpha(0);
        _instance.Hide();
    }

    public static void FadeIn(float lerpSpeed = 2)
    {
        // The returned task is discarded, so the caller continues at once while the fade runs on.
        _instance.FadeInRoutine(lerpSpeed);
    }

    public static void FadeOut(float lerpSpeed = 2)
    {
        _instance.FadeOutRoutine(lerpSpeed);
    }

    public static async Task FadeInAsync(float lerpSpeed = 2)
    {
        await _instance.FadeInRoutine(lerpSpeed);
    }

    public static async Task FadeOutAsync(float lerpSpeed = 2)
    {
        await _instance.FadeOutRoutine(lerpSpeed);
    }

    #region coroutines

    public async Task FadeInRoutine(float lerpSpeed = 2)
    {
        _startAlpha = 0;
        _targetAlpha = 1;
        _lerpPercent = 0;
        // The lower bound of 0.1 keeps a zero or negative speed from stalling the fade forever.
        _lerpSpeed = Mathf.Clamp(lerpSpeed, .1f, 100);

        SetAlpha(_startAlpha);
        SetProcess(true);
        Show();

        // Returns once _Process has pushed progress to 1, checking every 0.025 seconds.
        while (_lerpPercent < 1)
        {
            await Utility.WaitForSeconds(0.025);
        }
    }

    public async Task FadeOutRoutine(float lerpSpeed = 2)
    {
        _startAlpha = 1;
        _targetAlpha = 0;
        _lerpPercent = 0;
        _lerpSpeed = Mathf.Clamp(lerpSpeed, .1f, 100);

        SetAlpha(_startAlpha);
        SetProcess(true);
        Show();

        while (_lerpPercent < 1)
        {
            await Utility.WaitForSeconds(0.025);
        }
    }

    #endregion

    #region accesssor

    private void SetAlpha(float alpha)
    {
        _color.A = alpha;
        Color = _color;
    }

    #endregion
}
