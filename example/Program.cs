/*
 * The start. Plays the mod loader's part (adds the plug-in to a new GameObject, so Awake runs with
 * Config and Logger set) and the game's part (shows the survivor, spawns a body from BodyPrefab,
 * sets its input, ticks physics, activates skills, calls OnGUI) through the stand-ins in stubs/,
 * and prints what came back.
 */
using System;
using System.Linq;
using EntityStates;
using R2API;
using RoR2;
using RoR2.Projectile;
using Scrapjack;
using UnityEngine;
using Object = UnityEngine.Object;

// The loader: the config file lands in BepInEx/config under the working directory.
var plugin = new GameObject("BepInEx_Manager").AddComponent<ScrapjackPlugin>();
// AddComponent builds the plug-in and runs its Awake before returning. The stub's BaseUnityPlugin
// constructor has already made Config from the plug-in's GUID, so the path is set by this line.
Console.WriteLine("Config file: " + plugin.Config.ConfigFilePath);

// The selection screen.
string Text(string token) => LanguageAPI.Texts[token];
// Text reads the dictionary by indexer, so a token that was never registered throws here. The
// survivor is the one added last.
var survivor = ContentAddition.SurvivorDefs.Last();
var locator = survivor.bodyPrefab.GetComponent<SkillLocator>();
Console.WriteLine($"\n{Text(survivor.displayNameToken)}, {Text(survivor.bodyPrefab.GetComponent<CharacterBody>().subtitleNameToken)}");
Console.WriteLine(Text(survivor.descriptionToken));
Console.WriteLine($"Passive: {Text(locator.passiveSkill.skillNameToken)}: {Text(locator.passiveSkill.skillDescriptionToken)}");
foreach (var skill in new[] { locator.primary, locator.secondary, locator.utility, locator.special })
    Console.WriteLine($"{Text(skill.skillDef.skillNameToken)} (cooldown {skill.skillDef.baseRechargeInterval} s, stock {skill.skillDef.baseMaxStock}): {Text(skill.skillDef.skillDescriptionToken)}");
Console.WriteLine($"AI master {ScrapjackPlugin.MasterPrefab.name} spawns {ScrapjackPlugin.MasterPrefab.GetComponent<CharacterMaster>().bodyPrefab.name}");

// The game spawns the body and drives it.
var body = Object.Instantiate(ScrapjackPlugin.BodyPrefab);
// Instantiate has already run Awake on each copied component. Nothing else sends Start, so it is
// sent by hand, once, before any tick.
body.SendMessage("Start");
var jetpack = body.GetComponent<JetpackController>();
var motor = body.GetComponent<CharacterMotor>();
var input = body.GetComponent<InputBankTest>();
var skills = body.GetComponent<SkillLocator>();

// Each tick sends FixedUpdate to every component that has one, the state machines included. At the
// stub's fixedDeltaTime of 0.02 s, 25 ticks make the 0.5 s named in the labels below.
void Tick(int ticks)
{
    for (int i = 0; i < ticks; i++)
        body.SendMessage("FixedUpdate");
}
void Show(string when)
{
    var v = motor.velocity;
    // The puff count adds up over the whole run: it counts every matching effect spawned since the
    // start, not only those since the last call.
    Console.WriteLine($"{when}: fuel {jetpack.Fuel:F2}/{jetpack.MaxFuel}, vertical {v.y:F2}, horizontal {new Vector3(v.x, 0f, v.z).magnitude:F2}, " +
        $"jet puffs {EffectManager.Spawned.Count(e => e.prefab == Assets.JetPuff)}");
}
void Gauge(string when)
{
    // A dozen frames, so the gauge can fade in; the last frame's rectangles are printed.
    for (int frame = 0; frame < 12; frame++)
    {
        // Moving unscaledTime on by 1/60 s per frame advances anything timed on it; twelve frames
        // make 0.2 s.
        Time.unscaledTime += Time.unscaledDeltaTime;
        // Clearing before each OnGUI leaves only the last frame's rectangles to print.
        GUI.Drawn.Clear();
        body.SendMessage("OnGUI");
    }
    Console.WriteLine($"Gauge {when}: {GUI.Drawn.Count} rectangles" + string.Concat(GUI.Drawn.Select(d => $"\n  {d.rect} {d.color}")));
}
// Machines print in the order they were added to the body.
void States() => Console.WriteLine("  machines: " + string.Join(", ",
    body.GetComponents<EntityStateMachine>().Select(m => m.customName + " " + m.state.GetType().Name)));

