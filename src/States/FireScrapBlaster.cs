/*
 * Fires one hitscan bullet per entry, alternating between muzzles. Spread follows the body's
 * bloom, which each shot raises. The state lasts 0.16 s divided by attack speed, so attack speed 2
 * gives 0.08 s. With no cooldown and no key press needed, holding the button re-enters the state
 * repeatedly.
 */
using System.Runtime.CompilerServices;
using EntityStates;
using RoR2;
using UnityEngine;

namespace Scrapjack.States
{
    public class FireScrapBlaster : BaseSkillState
    {
        public static float DamageCoefficient = 1.25f;
        public static float BaseDuration = 0.16f;
        public static float Force = 100f;

        /// <summary>
        /// The bodies whose last shot came from the left hand, so each body keeps its own alternation.
        /// </summary>
        static readonly ConditionalWeakTable<GameObject, object> leftHandBodies = new ConditionalWeakTable<GameObject, object>();
        float duration;

        public override void OnEnter()
        {
            base.OnEnter();
            duration = BaseDuration / attackSpeedStat;
            // Toggled before use, so the animation layer and the muzzle always come from the same
            // side.
            bool leftHand = !leftHandBodies.Remove(gameObject);
            if (leftHand) leftHandBodies.Add(gameObject, null);
            string muzzle = leftHand ? "MuzzleLeft" : "MuzzleRight";
            var aimRay = GetAimRay();
            StartAimMode(aimRay, 2f, false);
            PlayAnimation(leftHand ? "Gesture Additive, Left" : "Gesture Additive, Right",
                leftHand ? "FirePistol, Left" : "FirePistol, Right");
            Util.PlaySound("Play_commando_M1", gameObject);
            EffectManager.SimpleMuzzleFlash(Assets.Muzzle, gameObject, muzzle, false);

            if (isAuthority)
            {
                // maxSpread follows the current bloom angle, so repeated shots widen until bloom
                // decays. DefaultBullet falloff reduces damage with distance, and the bullet
                // reaches at most 250 units.
                new BulletAttack
                {
                    owner = gameObject,
                    weapon = gameObject,
                    origin = aimRay.origin,
                    aimVector = aimRay.direction,
                    minSpread = 0f,
                    maxSpread = characterBody.spreadBloomAngle,
                    bulletCount = 1u,
                    damage = DamageCoefficient * damageStat,
                    force = Force,
                    isCrit = RollCrit(),
                    procCoefficient = 1f,
                    radius = 0.15f,
                    smartCollision = true,
                    maxDistance = 250f,
                    falloffModel = BulletAttack.FalloffModel.DefaultBullet,
                    muzzleName = muzzle,
                    tracerEffectPrefab = Assets.BlasterTracer,
                    hitEffectPrefab = Assets.BlasterHit,
                    damageColorIndex = DamageColorIndex.Default
                }.Fire();
            }
            // Runs outside the authority check, so the body's bloom grows on every client.
            characterBody.AddSpreadBloom(0.5f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= duration && isAuthority)
                outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Skill;
    }
}
