/*
 * Charge phase of the special. It lasts 0.8 s divided by attack speed, keeps the body aiming and
 * slows any fall, then the authority moves the machine to FireOverkill. Only Death priority can
 * interrupt it.
 */
using EntityStates;
using RoR2;
using UnityEngine;

namespace Scrapjack.States
{
    public class ChargeOverkill : BaseSkillState
    {
        public static float BaseChargeDuration = 0.8f;

        float duration;

        public override void OnEnter()
        {
            base.OnEnter();
            duration = BaseChargeDuration / attackSpeedStat;
            StartAimMode(GetAimRay(), duration + 1f, false);
            Util.PlaySound("Play_golem_laser_charge", gameObject);
            // Entering in the air removes downward speed but keeps upward speed.
            if (characterMotor && !characterMotor.isGrounded)
                characterMotor.velocity = new Vector3(characterMotor.velocity.x,
                    Mathf.Max(characterMotor.velocity.y, 0f), characterMotor.velocity.z);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            characterBody.SetAimTimer(1f);
            // in the air, the fall is slowed while charging
            if (characterMotor && !characterMotor.isGrounded && characterMotor.velocity.y < 0f)
                characterMotor.velocity = new Vector3(characterMotor.velocity.x,
                    characterMotor.velocity.y * 0.85f, characterMotor.velocity.z);

            // FireOverkill is registered separately by the plugin, because no SkillDef names it.
            if (isAuthority && fixedAge >= duration)
                outer.SetNextState(new FireOverkill());
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }
}
