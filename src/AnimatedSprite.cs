/*
 * Shows one cell of a grid sprite sheet by moving the Sprite2D region over it, and steps through
 * frame lists to animate it. Populate loads the animations of one group from Data and sets the
 * cell size and column count. SetAnimation picks one of those animations, resets the frame index
 * and shows its first frame. Every _Process call then advances the frame once the wall-clock
 * cooldown has passed.
 */
using Godot;
using System.Collections.Generic;

namespace PelroVex
{
    public partial class AnimatedSprite : Sprite2D
    {
        // No frame is set yet, so the first SetFrame, even of frame 0, sets the region.
        int _frame = -1;
        Dictionary<string, Anim> _animations = new();
        int _animFrame;
        int _frameWidth = 64;
        int _frameHeight = 64;
        int _framesPerRow = 16;
        int[] _currentAnimation;
        bool _loop;
        bool _override;
        double _nextFrameTime;
        double _animCooldown = 0.1;
        Rect2 _regionRect;
        Vector2 _regionRectPosition;
        Anim _currentAnim;

        public void ClearOverride()
        {
            _override = false;
        }

        public override void _Ready()
        {
            RegionEnabled = true;
            // Uses the default 64x64 cell until Populate sets the group's real size.
            _regionRect.Size = new Vector2(_frameWidth, _frameHeight);
        }

        public void Populate(string groupId)
        {
            if (string.IsNullOrEmpty(groupId) || !Data.AnimGroups.ContainsKey(groupId))
            {
                groupId = Anim.DEFAULT_GROUP;
            }

            // Checked again because the default group may also be missing; the cell size and
            // column count then stay as they were.
            if (Data.AnimGroups.ContainsKey(groupId))
            {
                var group = Data.AnimGroups[groupId];
                _frameWidth = group.Width;
                _frameHeight = group.Height;
                _framesPerRow = group.Columns;
                _regionRect.Size = new Vector2(_frameWidth, _frameHeight);
            }
            _animations.Clear();
            foreach (var pair in Data.Animations)
            {
                if (pair.Value.Group != groupId)
                {
                    continue;
                }
                var newAnim = pair.Value;
                // A framerate of 10 gives 0.1 seconds per frame; zero or negative gives 0, so the
                // frame advances on every _Process call.
                newAnim.FrameInterval = (newAnim.Framerate <= 0) ? 0 : (1.0 / newAnim.Framerate);
                _animations.Add(pair.Value.Id, newAnim);
            }
        }

        public override void _Process(double _delta)
        {
            UpdateAnimation();
        }

        void UpdateAnimation()
        {
            if (_currentAnimation == null || _currentAnimation.Length == 0)
            {
                return;
            }
            var time = Time.GetUnixTimeFromSystem();
            if (time < _nextFrameTime)
            {
                return;
            }
            // Scheduled from the current time rather than the previous deadline, so a late update
            // does not cause frames to be skipped to catch up.
            _nextFrameTime = time + _animCooldown;
            // With 4 frames at index 3, looping wraps to 0; non-looping stays at 3, and SetFrame
            // then returns early because the frame is unchanged.
            _animFrame = _loop ? (_animFrame + 1) % _currentAnimation.Length : Mathf.Min(_animFrame + 1, _currentAnimation.Length -1);
            SetFrame(_currentAnimation[_animFrame]);
        }

        public void SetAnimation(string name, bool over = false)
        {
            // While the lock is held, every request is ignored until ClearOverride is called.
            if (_override)
            {
                return;
            }
            // The lock is stored before the name checks, so it also takes effect when the name is
            // unknown or already playing.
            _override = over;
            if (!_animations.ContainsKey(name))
            {
                return;
            }
            // Asking for the animation that is already playing does not restart it.
            if (_currentAnim.Id == name)
            {
                return;
            }
            _currentAnim = _animations[name];
            _loop = _currentAnim.Loop;
            _animCooldown = _currentAnim.FrameInterval;
            SetAnimationFrames(_currentAnim.Frames);
        }

        void SetAnimationFrames(int[] anim)
        {
            // Compares array references, not contents.
            if (_currentAnimation == anim)
            {
                return;
            }
            _animFrame = 0;
            // A zero deadline means the next UpdateAnimation advances at once to index 1.
            _nextFrameTime = 0.0;
            _currentAnimation = anim;

            if (_currentAnimation == null || _currentAnimation.Length == 0)
            {
                return;
            }

            SetFrame(_currentAnimation[_animFrame]);
        }

        void SetFrame(int frame)
        {
            if (_frame == frame)
            {
                return;
            }
            _frame = frame;
            // With frame 18, 16 frames per row and 64x64 cells, X = 2*64 = 128 and Y = 1*64 = 64.
            _regionRectPosition.X = (_frame % _framesPerRow) * _frameWidth;
            // frame / _framesPerRow is already integer division, so the floor does not change the
            // row.
            _regionRectPosition.Y = Mathf.FloorToInt(frame / _framesPerRow) * _frameHeight;
            _regionRect.Position = _regionRectPosition;
            RegionRect = _regionRect;
        }
    }
}
