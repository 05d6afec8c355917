/*
 * Fires one explosive projectile along the aim ray. On the authority it also pushes the body
 * opposite the aim, giving a rocket jump when aimed down. The state lasts 0.4 s divided by attack
 * speed, then returns to the main state. Only PrioritySkill or higher can cut it short.
 */
using EntityStates;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace Scrapjack.States
{
    public class FirePocketRocket : BaseSkillState
    {
        public static float DamageCoefficient = 4.40f;
        public static float BaseDuration = 0.4f;
        public static float RecoilSpeed = 18f;

        float duration;

        public override void OnEnter()
        {
            base.OnEnter();
            duration = BaseDuration / attackSpeedStat;
            var aimRay = GetAimRay();
            StartAimMode(aimRay, 2f, false);
            PlayAnimation("Gesture, Additive", "FireFMJ", "FireFMJ.playbackRate", duration, 0f);
            Util.PlaySound("Play_MULT_m1_grenade_launcher_shoot", gameObject);
            EffectManager.SimpleMuzzleFlash(Assets.OverkillMuzzle, gameObject, "MuzzleCenter", false);

            // Only the authority spawns the projectile and moves the body; sound, animation and
            // flash play on every client.
            if (isAuthority)
            {
                ProjectileManager.instance.FireProjectile(new FireProjectileInfo
                {
                    projectilePrefab = Assets.RocketProjectile,
                    position = aimRay.origin,
                    rotation = Util.QuaternionSafeLookRotation(aimRay.direction),
                    owner = gameObject,
                    damage = DamageCoefficient * damageStat,
                    force = 600f,
                    crit = RollCrit()
                });
                if (characterMotor)
                {
                    // recoil is weaker on the ground, unless the rocket is aimed down
                    float recoilFactor = characterMotor.isGrounded ? 0.35f : 1f;
                    // Aiming more than about 17° below horizontal ungrounds the body for 0.1 s.
                    // The motor then accepts the full 18 upward push instead of holding the body
                    // to the ground.
                    if (characterMotor.isGrounded && aimRay.direction.y < -0.3f)
                    {
                        characterMotor.Motor.ForceUnground(0.1f);
                        recoilFactor = 1f;
                    }
                    var recoil = -aimRay.direction * RecoilSpeed * recoilFactor;
                    var vel = characterMotor.velocity;
                    // Falling speed is cleared before an upward kick, so firing straight down
                    // while falling at -15 gives +18, not +3.
                    if (recoil.y > 0f && vel.y < 0f) vel.y = 0f;
                    characterMotor.velocity = vel + recoil;
                }
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= duration && isAuthority)
                outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
    }
}
