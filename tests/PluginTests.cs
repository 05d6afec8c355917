/*
 * Checks what loading the plug-in registers: config defaults, asset fields, the body, master and
 * display prefabs, the four skill slots, language tokens and the survivor. A second test edits the
 * written config file and shows that the next load uses the new values.
 */
using System;
using System.IO;
using System.Linq;
using EntityStates;
using R2API;
using RoR2;
using RoR2.Skills;
using Scrapjack.States;
using UnityEngine;
using Xunit;

namespace Scrapjack.Tests
{
    public class PluginTests : Game
    {
        [Fact]
        public void LoadRegistersTheSurvivorItsBodyAndItsSkills()
        {
            // The Commando primary family is read before loading, so the test can later show that
            // Commando's slot is unchanged.
            var commando = UnityEngine.AddressableAssets.Addressables
                .LoadAssetAsync<GameObject>(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Commando.CommandoBody_prefab).WaitForCompletion();
            var commandoFamily = commando.GetComponent<SkillLocator>().primary.skillFamily;
            var log = new StringWriter();
            var console = Console.Out;
            // Console output is captured around the load so the log line can be checked. The
            // finally puts the real console back even if loading throws.
            Console.SetOut(log);
            try { Load(); }
            finally { Console.SetOut(console); }

            Assert.Contains("Scrapjack loaded.", log.ToString());
            Assert.Equal(4f, ScrapjackPlugin.JetFuelSeconds.Value);
            Assert.Equal(11f, ScrapjackPlugin.JetHoverRiseSpeed.Value);
            Assert.Equal(76f, ScrapjackPlugin.BoostSpeed.Value);
            // Every public field of Assets must be filled by the time loading returns.
            Assert.All(typeof(Assets).GetFields(), f => Assert.NotNull(f.GetValue(null)));

            var bodyPrefab = ScrapjackPlugin.BodyPrefab;
            var body = bodyPrefab.GetComponent<CharacterBody>();
            Assert.Equal("ScrapjackBody", bodyPrefab.name);
            Assert.Equal((12f, 7.5f, 100f, 1), (body.baseDamage, body.baseMoveSpeed, body.baseMaxHealth, body.baseJumpCount));
            Assert.True(body.bodyFlags.HasFlag(CharacterBody.BodyFlags.IgnoreFallDamage));
            Assert.NotNull(bodyPrefab.GetComponent<JetpackController>());
            Assert.Equal("ScrapjackDisplay", ScrapjackPlugin.DisplayPrefab.name);
            Assert.Equal("ScrapjackMonsterMaster", ScrapjackPlugin.MasterPrefab.name);
            Assert.Same(bodyPrefab, ScrapjackPlugin.MasterPrefab.GetComponent<CharacterMaster>().bodyPrefab);
            // The body and master are the latest entries in ContentAddition, so this load
            // registered them.
            Assert.Same(bodyPrefab, ContentAddition.Bodies.Last());
            Assert.Same(ScrapjackPlugin.MasterPrefab, ContentAddition.Masters.Last());

            var locator = bodyPrefab.GetComponent<SkillLocator>();
            // Each row pairs a skill slot with its entry state, state machine, recharge interval,
            // stock and interrupt priority. Only the primary allows any interrupt.
            var expected = new (GenericSkill skill, Type state, string machine, float cooldown, int stock, InterruptPriority priority)[]
            {
                (locator.primary, typeof(FireScrapBlaster), "Weapon", 0f, 1, InterruptPriority.Any),
                (locator.secondary, typeof(FirePocketRocket), "Weapon", 4f, 4, InterruptPriority.Skill),
                (locator.utility, typeof(JetBoost), "Body", 3.5f, 3, InterruptPriority.PrioritySkill),
                (locator.special, typeof(ChargeOverkill), "Weapon", 10f, 1, InterruptPriority.PrioritySkill),
            };
            foreach (var e in expected)
            {
                // Each family has exactly one variant. Its skill def, family and entry state must
                // be registered, and its name and description tokens must have text.
                var def = Assert.Single(e.skill.skillFamily.variants).skillDef;
                Assert.Equal((e.state, e.machine, e.cooldown, e.stock, e.priority),
                    (def.activationState.stateType, def.activationStateMachineName, def.baseRechargeInterval, def.baseMaxStock, def.interruptPriority));
                Assert.Contains(def, ContentAddition.SkillDefs);
                Assert.Contains(e.skill.skillFamily, ContentAddition.SkillFamilies);
                Assert.Contains(e.state, ContentAddition.EntityStates);
                Assert.True(LanguageAPI.Texts.ContainsKey(def.skillNameToken) && LanguageAPI.Texts.ContainsKey(def.skillDescriptionToken));
            }
            // The primary needs no fresh key press, so holding the button keeps it firing.
            Assert.False(locator.primary.skillDef.mustKeyPress);
            // FireOverkill has no slot of its own but is still registered, since the charge state
            // moves into it.
            Assert.Contains(typeof(FireOverkill), ContentAddition.EntityStates);
            // After the load, Commando's primary slot still holds the same family instance.
            Assert.Same(commandoFamily, commando.GetComponent<SkillLocator>().primary.skillFamily);

            Assert.True(locator.passiveSkill.enabled);
            Assert.Equal("Duct-Tape Jetpack", LanguageAPI.Texts[locator.passiveSkill.skillNameToken]);
            Assert.NotNull(locator.passiveSkill.icon);
            var survivor = ContentAddition.SurvivorDefs.Last();
            Assert.Same(bodyPrefab, survivor.bodyPrefab);
            Assert.Same(ScrapjackPlugin.DisplayPrefab, survivor.displayPrefab);
            Assert.All(new[] { survivor.displayNameToken, survivor.descriptionToken, survivor.outroFlavorToken, survivor.mainEndingEscapeFailureFlavorToken, body.subtitleNameToken, locator.passiveSkill.skillDescriptionToken },
                token => Assert.True(LanguageAPI.Texts.ContainsKey(token), token));
        }

        [Fact]
        public void AnEditedConfigValueDrivesTheNextLoad()
        {
            // The first load writes the default config into the test folder, named after the
            // plug-in GUID.
            var file = Load().Config.ConfigFilePath;
            Assert.Equal(Path.Combine(ConfigFolder, ScrapjackPlugin.GUID + ".cfg"), file);
            var text = File.ReadAllText(file);
            Assert.Contains("[Jetpack]", text);
            Assert.Contains("Hover fuel (seconds) = 4", text);
            Assert.Contains("Hover rise speed = 11", text);
            Assert.Contains("Boost speed = 76", text);

            // Only the three values are rewritten, and keys and section stay as written.
            File.WriteAllText(file, text.Replace("Hover fuel (seconds) = 4", "Hover fuel (seconds) = 2.5")
                .Replace("Hover rise speed = 11", "Hover rise speed = 5").Replace("Boost speed = 76", "Boost speed = 40"));
            // Spawn loads the plug-in again from the same folder, so the edited file is read.
            Spawn();

            // A fresh body starts with the new 2.5 s tank.
            Assert.Equal(2.5f, Jetpack.Fuel);
            Motor.isGrounded = false;
            Input.jump.down = true;
            Tick(10);
            // Ten airborne ticks of thrust reach the lowered rise speed of 5.
            Assert.Equal(5f, Motor.velocity.y, 3);
            Input.jump.down = false;
            Input.moveVector = new Vector3(1f, 0f, 0f);
            Use(Skills.utility);
            // The boost uses the new horizontal speed of 40. Its upward 28 does not come from the
            // config.
            Near(new Vector3(40f, 28f, 0f), Motor.velocity);
        }
    }
}