Console.WriteLine("\n-- Jetpack");
Tick(5);
Show("On the ground");
Gauge("full and idle");
// The stub motor never changes grounding by itself, so the host lifts the body and gives it a fall
// speed before holding jump.
motor.isGrounded = false;
motor.velocity = new Vector3(0f, -20f, 0f);
input.jump.down = true;
input.moveVector = new Vector3(1f, 0f, 0f);
Tick(25);
Show("Jump held in the air for 0.5 s");
while (jetpack.Fuel > 0.8f) Tick(1);
Show("Tank low");
Gauge("when low");
while (jetpack.Fuel > 0f) Tick(1);
Show("Tank dry");
Gauge("when empty");
// A fresh downward speed, so the next print shows whether any thrust is left once the tank is dry.
motor.velocity = new Vector3(0f, -5f, 0f);
Tick(10);
Show("Jump still held, 0.2 s later (no thrust)");
input.jump.down = false;
Tick(30);
Show("Released for 0.6 s");
Tick(50);
Show("Released for 1.6 s");
// Landing happens only because the host sets isGrounded; nothing in the stubs sets it back to
// true.
motor.isGrounded = true;
Tick(50);
Show("Landed for 1 s");

Console.WriteLine("\n-- Skills");
input.moveVector = Vector3.zero;
motor.velocity = Vector3.zero;
States();
// The primary is requested on each of 20 ticks (0.4 s). The stub keeps no stock or cooldown, so
// whether a request is queued rests only on interrupt priority.
for (int i = 0; i < 20; i++)
{
    skills.primary.ExecuteIfReady();
    Tick(1);
}
Console.WriteLine($"Scrap Blaster held 0.4 s: {BulletAttack.Fired.Count} bullets; " + string.Join(", ",
    BulletAttack.Fired.Select(b => $"{b.muzzleName} {b.damage} dmg spread {b.maxSpread}")));
Tick(10);

// (0, -0.6, 0.8) is already unit length and points forward and down.
input.aimDirection = new Vector3(0f, -0.6f, 0.8f);
skills.secondary.ExecuteIfReady();
// ExecuteIfReady only queues the state, so one tick is needed. The machine enters the state and
// runs its OnEnter on its next FixedUpdate.
Tick(1);
var rocket = ProjectileManager.instance.Fired.Last();
Console.WriteLine($"Pocket Rocket aimed down on the ground: projectile {rocket.projectilePrefab.name}, {rocket.damage} dmg; " +
    $"velocity {motor.velocity}, grounded {motor.isGrounded}");
States();
Tick(25);

input.aimDirection = Vector3.forward;
// Jet Boost is run once with sideways input and once with none. The body is put back on the ground
// before each run.
foreach (var move in new[] { new Vector3(1f, 0f, 0f), Vector3.zero })
{
    motor.isGrounded = true;
    input.moveVector = move;
    skills.utility.ExecuteIfReady();
    Tick(1);
    // Last() throws if no blast or timed buff has been recorded by this point.
    var blast = BlastAttack.Fired.Last();
    var buff = body.GetComponent<CharacterBody>().timedBuffs.Last();
    Console.WriteLine($"Jet Boost, move input {move}: velocity {motor.velocity}, facing {body.GetComponent<CharacterDirection>().forward}; " +
        $"blast {blast.baseDamage} dmg radius {blast.radius} at {blast.position} ({blast.attackerFiltering}); {buff.buff.name} {buff.duration} s");
    States();
    Tick(20);
}

motor.velocity = new Vector3(0f, -10f, 0f);
// The fall speed is set just before, so the printed velocity shows what the special does to it.
skills.special.ExecuteIfReady();
Tick(1);
// False means the machine the primary names is running or has queued a state whose minimum
// priority is above the primary's.
Console.Write($"Overkill Cannon charging, velocity {motor.velocity}, primary taken: {skills.primary.ExecuteIfReady()};");
States();
while (!(body.GetComponents<EntityStateMachine>()[1].state is Scrapjack.States.FireOverkill)) Tick(1);
// The loop above ticks until the second machine, in the order added, runs FireOverkill. That
// state's OnEnter ran within the same tick.
var beam = BulletAttack.Fired.Last();
Console.WriteLine($"Overkill Cannon fired: {beam.damage} dmg radius {beam.radius} proc {beam.procCoefficient} range {beam.maxDistance}; " +
    $"velocity {motor.velocity}, camera recoil {string.Join(" ", body.GetComponent<CameraTargetParams>().recoil.Last())}");
States();
Tick(32);
States();
// Distinct lists each sound name once, however often it was played.
Console.WriteLine($"Effects {EffectManager.Spawned.Count}, sounds: {string.Join(", ", Util.PlayedSounds.Distinct())}");
