/*
 * Spawns a body for each test, activates each skill through its GenericSkill, then reads the
 * recorded bullets, projectiles, blasts and effects and the motor's velocity to check damage, aim,
 * recoil and state timing. Use runs the skill and ticks once so the state enters. RunsThenEnds
 * checks the state still holds after a given count and is gone four ticks later. Damage is checked
 * as a multiple of the base damage of 12.
 */
using System.Linq;
using EntityStates;
using RoR2;
using RoR2.Projectile;
using Scrapjack.States;
using UnityEngine;
using Xunit;

namespace Scrapjack.Tests
{
    public class SkillTests : Game
    {
        public SkillTests() => Spawn();

        [Fact]
        public void ScrapBlasterFiresAlternatingBulletsWhileHeld()
        {
            Use(Skills.primary);
            var first = Assert.Single(BulletAttack.Fired);
            // 15 is 1.25 times base damage. The first shot has no spread but raises the body's
            // spread bloom to 0.5.
            Assert.Equal((15f, 0f, 1u), (first.damage, first.maxSpread, first.bulletCount));
            Assert.Same(Assets.BlasterTracer, first.tracerEffectPrefab);
            Assert.Equal(0.5f, Body.GetComponent<CharacterBody>().spreadBloomAngle);

            // Seven ticks in all since the first shot fire nothing, so the blaster waits between
            // shots. By the eleventh tick the second shot has fired.
            for (int i = 0; i < 6; i++) Use(Skills.primary);
            Assert.Single(BulletAttack.Fired);
            for (int i = 0; i < 4; i++) Use(Skills.primary);
            Assert.Equal(2, BulletAttack.Fired.Count);
            var second = BulletAttack.Fired[1];
            // The second shot's spread matches the bloom left by the first.
            Assert.Equal(0.5f, second.maxSpread);
            // The two shots leave from different muzzles, in either order.
            Assert.Equal(new[] { "MuzzleLeft", "MuzzleRight" }, new[] { first.muzzleName, second.muzzleName }.OrderBy(m => m));

            // Once the skill stops being used, the weapon machine returns to Idle.
            Tick(10);
            Assert.IsType<Idle>(State("Weapon"));
        }

        [Fact]
        public void PocketRocketFiresAlongTheAimAndKicksBack()
        {
            Motor.isGrounded = false;
            Motor.velocity = new Vector3(0f, -15f, 0f);
            Input.aimOrigin = new Vector3(0f, 1f, 0f);
            Input.aimDirection = new Vector3(0f, -1f, 0f);
            Use(Skills.secondary);

            var rocket = Assert.Single(ProjectileManager.instance.Fired);
            Assert.Same(Assets.RocketProjectile, rocket.projectilePrefab);
            Assert.Same(Body, rocket.owner);
            // Rocket damage is 4.4 times base damage, and the rocket spawns at the aim origin
            // facing the aim.
            Assert.Equal(4.4f * 12f, rocket.damage, 3);
            Assert.Equal(Input.aimOrigin, rocket.position);
            Assert.Equal(Util.QuaternionSafeLookRotation(Input.aimDirection), rocket.rotation);
            // Aimed straight down while falling at 15, the kick leaves the body rising at 18.
            Near(new Vector3(0f, 18f, 0f), Motor.velocity);

            RunsThenEnds<FirePocketRocket>("Weapon", 18);
        }

        [Fact]
        public void PocketRocketRecoilIsWeakOnTheGroundUnlessAimedDown()
        {
            Use(Skills.secondary);
            // On the ground the kick goes back along -z at only 0.35 of 18, and the body stays
            // grounded.
            Near(new Vector3(0f, 0f, -18f * 0.35f), Motor.velocity);
            Assert.True(Motor.isGrounded);

            // The wait lets the first rocket state end before the second is fired.
            Tick(25);
            Motor.velocity = Vector3.zero;
            Input.aimDirection = new Vector3(0f, -0.6f, 0.8f);
            Use(Skills.secondary);
            // Aimed partly down at (0, -0.6, 0.8), the full 18 pushes opposite the aim, giving (0,
            // 10.8, -14.4), and the body leaves the ground.
            Near(new Vector3(0f, 10.8f, -14.4f), Motor.velocity);
            Assert.False(Motor.isGrounded);
        }

