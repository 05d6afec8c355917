using System;
using System.IO;
using System.Linq;
using BepInEx;
using EntityStates;
using RoR2;
using RoR2.Projectile;
using Scrapjack;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The plug-in and the stand-ins keep static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Scrapjack.Tests
{
    /// <summary>
    /// Plays the loader and the game for one test: a fresh config folder, the plug-in added as a
    /// component, a body spawned from BodyPrefab and driven over fixed ticks.
    /// </summary>
    public abstract class Game
    {
        protected readonly string ConfigFolder = Path.Combine(Path.GetTempPath(), "scrapjack-" + Guid.NewGuid().ToString("N"));
        protected GameObject Body;
        protected CharacterMotor Motor => Body.GetComponent<CharacterMotor>();
        protected InputBankTest Input => Body.GetComponent<InputBankTest>();
        protected SkillLocator Skills => Body.GetComponent<SkillLocator>();
        protected JetpackController Jetpack => Body.GetComponent<JetpackController>();

        protected Game()
        {
            BulletAttack.Fired.Clear();
            BlastAttack.Fired.Clear();
            ProjectileManager.instance.Fired.Clear();
            EffectManager.Spawned.Clear();
            GUI.Drawn.Clear();
            Time.timeScale = 1f;
            Event.current.type = EventType.Repaint;
        }

        protected ScrapjackPlugin Load()
        {
            Paths.ConfigPath = ConfigFolder;
            return new GameObject("BepInEx_Manager").AddComponent<ScrapjackPlugin>();
        }

        protected void Spawn()
        {
            Load();
            Body = Object.Instantiate(ScrapjackPlugin.BodyPrefab);
            Body.SendMessage("Start");
        }

        protected void Tick(int ticks = 1)
        {
            for (int i = 0; i < ticks; i++)
                Body.SendMessage("FixedUpdate");
        }

        protected EntityState State(string machine) =>
            Body.GetComponents<EntityStateMachine>().Single(m => m.customName == machine).state;

        /// <summary>Activates the skill the game's way and ticks once, so its state enters.</summary>
        protected void Use(GenericSkill skill)
        {
            skill.ExecuteIfReady();
            Tick();
        }

        /// <summary>Ticks while the state still runs, then past its end: the machine is back in its main state.</summary>
        protected void RunsThenEnds<T>(string machine, int ticks)
        {
            Tick(ticks);
            Assert.IsType<T>(State(machine));
            Tick(4);
            Assert.IsType<Idle>(State(machine));
        }

        protected static void Near(Vector3 expected, Vector3 actual)
        {
            Assert.Equal(expected.x, actual.x, 3);
            Assert.Equal(expected.y, actual.y, 3);
            Assert.Equal(expected.z, actual.z, 3);
        }
    }
}
