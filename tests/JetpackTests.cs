/*
 * Drives the jetpack on a spawned body that starts airborne, falling at 20 with jump held, and
 * checks fuel use, thrust, steering, refill and the on-screen gauge. Each tick is one FixedUpdate,
 * and 50 ticks spend 1 s of fuel, so one tick is 0.02 s. The gauge tests render OnGUI frames and
 * read what GUI recorded.
 */
using System.Linq;
using RoR2;
using UnityEngine;
using Xunit;

namespace Scrapjack.Tests
{
    public class JetpackTests : Game
    {
        public JetpackTests()
        {
            Spawn();
            Motor.isGrounded = false;
            Motor.velocity = new Vector3(0f, -20f, 0f);
            Input.jump.down = true;
        }

        /// <summary>
        /// Each frame clears the recorded draws first, so GUI.Drawn afterwards holds only the last
        /// frame's output.
        /// </summary>
        void Frames(int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                GUI.Drawn.Clear();
                Body.SendMessage("OnGUI");
            }
        }

        [Fact]
        public void HoldingJumpInTheAirSpendsFuelToRiseAndSteer()
        {
            Input.moveVector = new Vector3(0f, 0f, 1f);
            Body.GetComponent<CharacterBody>().footPosition = new Vector3(1f, 2f, 3f);
            Tick();
            Assert.True(Jetpack.Thrusting);
            // One thrusting tick from the full 4 s tank costs 0.02 s of fuel.
            Assert.Equal(3.98f, Jetpack.Fuel, 4);
            // Thrust lifts the fall from -20 to -17.8, a gain of 2.2 in one tick, while the
            // forward input adds 0.9 to z.
            Assert.Equal(-17.8f, Motor.velocity.y, 3);
            Assert.Equal(0.9f, Motor.velocity.z, 3);
            var puff = Assert.Single(EffectManager.Spawned);
            Assert.Same(Assets.JetPuff, puff.prefab);
            Assert.Equal((new Vector3(1f, 2f, 3f), 0.6f), (puff.data.origin, puff.data.scale));

            // After 50 ticks in all, 1 s of fuel is gone and the rise has reached the 11 rise
            // speed. These 50 thrusting ticks made 9 puffs, so not every tick spawns one.
            Tick(49);
            Assert.Equal(3f, Jetpack.Fuel, 3);
            Assert.Equal(11f, Motor.velocity.y, 3);
            Assert.Equal(9, EffectManager.Spawned.Count);

            Motor.isGrounded = true;
            // On the ground, 25 ticks (0.5 s) refill 0.8, which is 1.6 per second. The next 50
            // ticks stop at the 4 s capacity.
            Tick(25);
            Assert.Equal(3.8f, Jetpack.Fuel, 3);
            Tick(50);
            Assert.Equal(4f, Jetpack.Fuel);
        }

        [Fact]
        public void HoverBranches()
        {
            // steering stops at 1.5 x move speed, but faster motion along the input is kept
            Input.moveVector = new Vector3(1f, 0f, 0f);
            // 11.25 is 1.5 times the body's 7.5 base move speed.
            Tick(20);
            Assert.Equal(11.25f, Motor.velocity.x, 3);
            Motor.velocity = new Vector3(30f, 0f, 0f);
            Tick();
            Assert.Equal(30f, Motor.velocity.x, 3);

            // released in the air: no refill until 0.6 s have passed, then 0.4 per second
            Input.jump.down = false;
            float fuel = Jetpack.Fuel;
            // 29 ticks is 0.58 s, just under the 0.6 s delay. The next 50 ticks give about one
            // second of refill.
            Tick(29);
            Assert.Equal(fuel, Jetpack.Fuel);
            Tick(50);
            Assert.Equal(fuel + 0.4f, Jetpack.Fuel, 0.01f);

            // an empty tank gives no thrust
            Input.jump.down = true;
            // 300 ticks is 6 s, more than the fuel left, so the tank ends empty.
            Tick(300);
            Assert.Equal(0f, Jetpack.Fuel);
            Motor.velocity = new Vector3(0f, -20f, 0f);
            Tick();
            Assert.False(Jetpack.Thrusting);
            Assert.Equal(-20f, Motor.velocity.y);

            // without authority nothing changes
            Body.GetComponent<CharacterBody>().hasEffectiveAuthority = false;
            // Grounded, the tank would refill, but without effective authority it stays at zero.
            Motor.isGrounded = true;
            Tick(10);
            Assert.Equal(0f, Jetpack.Fuel);
        }

        [Fact]
        public void TheGaugeShowsTheFuelLeft()
        {
            // 175 ticks burn 3.5 s, leaving 0.5 of 4, an eighth of the tank.
            Tick(175);
            Frames(1);
            // The first frame draws the border at only part of its 0.65 alpha. After ten frames it
            // is drawn at the full 0.65.
            Assert.Equal(0.65f * 8f / 60f, GUI.Drawn[0].color.a, 3);
            Frames(9);
            Assert.Equal(5, GUI.Drawn.Count);
            var (border, fill) = (GUI.Drawn[0], GUI.Drawn[1]);
            Assert.Equal((144f, 13f, 0.65f), (border.rect.width, border.rect.height, border.color.a));
            // The gauge is five draws: a border, a fill and three marks. The fill's 140 inner
            // width is scaled by 0.5 / 4, giving 17.5, and its green is 0.375 at this level.
            Assert.Equal(140f * 0.5f / 4f, fill.rect.width, 3);
            Assert.Equal(0.375f, fill.color.g, 3);
            Assert.Equal(1f, fill.color.a);
            // Each mark's rect x plus 0.5 sits 35, 70 or 105 in from the fill's start, a quarter
            // of 140 apart.
            Assert.Equal(new[] { 35f, 70f, 105f }, GUI.Drawn.Skip(2).Select(d => d.rect.x + 0.5f - fill.rect.x));

            // 25 more thrusting ticks burn the last 0.5 and empty the tank.
            Tick(25);
            Time.unscaledTime = 0.25f;
            Frames(1);
            // With the tank empty, the fill alpha follows unscaled time. At 0.25 s it should be
            // 0.5 + 0.5 sin 3.
            Assert.Equal(0.5f + 0.5f * Mathf.Sin(3f), GUI.Drawn[1].color.a, 3);
        }

        [Fact]
        public void TheGaugeDrawsNothingWhenFullAndIdlePausedDeadOrNotRepainting()
        {
            // A full tank, idle on the ground, draws nothing.
            Input.jump.down = false;
            Motor.isGrounded = true;
            Frames(10);
            Assert.Empty(GUI.Drawn);

            // Burning 1 s leaves the tank part-full. Each case below turns off one condition,
            // checks that nothing is drawn, then restores it.
            Motor.isGrounded = false;
            Input.jump.down = true;
            Tick(50);
            Event.current.type = EventType.Layout;
            Frames(10);
            Assert.Empty(GUI.Drawn);
            Event.current.type = EventType.Repaint;

            Time.timeScale = 0f;
            Frames(10);
            Assert.Empty(GUI.Drawn);
            Time.timeScale = 1f;

            var body = Body.GetComponent<CharacterBody>();
            body.isPlayerControlled = false;
            Frames(10);
            Assert.Empty(GUI.Drawn);
            body.isPlayerControlled = true;

            Body.GetComponent<HealthComponent>().health = 0f;
            Frames(10);
            Assert.Empty(GUI.Drawn);
        }
    }
}
