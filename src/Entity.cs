/*
 * Drives one actor on a 2D map: the player character, a follower that trails a leader, an NPC, an
 * invisible trigger zone or a party spot, depending on what Populate reads from the map node. Each
 * physics frame runs scripted lerp movement, input-driven movement with collision probes, button
 * handling and follow-the-leader trailing, in that order. A controlled entity records its path in
 * Positions, and followers read it from FollowTarget at their FollowIndex. The shared _rect is
 * moved to a probe position before each World.GetEntObs query and set back onto Position after a
 * move. Battle readiness comes from Stamina, which UpdateStamina fills.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PelroVex
{
    public partial class Entity : Node2D
    {
        /// <summary>
        /// Speeds are in units per second, because UpdateMovement multiplies them by delta; at 56
        /// and 60 frames per second a walk step is about 0.93 units.
        /// </summary>
        [Export] private float _walkSpeed = 56.0f;
        [Export] private float _runSpeed = 112.0f;

        /// <summary>
        /// ENT_WIDTH and ENT_HEIGHT are offsets from the entity's position to its edges for wall
        /// probes; INTERACT_OFFSET is how far ahead of the facing direction the interaction
        /// rectangle is placed.
        /// </summary>
        private const int ENT_WIDTH = 6;
        private const int ENT_HEIGHT = 4;
        private const int INTERACT_OFFSET = 8;

        [Export] private AnimatedSprite _sprite;
        private bool _lerping = false;
        private bool _dashing = false;
        private bool _faceOnInteract = true;
        private float _lerpSpeed = 0.0f;
        private float _lerpPercent = 0.0f;
        private string _animDirection;
        private Vector2 _lerpTarget;
        private Vector2 _lerpOrigin;
        /// <summary>
        /// Both sides use ENT_WIDTH, giving a 12 by 12 box; Trigger entities replace its size with
        /// their map region in Populate.
        /// </summary>
        private Rect2 _rect = new Rect2(Vector2.Zero, new Vector2(ENT_WIDTH*2, ENT_WIDTH*2));

        public bool Controlled { get; set; } = false;
        public int FollowIndex { get; set; } = 0;
        public Entity FollowTarget { get; set; } = null;
        public float Stamina { get; set; } = 0.0f;
        public const float MAX_STAMINA = 10.0f;

        public string CharacterName => _character.Name;
        public string Id => _character != null ? _character.Id : string.Empty;
        /// <summary>
        /// Readiness needs Stamina exactly equal to MAX_STAMINA, which works because UpdateStamina
        /// clamps to that value.
        /// </summary>
        public bool IsReady => IsAlive && Stamina == MAX_STAMINA;
        public bool HasNextCommand => IsReady && (NextAttack || NextAbility != null);
        public bool IsDead => _character.Hp <= 0;
        public bool IsAlive => _character.Hp > 0;
        public bool IsFollower => FollowTarget != null;
        public AnimatedSprite Sprite => _sprite;

        private Character _character = new Character();
        /// <summary>
        /// Newest position first, capped at 100 entries by UpdatePositionTracking.
        /// </summary>
        public List<Vector2> Positions = new List<Vector2>();

        public bool InBattle { get; set; } = false;
        public bool NextAttack { get; set; } = false;
        public Ability NextAbility { get; set; } = null;
        public List<Ability> Abilities { get; private set; } = null;

        public NodeProps Props = new NodeProps();

        public Character GetCharacter()
        {
            return _character;
        }

        public bool Intersects(Rect2 rect)
        {
            return _rect.Intersects(rect, false);
        }

        /// <summary>
        /// Fill rate is BaseSpeed times 0.65 per second: with BaseSpeed 4 that is 2.6 per second,
        /// so an empty bar fills in about 3.8 seconds; nothing accrues while the battle is paused.
        /// </summary>
        public void UpdateStamina(float delta)
        {
            if (Stamina >= MAX_STAMINA)
                return;

            if (Battle.Paused)
                return;
            
            Stamina = Mathf.Clamp(Stamina + delta * _character.BaseSpeed * 0.65f, 0, MAX_STAMINA);
        }

        /// <summary>
        /// Lerping runs first, and UpdateMovement and UpdateFollow both return while a lerp is
        /// active, so scripted moves override input and following.
        /// </summary>
        public override void _PhysicsProcess(double delta)
        {
            float deltaFloat = (float)delta;
            UpdateLerping(deltaFloat);
            UpdateMovement(deltaFloat);
            UpdateInteract();
            UpdateFollow();
        }

        private void UpdateInteract()
        {
            // Each check returns after acting, so only the first pressed button in this order is
            // handled in a frame.
            if (!Controlled || World.Paused)
                return;

            if( Gamepad.QuicksavePressed() ) { 
                World.SaveGame();
                return;
            }

            if( Gamepad.QuickloadPressed() ) {
                World.LoadGame(Data.SaveIndex);
                return;
            }

            if (Gamepad.PressedX())
            {
                MainMenu.Open();
                return;
            }

            if (Gamepad.PressedA())
            {
                InteractPressed();
                return;
            }

			if (Gamepad.PressedSelect()) {
				EscapeMenu.Open();
            }
        }

        /// <summary>
        /// The probe box's top-left corner is placed INTERACT_OFFSET units in the last facing
        /// direction; an unset direction leaves it at Position. Passing false means only entities
        /// that are not touch-triggered respond to the button.
        /// </summary>
        private void InteractPressed()
        {
            Vector2 position = Position;
            switch (_animDirection)
            {
                case "up": position.Y -= INTERACT_OFFSET; break;
                case "down": position.Y += INTERACT_OFFSET; break;
                case "left": position.X -= INTERACT_OFFSET; break;
                case "right": position.X += INTERACT_OFFSET; break;
            }

            _rect.Position = position;
            Entity entObs = World.GetEntObs(this, _rect);
            if (entObs == null)
                return;

            entObs.TriggerEntity(false);
        }       

        /// <summary>
        /// Input movement is skipped in battle, during a scripted lerp and for followers, which
        /// UpdateFollow moves instead.
        /// </summary>
        private void UpdateMovement(float delta)
        {
            if (InBattle || _lerping || FollowTarget != null)
                return;

            Vector2 axis = GetInputAxis();
            if (axis == Vector2.Zero)
            {
                AnimateCurrentDirection("face");
                return;
            }

            float speed = _dashing ? _runSpeed : _walkSpeed;
            Vector2 movement = axis * delta * speed;

            // Probe points sit ENT_WIDTH or ENT_HEIGHT units ahead on the moving axis, at the
            // entity's edges, so a wall touching either corner blocks the step. Zero movement
            // counts as positive and probes the right or lower side.
            Vector2 xPos = Position + new Vector2(movement.X + (movement.X < 0 ? -ENT_WIDTH : ENT_WIDTH), -ENT_HEIGHT);
            Vector2 xPos2 = Position + new Vector2(movement.X + (movement.X < 0 ? -ENT_WIDTH : ENT_WIDTH), ENT_HEIGHT);
            Vector2 yPos = Position + new Vector2(-ENT_WIDTH, movement.Y + (movement.Y < 0 ? -ENT_HEIGHT : ENT_HEIGHT));
            Vector2 yPos2 = Position + new Vector2(ENT_WIDTH, movement.Y + (movement.Y < 0 ? -ENT_HEIGHT : ENT_HEIGHT));

            AnimateToward(Position + movement, _dashing ? "run" : "walk");
            // Only a controlled entity checks for other entities; for others ent stays null and
            // only walls block them.
            _rect.Position = new Vector2(xPos.X, Position.Y);

            Entity ent = Controlled ? World.GetEntObs(this, _rect) : null;
            
            if (World.GetObs(xPos) || World.GetObs(xPos2) || ent != null)
            {
                movement.X = 0;
            }

            // A touched entity or zone whose trigger fires ends this frame's move before the Y
            // check, so no position change is applied.
            if (CheckEntityInteraction(ent))
                return;

            // Y is tested separately from X, so a blocked horizontal step still lets the vertical
            // part through and the entity slides along walls.
            _rect.Position = new Vector2(Position.X, yPos.Y);
            Entity ent2 = Controlled ? World.GetEntObs(this, _rect) : null;
            if (World.GetObs(yPos) || World.GetObs(yPos2) || ent2 != null)
            {
                movement.Y = 0;
            }

            if (CheckEntityInteraction(ent2))
                return;

            Position += movement;
            _rect.Position = Position;

            UpdatePositionTracking();
            
            if (Controlled){
                World.UpdateCamera(Position);
            }
        }

        /// <summary>
        /// Dispatches on the touched entity's type; a true result tells UpdateMovement to stop the
        /// frame's move.
        /// </summary>
        private bool CheckEntityInteraction(Entity entity)
        {
            if (entity == null)
                return false;

            switch (entity.Props.Type)
            {
                case "Entity": return entity.TriggerEntity(true);
                case "Trigger": return entity.TriggerZone();
                default: return false;
            }
        }

        /// <summary>
        /// A battle id takes precedence: such an entity starts its battle and never runs its
        /// script.
        /// </summary>
        public bool TriggerEntity(bool isTouch)
        {
            if (!string.IsNullOrEmpty(Props.BattleId))
                return World.BattleTriggered(Props.BattleId);

            return TryExecuteActions(isTouch);
        }

        /// <summary>
        /// Touch scripts run only from walking into the entity and other scripts only from the A
        /// button, because isTouch must match Props.OnTouch. The script is chosen with Data.Keys.
        /// </summary>
        private bool TryExecuteActions(bool isTouch)
        {
            if (isTouch != Props.OnTouch)
                return false;

            Script script = Props.GetScript(Data.Keys);
            if (script == null || !script.CanExecute())
                return false;

            // The NPC faces the player before its script runs. ClearOverride first drops any forced
            // animation that SetAnimation with over set would otherwise keep playing.
            if (_faceOnInteract && World.Player != null)
            {
                _sprite.ClearOverride();
                AnimateToward(World.Player.Position, "face");
            }
                
            script.Execute(this);
            return true;
        }

        public bool TriggerBattle()
        {
            return !string.IsNullOrEmpty(Props.BattleId) && World.BattleTriggered(Props.BattleId);
        }

        /// <summary>
        /// Every Action, known or not, returns true, so touching any trigger zone stops the move;
        /// MapSwitch starts the switch without awaiting it.
        /// </summary>
        public bool TriggerZone()
        {
            switch (Props.Action)
            {
                case "MapSwitch":
                    Textbox.ForceClose();
                    World.MapSwitchAsync(Props.Value, new Vector2(Props.X, Props.Y));
                    return true;
            }

            return true;
        }

        /// <summary>
        /// Puts the entity back into its map animation with override once its script has finished.
        /// </summary>
        public void ActionCompleted()
        {
            if (_faceOnInteract && !string.IsNullOrEmpty(Props.Anim))
                SetAnimation(Props.Anim, true);
        }

        /// <summary>
        /// Halves the gap to the leader's recorded position each frame. From 4 units away: 2 (run),
        /// 1 (run), 0.5 (walk, not snapped since it is not below 0.5), 0.25 (walk, snapped to the
        /// target), then the next frame faces. When the leader's current Y equals the target's Y,
        /// the target is raised by 0.1.
        /// </summary>
        private void UpdateFollow()
        {
            if (_lerping || FollowTarget == null)
                return;

            if (FollowTarget.Positions.Count <= FollowIndex)
                return;

            Vector2 target = FollowTarget.Positions[FollowIndex];
            if (FollowTarget.Position.Y == target.Y)
            {
                target.Y -= 0.1f;
            }
            Position = Position.Lerp(target, 0.5f);

            if (Position == target)
            {
                AnimateCurrentDirection("face");
            }
            else
            {
                AnimateToward(target, Position.DistanceTo(target) >= 1.0f ? "run" : "walk");
            }
            
            if (Position.DistanceTo(target) < 0.5f)
                Position = target;

            _rect.Position = Position;
        }

        /// <summary>
        /// Only positions that differ from the newest entry are recorded, so standing still adds
        /// nothing; with the cap at 100, a FollowIndex of 100 or more never finds a target.
        /// </summary>
        private void UpdatePositionTracking()
        {
            if (Positions.Count == 0)
            {
                Positions.Add(Position);
                return;
            }

            if (Position == Positions[0])
                return;

            Positions.Insert(0, Position);
            if (Positions.Count > 100)
            {
                Positions.RemoveAt(100);
            }
        }

        /// <summary>
        /// Sets _dashing as a side effect while B is held; uncontrolled or paused entities get a
        /// zero axis and just face their current direction.
        /// </summary>
        private Vector2 GetInputAxis()
        {
            if (Controlled && !World.Paused)
            {
                _dashing = Gamepad.HeldB();
                return Gamepad.GetDpadAxis();
            }

            return Vector2.Zero;
        }

        /// <summary>
        /// Props are loaded from the map node first, since the type switch depends on them.
        /// Triggers keep the node's top-left position and region size; party spots and entities are
        /// centred on the node. Other types only receive props.
        /// </summary>
        public void Populate(Node2D node)
        {
            Props.Populate(node);

            switch (Props.Type)
            {
                case "Trigger":
                    Hide();
                    Rect2 region = Utility.GetNode2DRect(node);
                    _rect.Size = region.Size;
                    Position = node.Position;
                    _rect.Position = Position;
                    break;
                case "PartySpot":
                    Hide();
                    Position = Utility.GetNode2DCenter(node);
                    break;
                case "Entity":
                    Character character = Props.GetCharacter();
                    if (character != null)
                    {
                        Populate(character);
                    }

                    SetAnimation(Props.Anim, true);
                    Position = Utility.GetNode2DCenter(node);
                    _rect.Position = Position;
                    break;
            }

        }

        /// <summary>
        /// The character data is copied into this entity's own instance, but Abilities is assigned
        /// the source list reference, so both share the same list.
        /// </summary>
        public void Populate(Character character)
        {
            _character.Copy(character);
            Abilities = character.Abilities;
            PopulateSprite();
        }

        /// <summary>
        /// With no sprite name or no matching texture, the current texture and animations stay as
        /// they are.
        /// </summary>
        private void PopulateSprite()
        {
            if (string.IsNullOrEmpty(_character.Sprite))
                return;

            Texture2D texture = Data.TryGetSprite(_character.Sprite);
            if (texture == null)
                return;

            SetTexture(texture);
            _sprite.Populate(_character.AnimGroup);
        }

        public void SetTexture(Texture2D texture)
        {
            if (texture == null)
                return;

            _sprite.Texture = texture;
        }

        /// <summary>
        /// Linear interpolation from the fixed origin; the percent is clamped to 1, which is what
        /// MoveToPosition waits for.
        /// </summary>
        private void UpdateLerping(float delta)
        {
            if (!_lerping)
                return;

            _lerpPercent = Mathf.Clamp(_lerpPercent + delta * _lerpSpeed, 0, 1);
            Position = _lerpOrigin.Lerp(_lerpTarget, _lerpPercent);
        }

        /// <summary>
        /// Alpha drops 0.1 per step of about 33 ms, so the fade takes roughly ten steps; green and
        /// blue fall half as fast, tinting toward red as it fades.
        /// </summary>
        public async Task DeathFade()
        {
            Color color = new Color(1, 1, 1, 1);
            while (color.A > 0)
            {
                color.A -= 0.1f;
                color.G -= 0.05f;
                color.B -= 0.05f;
                Modulate = color;

                await Utility.WaitForSeconds(0.033);
            }
        }

        /// <summary>
        /// Ignored when there is no sprite or name; over is passed on to the sprite as the forcing
        /// flag that ClearOverride later drops.
        /// </summary>
        public void SetAnimation(string anim, bool over = false)
        {
            if (_sprite == null || string.IsNullOrEmpty(anim))
                return;

            _sprite.SetAnimation(anim, over);
        }

        /// <summary>
        /// The computed direction is stored so AnimateCurrentDirection and InteractPressed reuse
        /// the last facing.
        /// </summary>
        public void AnimateToward(Vector2 target, string anim, bool inverse = false)
        {
            _animDirection = Anim.GetTargetDirStr(Position, target, inverse);
            anim = Anim.GetDirAnim(anim, _animDirection);
            SetAnimation(anim);
        }

        /// <summary>
        /// Falls back to facing down when no direction has been set yet.
        /// </summary>
        public void AnimateCurrentDirection(string anim)
        {
            if (string.IsNullOrEmpty(_animDirection))
                _animDirection = "down";

            anim = Anim.GetDirAnim(anim, _animDirection);
            SetAnimation(anim);
        }

        /// <summary>
        /// The rate is chosen so the move takes distance times 0.1 divided by lerpSpeed seconds:
        /// 100 units at speed 10 take 1 second. The loop polls every 0.1 seconds, so the task can
        /// finish up to that long after arrival. A zero distance gives an infinite rate, clamped to
        /// 1 on the next frame.
        /// </summary>
        public async Task MoveToPosition(Vector2 target, float lerpSpeed = 10.0f)
        {
            float distance = Position.DistanceTo(target);
            _lerping = true;
            _lerpSpeed = lerpSpeed / (distance * 0.1f);
            _lerpPercent = 0.0f;
            _lerpTarget = target;
            _lerpOrigin = Position;

            while (_lerpPercent < 1)
            {
                await Utility.WaitForSeconds(0.1);
            }

            _lerping = false;
            Position = target;
            _rect.Position = Position;
        }

        /// <summary>
        /// Runs to the target, then faces faceToward once the move has completed.
        /// </summary>
        public async Task RunToPosition(Vector2 target, Vector2 faceToward, float speed = 10f)
        {
            AnimateToward(target, "run");
            await MoveToPosition(target, speed);
            AnimateToward(faceToward, "face");
        }
    }
}
