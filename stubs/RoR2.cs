/*
 * Stand-in for the game (RoR2, RoR2.Skills, RoR2.Projectile, EntityStates and the character
 * motor), which no registry serves. It does only the host mechanics the plug-in runs through: body
 * parts on placeholder prefabs, entity state machines that enter, tick and interrupt states, and
 * GenericSkill starting its skill's state. Attacks, projectiles, effects, sounds and buffs are not
 * simulated: each one the plug-in hands over is kept with its values, for the host to read.
 */
using System;
using System.Collections.Generic;
using EntityStates;
using KinematicCharacterController;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace RoR2
{
    public class CharacterBody : MonoBehaviour
    {
        [Flags]
        public enum BodyFlags { None = 0, IgnoreFallDamage = 1 }

        public string baseNameToken, subtitleNameToken;
        public Color bodyColor;
        public float baseMaxHealth, levelMaxHealth, baseRegen, levelRegen, baseDamage, levelDamage, baseMoveSpeed, baseArmor;
        public int baseJumpCount;
        public BodyFlags bodyFlags;
        public TeamIndex teamIndex = TeamIndex.Player;

        // Set by the host: who simulates this body, and whether a player drives it.
        public bool hasEffectiveAuthority = true;
        public bool isPlayerControlled = true;
        public Vector3 footPosition;

        /// <summary>Level one: the stats are the base fields. Attack speed is set by the host.</summary>
        public float damage => baseDamage;
        public float moveSpeed => baseMoveSpeed;
        public float attackSpeed = 1f;
        public float crit = 1f;

        public HealthComponent healthComponent => GetComponent<HealthComponent>();

        public float spreadBloomAngle { get; private set; }
        public float aimTimer { get; private set; }
        public readonly List<(BuffDef buff, float duration)> timedBuffs = new List<(BuffDef, float)>();

        /// <summary>
        /// Bloom only adds up here, with no cap and no decay over time, unlike the game's body.
        /// </summary>
        public void AddSpreadBloom(float value) => spreadBloomAngle += value;
        public void SetAimTimer(float duration) => aimTimer = duration;
        public void AddTimedBuff(BuffDef buffDef, float duration) => timedBuffs.Add((buffDef, duration));
    }

    public class CharacterMotor : MonoBehaviour
    {
        public bool isGrounded = true;
        public Vector3 velocity;
        public float mass = 100f;

        public KinematicCharacterMotor Motor => new KinematicCharacterMotor(this);

        /// <summary>
        /// Only force divided by mass reaches velocity. alwaysApply and
        /// disableAirControlUntilCollision are ignored here, unlike in the game's motor.
        /// </summary>
        public void ApplyForce(Vector3 force, bool alwaysApply = false, bool disableAirControlUntilCollision = false) =>
            velocity += force / mass;
    }

    public class InputBankTest : MonoBehaviour
    {
        public struct ButtonState
        {
            public bool down;
        }

        public ButtonState jump;
        public Vector3 moveVector;
        public Vector3 aimOrigin;
        public Vector3 aimDirection = Vector3.forward;
    }

    public class HealthComponent : MonoBehaviour
    {
        public float health = 100f;
        public bool alive => health > 0f;
    }

    public class CharacterDirection : MonoBehaviour
    {
        public Vector3 forward = Vector3.forward;
    }

    public class CameraTargetParams : MonoBehaviour
    {
        public readonly List<float[]> recoil = new List<float[]>();

        public void AddRecoil(float verticalMin, float verticalMax, float horizontalMin, float horizontalMax) =>
            recoil.Add(new[] { verticalMin, verticalMax, horizontalMin, horizontalMax });
    }

    public class CharacterMaster : MonoBehaviour
    {
        public GameObject bodyPrefab;
    }

    public class SkillLocator : MonoBehaviour
    {
        public struct PassiveSkill
        {
            public bool enabled;
            public string skillNameToken, skillDescriptionToken;
            public Sprite icon;
        }

        public GenericSkill primary, secondary, utility, special;
        public PassiveSkill passiveSkill;
    }

    public class GenericSkill : MonoBehaviour
    {
        SkillFamily _skillFamily;

        public SkillFamily skillFamily { get => _skillFamily; internal set => _skillFamily = value; }
        /// <summary>
        /// This is always the first variant. The game's GenericSkill can hold another chosen
        /// variant or an override instead.
        /// </summary>
        public SkillDef skillDef => _skillFamily.variants[0].skillDef;

        /// <summary>
        /// Starts the skill's state on the machine it names, if the running state lets the
        /// skill's priority interrupt it. Stock and cooldown are not kept here.
        /// </summary>
        public bool ExecuteIfReady()
        {
            var machine = Array.Find(gameObject.GetComponents<EntityStateMachine>(), m => m.customName == skillDef.activationStateMachineName);
            return machine && machine.SetInterruptState(skillDef.activationState.Instantiate(), skillDef.interruptPriority);
        }
    }

    public class SurvivorDef : ScriptableObject
    {
        public string cachedName;
        public GameObject bodyPrefab, displayPrefab;
        public Color primaryColor;
        public string displayNameToken, descriptionToken, outroFlavorToken, mainEndingEscapeFailureFlavorToken;
        public float desiredSortPosition;
    }

    public class BuffDef : ScriptableObject { }

    public static class RoR2Content
    {
        public static class Buffs
        {
            public static readonly BuffDef HiddenInvincibility = new BuffDef { name = "bdHiddenInvincibility" };
        }
    }

    public static class ViewablesCatalog
    {
        public class Node
        {
            public readonly string name;

            public Node(string name, bool isFolder, Node parent = null) { this.name = name; }
        }
    }

    public enum TeamIndex { None = -1, Neutral, Player, Monster }

    public enum DamageColorIndex { Default }

    public enum AttackerFiltering { Default, NeverHitSelf }

    public struct LayerIndex
    {
        public LayerMask mask;

        public static readonly LayerIndex world = new LayerIndex { mask = new LayerMask { value = 1 } };
    }

    public class EffectData
    {
        public Vector3 origin;
        public float scale = 1f;
    }

    public static class EffectManager
    {
        /// <summary>Each effect handed over; a muzzle flash has its muzzle name and no data.</summary>
        public static readonly List<(GameObject prefab, EffectData data, string muzzleName)> Spawned =
            new List<(GameObject, EffectData, string)>();

        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit) =>
            Spawned.Add((effectPrefab, effectData, null));

        public static void SimpleMuzzleFlash(GameObject effectPrefab, GameObject obj, string muzzleName, bool transmit) =>
            Spawned.Add((effectPrefab, null, muzzleName));
    }

    public static class Util
    {
        public static readonly List<string> PlayedSounds = new List<string>();

        public static uint PlaySound(string soundString, GameObject gameObject)
        {
            PlayedSounds.Add(soundString);
            return 0u;
        }

        public static Quaternion QuaternionSafeLookRotation(Vector3 forward) =>
            forward.sqrMagnitude > 0f ? Quaternion.LookRotation(forward) : Quaternion.identity;
    }

    public class BulletAttack
    {
        public enum FalloffModel { None, DefaultBullet }

        public static readonly List<BulletAttack> Fired = new List<BulletAttack>();

        public GameObject owner, weapon, tracerEffectPrefab, hitEffectPrefab;
        public Vector3 origin, aimVector;
        public float minSpread, maxSpread, damage, force, procCoefficient, radius, maxDistance;
        public uint bulletCount;
        public bool isCrit, smartCollision;
        public LayerMask stopperMask;
        public FalloffModel falloffModel;
        public string muzzleName;
        public DamageColorIndex damageColorIndex;

        public void Fire() => Fired.Add(this);
    }

    public class BlastAttack
    {
        public enum FalloffModel { None }

        public static readonly List<BlastAttack> Fired = new List<BlastAttack>();

        public GameObject attacker, inflictor;
        public TeamIndex teamIndex;
        public Vector3 position, bonusForce;
        public float radius, baseDamage, baseForce, procCoefficient;
        public bool crit;
        public FalloffModel falloffModel;
        public DamageColorIndex damageColorIndex;
        public AttackerFiltering attackerFiltering;

        public void Fire() => Fired.Add(this);
    }

    /// <summary>
    /// What the game's assets at each address carry, for the engine's placeholders: a body has the
    /// parts of a body, a master a CharacterMaster.
    /// </summary>
    static class Placeholders
    {
        internal static GameObject Furnish(GameObject go)
        {
            if (go.name.EndsWith("Master.prefab"))
                go.AddComponent<CharacterMaster>();
            if (!go.name.EndsWith("Body.prefab"))
                return go;
            go.AddComponent<CharacterBody>();
            go.AddComponent<CharacterMotor>();
            go.AddComponent<InputBankTest>();
            go.AddComponent<HealthComponent>();
            go.AddComponent<CharacterDirection>();
            go.AddComponent<CameraTargetParams>();
            var locator = go.AddComponent<SkillLocator>();
            locator.primary = Skill(go);
            locator.secondary = Skill(go);
            locator.utility = Skill(go);
            locator.special = Skill(go);
            foreach (var name in new[] { "Body", "Weapon" })
            {
                var machine = go.AddComponent<EntityStateMachine>();
                machine.customName = name;
                machine.mainStateType = new SerializableEntityStateType(typeof(Idle));
            }
            return go;
        }

        static GenericSkill Skill(GameObject go)
        {
            var def = ScriptableObject.CreateInstance<SkillDef>();
            def.icon = new Sprite();
            var family = ScriptableObject.CreateInstance<SkillFamily>();
            family.variants = new[] { new SkillFamily.Variant { skillDef = def } };
            var skill = go.AddComponent<GenericSkill>();
            skill.skillFamily = family;
            return skill;
        }
    }
}

