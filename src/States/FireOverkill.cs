/*
 * Fires one wide hitscan beam, then pushes the body opposite the aim and kicks the camera. The
 * state lasts 0.6 s divided by attack speed before returning to the main state.
 */
using EntityStates;
using RoR2;
using UnityEngine;

namespace Scrapjack.States
{
    public class FireOverkill : BaseSkillState
    {
        public static float DamageCoefficient = 14f;
        public static float BaseDuration = 0.6f;
        public static float SelfKnockback = 22f;

        float duration;

        public override void OnEnter()
        {
            base.OnEnter();
            // Attack speed 1.5 gives 0.4 s.
            duration = BaseDuration / attackSpeedStat;
            var aimRay = GetAimRay();
            StartAimMode(aimRay, 2f, false);
            PlayAnimation("Gesture, Additive", "FireFMJ", "FireFMJ.playbackRate", duration, 0f);
            Util.PlaySound("Play_commando_M2", gameObject);
            EffectManager.SimpleMuzzleFlash(Assets.OverkillMuzzle, gameObject, "MuzzleCenter", false);

            if (isAuthority)
            {
                // Only world geometry stops the beam, so with its 4.5 radius it passes through
                // every character in line up to 400 units. There is no falloff, and the proc
                // coefficient of 3 triples on-hit chances.
                new BulletAttack
                {
                    owner = gameObject,
                    weapon = gameObject,
                    origin = aimRay.origin,
                    aimVector = aimRay.direction,
                    bulletCount = 1u,
                    damage = DamageCoefficient * damageStat,
                    force = 3000f,
                    isCrit = RollCrit(),
                    procCoefficient = 3f,
                    radius = 4.5f,
                    stopperMask = LayerIndex.world.mask,
                    smartCollision = true,
                    maxDistance = 400f,
                    falloffModel = BulletAttack.FalloffModel.None,
                    muzzleName = "MuzzleCenter",
                    tracerEffectPrefab = Assets.OverkillTracer,
                    hitEffectPrefab = Assets.OverkillHit,
                    damageColorIndex = DamageColorIndex.Default
                }.Fire();
                if (characterMotor)
                {
                    // In the air the 22 units per second are added to velocity directly. On the
                    // ground the push goes through ApplyForce, scaled by the motor's mass and
                    // halved.
                    if (!characterMotor.isGrounded)
                        characterMotor.velocity += -aimRay.direction * SelfKnockback;
                    else
                        characterMotor.ApplyForce(-aimRay.direction * SelfKnockback * characterMotor.mass * 0.5f, true, false);
                }
            }
            // Camera recoil runs outside the authority check.
            AddRecoil(-3f, -4f, -1f, 1f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority && fixedAge >= duration)
                outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
    }
}