        [Fact]
        public void JetBoostLaunchesAlongTheMoveInputAndScorchesTheTakeOffPoint()
        {
            var body = Body.GetComponent<CharacterBody>();
            body.footPosition = new Vector3(1f, 0f, 1f);
            Input.moveVector = new Vector3(2f, 0f, 0f);
            Use(Skills.utility);

            // A move input of length 2 still launches at 76 along it, plus 28 upward, and the body
            // turns to face the launch.
            Near(new Vector3(76f, 28f, 0f), Motor.velocity);
            Assert.False(Motor.isGrounded);
            Near(new Vector3(1f, 0f, 0f), Body.GetComponent<CharacterDirection>().forward);
            var effect = Assert.Single(EffectManager.Spawned);
            Assert.Equal((Assets.BoostBlast, body.footPosition, 4f), (effect.prefab, effect.data.origin, effect.data.scale));
            // The boost grants 0.45 s of hidden invincibility. It fires one blast at the feet: 30
            // damage, radius 8, no falloff, never hitting the user.
            Assert.Equal((RoR2Content.Buffs.HiddenInvincibility, 0.45f), body.timedBuffs.Single());
            var blast = Assert.Single(BlastAttack.Fired);
            Assert.Equal((30f, 8f, body.footPosition, AttackerFiltering.NeverHitSelf, BlastAttack.FalloffModel.None),
                (blast.baseDamage, blast.radius, blast.position, blast.attackerFiltering, blast.falloffModel));
            Assert.Same(Body, blast.attacker);

            RunsThenEnds<JetBoost>("Body", 15);
        }

        [Fact]
        public void JetBoostWithoutMoveInputFollowsTheFlattenedLook()
        {
            Input.aimDirection = new Vector3(0f, -0.8f, 0.6f);
            Use(Skills.utility);
            // The downward look loses its vertical part, so the launch runs straight along +z.
            Near(new Vector3(0f, 28f, 76f), Motor.velocity);
            Near(Vector3.forward, Body.GetComponent<CharacterDirection>().forward);
        }

        [Fact]
        public void OverkillCannonChargesThenFiresAPiercingBeam()
        {
            Motor.isGrounded = false;
            Motor.velocity = new Vector3(0f, -10f, 0f);
            Use(Skills.special);
            Assert.IsType<ChargeOverkill>(State("Weapon"));
            Motor.velocity = new Vector3(0f, -10f, 0f);
            Tick();
            // While charging in the air, a fall at 10 is eased to 8.5 in one tick.
            Assert.Equal(-8.5f, Motor.velocity.y, 3);
            Motor.velocity = Vector3.zero;

            // Counting the tick in Use, nothing has fired 39 ticks after activation. By tick 42
            // the charge has moved into FireOverkill.
            Tick(37);
            Assert.Empty(BulletAttack.Fired);
            Tick(3);
            Assert.IsType<FireOverkill>(State("Weapon"));
            var beam = Assert.Single(BulletAttack.Fired);
            // The beam deals 14 times base damage, with radius 4.5, proc coefficient 3 and range
            // 400. It is stopped only by world geometry.
            Assert.Equal((14f * 12f, 4.5f, 3f, 400f), (beam.damage, beam.radius, beam.procCoefficient, beam.maxDistance));
            Assert.Equal((LayerIndex.world.mask, BulletAttack.FalloffModel.None), (beam.stopperMask, beam.falloffModel));
            Assert.Same(Assets.OverkillTracer, beam.tracerEffectPrefab);
            // In the air the shot knocks the body back at 22, opposite the aim.
            Near(new Vector3(0f, 0f, -22f), Motor.velocity);
            Assert.Equal(new[] { -3f, -4f, -1f, 1f }, Body.GetComponent<CameraTargetParams>().recoil.Single());

            RunsThenEnds<FireOverkill>("Weapon", 28);
        }

        [Fact]
        public void OverkillKnockbackOnTheGroundGoesThroughTheMotorsForce()
        {
            Use(Skills.special);
            Tick(42);
            Assert.IsType<FireOverkill>(State("Weapon"));
            // On the ground the knockback comes out at 11, half the airborne 22.
            Near(new Vector3(0f, 0f, -11f), Motor.velocity);
        }

        [Fact]
        public void OnlyHigherPrioritySkillsCutAStateShort()
        {
            // The secondary, at Skill priority, cuts off the primary's state, which allows any
            // interrupt.
            Use(Skills.primary);
            Use(Skills.secondary);
            Assert.IsType<FirePocketRocket>(State("Weapon"));

            // After 25 ticks the rocket state has ended, so the special enters freely.
            Tick(25);
            Use(Skills.special);
            // While ChargeOverkill runs at PrioritySkill, neither lower-priority skill can
            // activate.
            Assert.False(Skills.secondary.ExecuteIfReady());
            Assert.False(Skills.primary.ExecuteIfReady());
            Tick();
            Assert.IsType<ChargeOverkill>(State("Weapon"));
        }
    }
}