namespace RoR2.Skills
{
    public class SkillDef : ScriptableObject
    {
        public string skillName, skillNameToken, skillDescriptionToken;
        public Sprite icon;
        public SerializableEntityStateType activationState;
        public string activationStateMachineName;
        public float baseRechargeInterval;
        public int baseMaxStock, rechargeStock, requiredStock, stockToConsume;
        public InterruptPriority interruptPriority;
        public bool isCombatSkill, canceledFromSprinting, cancelSprintingOnActivation, mustKeyPress,
            fullRestockOnAssign, beginSkillCooldownOnSkillEnd, resetCooldownTimerOnUse, dontAllowPastMaxStocks;
    }

    public class SkillFamily : ScriptableObject
    {
        public struct Variant
        {
            public SkillDef skillDef;
            public ViewablesCatalog.Node viewableNode;
        }

        public Variant[] variants;
    }
}

namespace RoR2.Projectile
{
    public struct FireProjectileInfo
    {
        public GameObject projectilePrefab, owner;
        public Vector3 position;
        public Quaternion rotation;
        public float damage, force;
        public bool crit;
    }

    public class ProjectileManager
    {
        public static readonly ProjectileManager instance = new ProjectileManager();

        public readonly List<FireProjectileInfo> Fired = new List<FireProjectileInfo>();

