/*
 * On entry the launch effect plays at the feet everywhere, and the server grants invincibility 0.1
 * s longer than the state. The authority picks the direction, launches the body and fires the
 * blast. The state ends after a fixed 0.35 s that does not scale with attack speed.
 */
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace Scrapjack.States
{
    // Hard launch in the move direction (else the look direction) that scorches anything at the
    // launch point. Invulnerable for a beat so it doubles as an escape tool.
    public class JetBoost : BaseSkillState
    {
        public static float Duration = 0.35f;
        public static float UpwardSpeed = 28f;
        public static float BlastDamageCoefficient = 2.5f;
        public static float BlastRadius = 8f;

        Vector3 direction;

        public override void OnEnter()
        {
            base.OnEnter();
            Util.PlaySound("Play_loader_shift_activate", gameObject);
            EffectManager.SpawnEffect(Assets.BoostBlast,
                new EffectData { origin = characterBody.footPosition, scale = BlastRadius * 0.5f }, false);
            if (NetworkServer.active)
                characterBody.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, Duration + 0.1f);
            if (!isAuthority)
                return;

            // boost where you're going: current input vector, else where you're looking
            var input = inputBank.moveVector;
            Vector3 aim = GetAimRay().direction;
            // Move input counts when its squared length exceeds 0.01. Otherwise the look direction
            // is flattened to horizontal, and looking straight up or down leaves an almost purely
            // vertical launch.
            direction = input.sqrMagnitude > 0.01f ? input.normalized : new Vector3(aim.x, 0f, aim.z).normalized;
            float speed = ScrapjackPlugin.BoostSpeed.Value;
            // Unground first so the motor does not hold the body to the ground against the upward
            // velocity.
            characterMotor.Motor.ForceUnground(0.1f);
            // With the default boost speed of 76 and 28 upward, the launch is about 81 units per
            // second.
            characterMotor.velocity = direction * speed + Vector3.up * UpwardSpeed;
            characterDirection.forward = direction;

            // The blast is centred on the take-off position, because the body has not moved yet.
            // With no falloff, it deals full damage across the 8-unit radius and never hits the
            // user.
            new BlastAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                position = characterBody.footPosition,
                radius = BlastRadius,
                baseDamage = BlastDamageCoefficient * damageStat,
                baseForce = 800f,
                bonusForce = Vector3.up * 400f,
                crit = RollCrit(),
                procCoefficient = 1f,
                falloffModel = BlastAttack.FalloffModel.None,
                damageColorIndex = DamageColorIndex.Default,
                attackerFiltering = AttackerFiltering.NeverHitSelf
            }.Fire();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority && fixedAge >= Duration)
                outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
    }
}
