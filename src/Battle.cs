/*
 * Runs a real-time battle between the party and an enemy group through one shared node reached via
 * static members. Callers fill the rosters with PopulateParty and PopulateEnemies, then Start
 * plays an intro and sets Started. After that, each frame charges enemy stamina and, unless
 * Paused, starts the oldest queued action. Each action runs asynchronously while Paused is true,
 * so only one plays at a time, and slain enemies add their rewards. An emptied enemy list leads to
 * the victory sequence, and a party with no one alive leads to GameOver; both clear the shared
 * state.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PelroVex;

public partial class Battle : Control
{
  [Export] private TextPops _textPops;
  [Export] private MainPanel _mainPanel;

  /// <summary>
  /// The action now playing; while it is set, ProcessQueue starts nothing new, and ProcessAction
  /// sets it back to null after handing it to BattleAction.Release.
  /// </summary>
  private BattleAction _currentAction;


  /// <summary>
  /// Set in _Ready; the static methods that reach the panels or the intro go through it, so they
  /// need the node to be ready first.
  /// </summary>
  private static Battle _instance;
  /// <summary>
  /// Created in _Ready, so QueueAction fails before then; ProcessQueue always takes index 0, giving
  /// first-in, first-out order.
  /// </summary>
  private static List<BattleAction> _actionQueue;
  private static List<Entity> _party = new();
  private static List<Entity> _enemies = new();
  /// <summary>
  /// Snapshot of the enemies as populated; _enemies loses each slain enemy, so victory cleanup uses
  /// this list to remove every one from the world.
  /// </summary>
  private static List<Entity> _startEnemies = new();


  /// <summary>
  /// Reset in StartAsync, summed in ProcessDeath from each slain enemy and paid out in
  /// ProcessVictoryAsync.
  /// </summary>
  private static int _xpEarned;
  private static int _goldEarned;

  /// <summary>
  /// Paused stops queue processing but not enemy stamina; ProcessAction holds it true while an
  /// action plays.
  /// </summary>
  public static bool Paused { get; set; }
  public static bool Started { get; set; }

  public TextPops TextPops => _textPops;
  public static List<Entity> Party => _party;
  public static List<Entity> Enemies => _enemies;
  /// <summary>
  /// Searches the party first, then the enemies; returns null when no entity has the id.
  /// </summary>
  public static Entity GetEntityById(string id)
  {
    foreach (var entity in _party)
    {
      if (entity.Id == id) { return entity; }
    }
    foreach (var entity in _enemies)
    {
      if (entity.Id == id) { return entity; }
    }
    return null;
  }


  public override void _Ready()
  {
    _instance = this;
    _actionQueue = new();
  }

  public static void QueueAction(BattleAction action)
  {
    _actionQueue.Add(action);
  }

  /// <summary>
  /// Only members below index Data.PARTY_LIMIT join; the rest are hidden and marked out of battle,
  /// and order is kept so _party[i] matches Data.Party[i] later.
  /// </summary>
  public static void PopulateParty(List<Entity> party)
  {
    _party.Clear();
    for (var i = 0; i < party.Count; i++)
    {
      var member = party[i];
      var inBattle = i < Data.PARTY_LIMIT;
      member.InBattle = inBattle;
      member.Visible = inBattle;
      if (inBattle) { _party.Add(member); }
    }
    _instance._mainPanel.PopulateParty(_party);
  }

  /// <summary>
  /// Copies the given list into both rosters, so removals during battle leave the caller's list
  /// untouched.
  /// </summary>
  public static void PopulateEnemies(List<Entity> enemies)
  {
    _enemies.Clear();
    _startEnemies.Clear();
    _enemies.AddRange(enemies);
    _startEnemies.AddRange(enemies);
    _instance._mainPanel.PopulateEnemies(_enemies);
    foreach (var enemy in _enemies)
    {
      enemy.InBattle = true;
    }
  }

  public static void Start()
  {
    // Fire-and-forget: returns at once, and _Process stays idle until the intro sets Started at
    // its end.
    _instance.StartAsync();
  }
  private async void StartAsync()
  {
    _xpEarned = 0; _goldEarned = 0;
    await Utility.WaitForSeconds(0.5f);
    Music.StopStream();
    await Utility.WaitForSeconds(0.5f);
    // Needs at least one party member and one enemy, since both groups turn toward the other's
    // first entity.
    foreach (var enemy in _enemies)
    {
      enemy.Sprite.ClearOverride();
      Sounds.Play("gobalert.ogg");
      enemy.AnimateToward(_party[0].Position, "attack_draw");
      await Utility.WaitForSeconds(0.25f);
    }
    Show();
    Sounds.Play("shing.ogg");
    foreach (var member in _party)
    {
      // Party stamina starts from zero each battle.
      member.Stamina = 0;
      member.AnimateToward(_enemies[0].Position, "attack_draw");
    }
    await Utility.WaitForSeconds(0.25f);
    foreach (var member in _party)
    {
      member.AnimateToward(_enemies[0].Position, "attack_idle");
      await Utility.WaitForSeconds(0.05f);
    }
    foreach (var enemy in _enemies)
    {
      enemy.AnimateToward(_party[0].Position, "attack_idle");
      await Utility.WaitForSeconds(0.05f);
    }
    Music.PlayStream(Data.Start.BattleMusic, Data.Start.BattleMusicVolume);
    Started = true;
    Paused = false;
  }


  public override void _Process(double delta)
  {
    // Enemies are ticked even while Paused, so their stamina keeps charging during an action.
    if (!Started) { return; }
    ProcessEnemies((float)delta);
    if (Paused) { return; }
    ProcessQueue();
  }
  private void ProcessEnemies(float delta)
  {
    foreach (var enemy in _enemies)
    {
      enemy.UpdateStamina(delta);
      // QueueEnemyAction zeroes stamina and sets NextAttack; ProcessAction clears both after the
      // action runs.
      if (enemy.IsReady && !enemy.HasNextCommand)
      {
        QueueEnemyAction(enemy);
      }
    }
  }
  private void QueueEnemyAction(Entity enemy)
  {
    var action = BattleAction.Get();
    var targets = new List<Entity>();
    foreach (var member in _party)
    {
      if (member.IsAlive) { targets.Add(member); }
    }
    // With no living party member nothing is queued; ProcessQueue then ends the battle as a loss.
    if (targets.Count == 0) { return; }
    var target = targets[Utility.RandomRange(0, targets.Count - 1)];
    enemy.NextAttack = true;
    enemy.Stamina = 0;
    action.Actors.Add(enemy);
    action.Targets.Add(target);
    QueueAction(action);
  }
  private void ProcessQueue()
  {
    // The loss check runs on every unpaused frame, before the queue is looked at.
    var hasLivingPartyMember = false;
    for (var i = 0; i < _party.Count; i++)
    {
      if (_party[i].IsAlive) { hasLivingPartyMember = true; }
    }
    if (!hasLivingPartyMember) { GameOver(); return; }

    if (_currentAction != null) { return; }
    if (_actionQueue.Count == 0) { return; }

    _currentAction = _actionQueue[0];
    _actionQueue.RemoveAt(0);
    ProcessAction();
  }

  private async void GameOver()
  {
    Debug.Log("GameOver!");
    Paused = true;
    Music.StopStream();
    Started = false;
    _currentAction = null;
    _party.Clear();
    _enemies.Clear();
    _actionQueue.Clear();
    Hide();
    await Utility.WaitForSeconds(2);
    SelectOutlines.SetTarget(null);
    World.ClearMap();
    Title.Activate();
  }

  /// <summary>
  /// Not awaited by ProcessQueue; Paused stays true until the action and its deaths finish.
  /// </summary>
  private async void ProcessAction()
  {
    Paused = true;
    if (_currentAction.ActionType == BattleAction.Type.Ability)
    {
      await ProcessAbility();
    }
    else
    {
      await ProcessAttack();
    }
    // Every actor is reset, dead or not, so a spent command never lingers.
    foreach (var actor in _currentAction.Actors)
    {
      actor.Stamina = 0;
      actor.NextAbility = null;
      actor.NextAttack = false;
    }
    BattleAction.Release(_currentAction);
    _currentAction = null;
    // Victory leaves Paused true, so no queued action runs during the rewards.
    if (_enemies.Count == 0)
    {
      ProcessVictoryAsync();
      return;
    }
    Paused = false;
  }

  private async void ProcessVictoryAsync()
  {
    foreach (var member in _party)
    {
      member.AnimateToward(new Vector2(member.Position.X, member.Position.Y + 1), "face");
    }
    // Gold and experience are added once, here; every hero gets the experience.
    Data.Gold += _goldEarned;
    foreach (var member in _party)
    {
      member.GetCharacter().Xp += _xpEarned;
    }

    SelectOutlines.SetTarget(null);
    _mainPanel.Clear();
    InfoPanel.Populate($"{_xpEarned} experience earned!");
    await Utility.WaitForSeconds(1);
    InfoPanel.Populate(String.Empty);
    await Utility.WaitForSeconds(0.25f);
    InfoPanel.Populate($"{_goldEarned} gold earned!");
    await Utility.WaitForSeconds(1);
    InfoPanel.Populate(String.Empty);
    await Utility.WaitForSeconds(0.25f);
    World.ResumeMusic();
    Hide();
    Started = false;
    _currentAction = null;
    _actionQueue.Clear();

    // _startEnemies is used because slain enemies were already removed from _enemies.
    for (var i = 0; i < _startEnemies.Count; i++)
    {
      World.RemoveEntity(_startEnemies[i]);
    }
    _startEnemies.Clear();
    _enemies.Clear();

    var routines = new List<Task>();
    // Starts at 1: the leader stays put while the others run toward points above and below it, and
    // the camera moves in parallel.
    for (var i = 1; i < World.Party.Count; i++)
    {
      var member = World.Party[i];
      routines.Add(member.RunToPosition(_party[0].Position + Vector2.Up, _party[0].Position + Vector2.Down, 20));
    }
    routines.Add(World.LerpCameraAsync(_party[0].Position));
    await Task.WhenAll(routines);

    // Fallen heroes come back with 1 HP; their stats are copied to Data.Party by the same index.
    for (var i = 0; i < _party.Count; i++)
    {
      var chr = _party[i].GetCharacter();
      if (!_party[i].IsAlive) { chr.Hp = 1; }
      _party[i].InBattle = false;
      Data.Party[i].Hp = chr.Hp;
      Data.Party[i].Mp = chr.Mp;
      Data.Party[i].Xp = chr.Xp;
    }

    for (var i = 0; i < World.Party.Count; i++)
    {
      var member = World.Party[i];
      member.Show();
      if (i == 0)
      {
        member.Controlled = true;
        member.Positions.Clear();
      }
      else
      {
        member.FollowTarget = World.Party[0];
        // Followers trail the leader by 24 places per position: the second at 24, the third at 48.
        member.FollowIndex = 24 * i;
      }
    }
  }

  private async Task ProcessAttack()
  {
    var target = _currentAction.Targets[0];
    var targetChr = target.GetCharacter();
    var actorEntity = _currentAction.Actors[0];
    // An attacker killed while its attack waited in the queue does not strike.
    if (target.IsDead || actorEntity.IsDead) { return; }
    var actor = actorEntity.GetCharacter();
    // Defense takes its share off the attack: Attack 30 against DefensePercent 0.25 gives
    // floor(22.5) = 22; a crit doubles the sum with the bonus.
    var attackValue = Mathf.FloorToInt(actor.Attack * (1 - targetChr.DefensePercent));
    var targetEvasion = targetChr.RollEvasion();
    var actorHit = actor.RollHit();
    // A tie between hit and evasion rolls counts as a hit.
    var didHit = actorHit >= targetEvasion;
    var isCrit = didHit && actor.RollCrit();
    // The bonus is rolled even on a miss, but damage is only applied when didHit.
    var bonus = actor.RollExtraDamage();
    var totalDamage = (attackValue + bonus) * (isCrit ? 2 : 1);

    var origin = actorEntity.Position;
    var afterHitNormal = (actorEntity.Position - target.Position).Normalized();
    // afterHitNormal points from the target toward the attacker, so the attacker stops 24 units
    // short on its own side.
    var destination = target.Position + (afterHitNormal * 24);
    var speed = isCrit ? 20 : 10;
    var animation = isCrit ? "attack_jump" : "run";

    actorEntity.AnimateToward(target.Position, animation);
    await actorEntity.MoveToPosition(destination, speed);

    actorEntity.AnimateToward(target.Position, isCrit ? "crit" : "attack");
    if (didHit)
    {
      Sounds.Play(isCrit ? actor.CritSound : actor.AttackSound);
      target.AnimateCurrentDirection("hurt");
    }
    else
    {
      Sounds.Play("swoosh.ogg");
    }

    // Crits hold the pose for 1 second, normal attacks for 0.4.
    await Utility.WaitForSeconds(isCrit ? 1 : 0.4f);
    if (didHit)
    {
      _textPops.PopText(target, $"{totalDamage}", EffectType.Physical);
      targetChr.ReduceHp(totalDamage);
      await Utility.WaitForSeconds(0.1f);
      // A slain target keeps its hurt pose until ProcessDeath handles it.
      if (!target.IsDead) { target.AnimateToward(actorEntity.Position, "attack_idle"); }
    }
    else
    {
      _textPops.PopText(target, "Miss", EffectType.Physical);
    }

    actorEntity.AnimateToward(target.Position, "attack_jump");
    await actorEntity.MoveToPosition(origin, 20);
    actorEntity.AnimateToward(target.Position, "attack_jump_land");
    await Utility.WaitForSeconds(0.1f);
    actorEntity.AnimateToward(target.Position, "attack_idle");
    await ProcessDeath(target);
  }

  /// <summary>
  /// Enemies fade, leave the roster and add their Xp and Gold; fallen heroes stay in _party with a
  /// dead pose, which the loss check in ProcessQueue depends on.
  /// </summary>
  private async Task ProcessDeath(Entity target)
  {
    if (!target.IsDead) { return; }
    if (_enemies.Contains(target))
    {
      await Utility.WaitForSeconds(0.5f);
      Sounds.Play("kill.ogg");
      await target.DeathFade();
      _enemies.Remove(target);
      _xpEarned += target.GetCharacter().Xp;
      _goldEarned += target.GetCharacter().Gold;
    }
    else
    {
      target.Stamina = 0;
      target.AnimateCurrentDirection("dead");
    }
  }

  private async Task ProcessAbility()
  {
    // A tech whose user fell while it waited in the queue is not cast.
    if (_currentAction.Actors.Exists(actor => actor.IsDead)) { return; }
    var effect = _currentAction.Ability.Effect;
    Sounds.Play("cast.ogg");
    foreach (var actor in _currentAction.Actors)
    {
      actor.AnimateCurrentDirection("spell_cast");
    }
    await Utility.WaitForSeconds(1);
    // The users' magic power adds up, as in a combined tech.
    var magicPower = 0;
    foreach (var actor in _currentAction.Actors)
    {
      magicPower += actor.GetCharacter().MagicPower;
    }
    foreach (var target in _currentAction.Targets)
    {
      if (!target.IsDead)
      {
        // Healing restores the full amount up to MaxHp; other effects lose the target's share of
        // magic defense, as Attack loses its share of defense.
        var targetChr = target.GetCharacter();
        var healing = effect == EffectType.Healing;
        // Floor is applied to the whole product, after the magic defense share is taken.
        int amount = Mathf.FloorToInt(magicPower * Character.DAMAGE_MULT * (healing ? 1 : 1 - targetChr.MagicDefense / Character.MAX_STAT));
        _textPops.PopText(target, $"{amount}", effect);
        if (healing) { targetChr.Hp = Mathf.Min(targetChr.Hp + amount, targetChr.MaxHp); }
        else { targetChr.ReduceHp(amount); }
      }
    }
    if (effect == EffectType.Healing)
    {
      Sounds.Play("cure.ogg");
    }
    await Utility.WaitForSeconds(1);
    foreach (var actor in _currentAction.Actors)
    {
      actor.AnimateCurrentDirection("attack_idle");
    }
    // Deaths are handled one target at a time, after the effect pause, so each fade finishes
    // before the next starts.
    foreach (var target in _currentAction.Targets)
    {
      await ProcessDeath(target);
    }
  }
}