        public void FireProjectile(FireProjectileInfo fireProjectileInfo) => Fired.Add(fireProjectileInfo);
    }
}

namespace KinematicCharacterController
{
    public class KinematicCharacterMotor
    {
        readonly RoR2.CharacterMotor owner;

        internal KinematicCharacterMotor(RoR2.CharacterMotor owner) { this.owner = owner; }

        /// <summary>Lifts the body off the ground; the host decides when it lands again.</summary>
        public void ForceUnground(float time = 0.1f) => owner.isGrounded = false;
    }
}

namespace EntityStates
{
    public enum InterruptPriority { Any, Skill, PrioritySkill, Pain, Stun, Frozen, Vehicle, Death }

    public struct SerializableEntityStateType
    {
        public Type stateType { get; }

        public SerializableEntityStateType(Type stateType) { this.stateType = stateType; }

        internal EntityState Instantiate() => (EntityState)Activator.CreateInstance(stateType);
    }

    public class EntityState
    {
        public EntityStateMachine outer;
        public float fixedAge { get; private set; }

        protected GameObject gameObject => outer.gameObject;
        protected CharacterBody characterBody => outer.GetComponent<CharacterBody>();
        protected CharacterMotor characterMotor => outer.GetComponent<CharacterMotor>();
        protected InputBankTest inputBank => outer.GetComponent<InputBankTest>();
        protected CharacterDirection characterDirection => outer.GetComponent<CharacterDirection>();
        protected bool isAuthority => characterBody && characterBody.hasEffectiveAuthority;

        public virtual void OnEnter() { }

        public virtual void FixedUpdate() => fixedAge += Time.fixedDeltaTime;

        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;
    }

    /// <summary>The main state of both machines: stands by until a skill comes.</summary>
    public class Idle : EntityState { }

    public class BaseSkillState : EntityState
    {
        static readonly System.Random random = new System.Random();

        protected float attackSpeedStat => characterBody.attackSpeed;
        protected float damageStat => characterBody.damage;

        protected Ray GetAimRay() => new Ray(inputBank.aimOrigin, inputBank.aimDirection);

        /// <summary>
        /// Only the aim timer is set here. The game's StartAimMode also turns the body toward the
        /// aim ray.
        /// </summary>
        protected void StartAimMode(Ray aimRay, float duration, bool snap) => characterBody.SetAimTimer(duration);

        /// <summary>There is no animator here.</summary>
        protected void PlayAnimation(string layerName, string animationStateName) { }
        protected void PlayAnimation(string layerName, string animationStateName, string playbackRateParam, float duration, float transition) { }

        protected bool RollCrit() => random.NextDouble() * 100.0 < characterBody.crit;

        protected void AddRecoil(float verticalMin, float verticalMax, float horizontalMin, float horizontalMax) =>
            outer.GetComponent<CameraTargetParams>().AddRecoil(verticalMin, verticalMax, horizontalMin, horizontalMax);

        protected TeamIndex GetTeam() => characterBody.teamIndex;
    }

    public class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public SerializableEntityStateType mainStateType;
        public EntityState state { get; private set; }
        EntityState nextState;

        public void SetNextState(EntityState newNextState) => nextState = newNextState;

        public void SetNextStateToMain() => SetNextState(mainStateType.Instantiate());

        /// <summary>
        /// Takes the state only if the running state's minimum priority, or the one of the state
        /// about to run, is not above priority.
        /// </summary>
        public bool SetInterruptState(EntityState newNextState, InterruptPriority priority)
        {
            var current = nextState ?? state;
            if (current != null && current.GetMinimumInterruptPriority() > priority) return false;
            SetNextState(newNextState);
            return true;
        }

        void FixedUpdate()
        {
            // A machine with no state enters its main state on its first tick. The game's machine
            // instead sets an initial state in Start.
            var entering = nextState ?? (state == null ? mainStateType.Instantiate() : null);
            nextState = null;
            if (entering != null)
            {
                // The state being left gets no OnExit, since EntityState here has none. The game's
                // machine calls OnExit before the new state's OnEnter.
                state = entering;
                state.outer = this;
                state.OnEnter();
            }
            // Only FixedUpdate is passed on to the state; the game's machine also calls the
            // state's Update each frame.
            state.FixedUpdate();
        }
    }
}
