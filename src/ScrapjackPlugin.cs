/*
 * Registers a playable survivor by cloning the stock Commando body, display and AI master prefabs,
 * retuning the body's stats, adding the jetpack, and replacing every skill slot with a new
 * single-variant family. Awake keeps a fixed order. Config is bound first because the jetpack and
 * boost read it. Shared assets load next. Then come the body, the skills that read its
 * SkillLocator, the survivor definition that points at the prefabs, and the text tokens. Assets
 * holds the effect and projectile prefabs the skill states use, loaded synchronously from
 * Addressables.
 */
using System.Linq;
using System.Reflection;
using BepInEx;
using RoR2;
using RoR2.Skills;
using R2API;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Scrapjack
{
    [BepInDependency("com.bepis.r2api")]
    [BepInDependency("com.bepis.r2api.content_management")]
    [BepInDependency("com.bepis.r2api.prefab")]
    [BepInDependency("com.bepis.r2api.language")]
    [BepInPlugin(GUID, NAME, VERSION)]
    public class ScrapjackPlugin : BaseUnityPlugin
    {
        public const string GUID = "com.scrapjack.survivor";
        public const string NAME = "Scrapjack";
        public const string VERSION = "0.1.1";

        public static GameObject BodyPrefab;
        public static GameObject DisplayPrefab;
        public static GameObject MasterPrefab;

        /// <summary>
        /// Static so JetpackController and JetBoost can read them at runtime; they are null until
        /// Awake binds them.
        /// </summary>
        public static BepInEx.Configuration.ConfigEntry<float> JetFuelSeconds;
        public static BepInEx.Configuration.ConfigEntry<float> JetHoverRiseSpeed;
        public static BepInEx.Configuration.ConfigEntry<float> BoostSpeed;

        /// <summary>
        /// Found by type rather than by name: the first instance field of GenericSkill whose type
        /// is SkillFamily. First throws during type initialization if there is none.
        /// </summary>
        static readonly FieldInfo SkillFamilyField = typeof(GenericSkill)
            .GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
            .First(f => f.FieldType == typeof(SkillFamily));

        void Awake()
        {
            // If the entry already exists in the config file, Bind returns the stored value, so
            // these defaults apply only when the entry is first created.
            JetFuelSeconds = Config.Bind("Jetpack", "Hover fuel (seconds)", 4f,
                "How long you can hover before the tank runs dry.");
            JetHoverRiseSpeed = Config.Bind("Jetpack", "Hover rise speed", 11f,
                "Upward speed while holding Jump in the air.");
            BoostSpeed = Config.Bind("Jetpack", "Boost speed", 76f,
                "Launch speed of the Jet Boost utility.");

            // Must run before any skill state fires, since the states read the Assets fields.
            Assets.Load();
            CreateBody();
            CreateSkills();
            CreateSurvivor();
            AddTokens();
            Logger.LogInfo(NAME + " loaded.");
        }

        /// <summary>
        /// Blocks until the addressable has loaded, so callers receive the prefab directly.
        /// </summary>
        static GameObject Load(string key) =>
            Addressables.LoadAssetAsync<GameObject>(key).WaitForCompletion();

        void CreateBody()
        {
            // The final true registers the clone as a networked prefab; the display clone below
            // passes false.
            BodyPrefab = PrefabAPI.InstantiateClone(
                Load(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Commando.CommandoBody_prefab),
                "ScrapjackBody", true);
            var body = BodyPrefab.GetComponent<CharacterBody>();
            body.baseNameToken = "SCRAPJACK_NAME";
            body.subtitleNameToken = "SCRAPJACK_SUBTITLE";
            body.bodyColor = new Color(0.95f, 0.55f, 0.15f);
            body.baseMaxHealth = 100f;
            body.levelMaxHealth = 30f;
            body.baseRegen = 1f;
            body.levelRegen = 0.2f;
            body.baseDamage = 12f;
            body.levelDamage = 2.4f;
            body.baseMoveSpeed = 7.5f;
            body.baseArmor = 0f;
            body.baseJumpCount = 1;
            // The IgnoreFallDamage flag is what backs the fall-damage immunity named in the
            // passive text.
            body.bodyFlags |= CharacterBody.BodyFlags.IgnoreFallDamage;
            // Added to the prefab, so every spawned body gets its own jetpack instance and state.
            BodyPrefab.AddComponent<JetpackController>();

            DisplayPrefab = PrefabAPI.InstantiateClone(
                Load(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Commando.CommandoDisplay_prefab),
                "ScrapjackDisplay", false);

            MasterPrefab = PrefabAPI.InstantiateClone(
                Load(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Commando.CommandoMonsterMaster_prefab),
                "ScrapjackMonsterMaster", true);
            // The cloned master must point at the new body, or AI copies would spawn as Commando.
            MasterPrefab.GetComponent<CharacterMaster>().bodyPrefab = BodyPrefab;

            ContentAddition.AddBody(BodyPrefab);
            ContentAddition.AddMaster(MasterPrefab);
        }

        void CreateSkills()
        {
            // Reads each slot's first variant icon before SetFamily replaces the families, so the
            // new skills reuse Commando's icons.
            Sprite Icon(GenericSkill s) => s.skillFamily.variants[0].skillDef.icon;
            var locator = BodyPrefab.GetComponent<SkillLocator>();
            var icoPrimary = Icon(locator.primary);
            var icoSecondary = Icon(locator.secondary);
            var icoUtility = Icon(locator.utility);
            var icoSpecial = Icon(locator.special);

            // MakeSkill takes the slot, state machine, cooldown in seconds, max stock, icon and
            // priority. The primary has no cooldown and, with mustKeyPress cleared, keeps firing
            // while held.
            var primaryDef = MakeSkill<States.FireScrapBlaster>("PRIMARY", "Weapon", 0f, 1, icoPrimary, EntityStates.InterruptPriority.Any);
            primaryDef.mustKeyPress = false;
            var secondaryDef = MakeSkill<States.FirePocketRocket>("SECONDARY", "Weapon", 4f, 4, icoSecondary, EntityStates.InterruptPriority.Skill);
            // Runs on the Body machine, so it neither waits on nor interrupts the Weapon machine's
            // states.
            var utilityDef = MakeSkill<States.JetBoost>("UTILITY", "Body", 3.5f, 3, icoUtility, EntityStates.InterruptPriority.PrioritySkill);
            // Boosting neither cancels sprint nor is cancelled by it, and it does not count as
            // combat.
            utilityDef.isCombatSkill = false;
            utilityDef.cancelSprintingOnActivation = false;
            utilityDef.canceledFromSprinting = false;
            var specialDef = MakeSkill<States.ChargeOverkill>("SPECIAL", "Weapon", 10f, 1, icoSpecial, EntityStates.InterruptPriority.PrioritySkill);
            // the charge state moves on to this one, so it must be registered too
            ContentAddition.AddEntityState<States.FireOverkill>(out _);

            // One variant per family, so the loadout offers no alternatives.
            SetFamily(locator.primary, "ScrapjackPrimaryFamily", primaryDef);
            SetFamily(locator.secondary, "ScrapjackSecondaryFamily", secondaryDef);
            SetFamily(locator.utility, "ScrapjackUtilityFamily", utilityDef);
            SetFamily(locator.special, "ScrapjackSpecialFamily", specialDef);

            // The passive entry only supplies name, text and icon; the behaviour comes from
            // JetpackController.
            locator.passiveSkill.enabled = true;
            locator.passiveSkill.skillNameToken = "SCRAPJACK_PASSIVE_NAME";
            locator.passiveSkill.skillDescriptionToken = "SCRAPJACK_PASSIVE_DESCRIPTION";
            locator.passiveSkill.icon = icoUtility;
        }

        /// <summary>
        /// Registers state T and builds a SkillDef that uses and recharges one stock at a time. For
        /// example, the secondary has 4 stocks and a 4 s cooldown, so it regains one rocket every 4
        /// s up to four. fullRestockOnAssign fills every stock when the skill is assigned.
        /// </summary>
        static SkillDef MakeSkill<T>(string slot, string machine, float cooldown, int stock, Sprite icon, EntityStates.InterruptPriority priority)
            where T : EntityStates.EntityState
        {
            ContentAddition.AddEntityState<T>(out _);
            var def = ScriptableObject.CreateInstance<SkillDef>();
            def.name = NAME + slot;
            def.skillName = NAME + slot;
            // Keys follow SCRAPJACK_<slot>_NAME and _DESCRIPTION, and AddTokens must register
            // exactly these.
            def.skillNameToken = "SCRAPJACK_" + slot + "_NAME";
            def.skillDescriptionToken = "SCRAPJACK_" + slot + "_DESCRIPTION";
            def.icon = icon;
            def.activationState = new EntityStates.SerializableEntityStateType(typeof(T));
            def.activationStateMachineName = machine;
            def.baseRechargeInterval = cooldown;
            def.baseMaxStock = stock;
            def.rechargeStock = 1;
            def.requiredStock = 1;
            def.stockToConsume = 1;
            def.interruptPriority = priority;
            def.isCombatSkill = true;
            def.canceledFromSprinting = false;
            def.cancelSprintingOnActivation = true;
            def.mustKeyPress = true;
            def.fullRestockOnAssign = true;
            def.beginSkillCooldownOnSkillEnd = false;
            def.resetCooldownTimerOnUse = false;
            def.dontAllowPastMaxStocks = false;
            ContentAddition.AddSkillDef(def);
            return def;
        }

        static void SetFamily(GenericSkill skill, string name, params SkillDef[] defs)
        {
            var family = ScriptableObject.CreateInstance<SkillFamily>();
            family.name = name;
            family.variants = defs.Select(d => new SkillFamily.Variant
            {
                skillDef = d,
                viewableNode = new ViewablesCatalog.Node(d.skillNameToken, false, null)
            }).ToArray();
            // Sets the family on the cloned prefab's GenericSkill through reflection, replacing
            // Commando's family on that clone.
            SkillFamilyField.SetValue(skill, family);
            ContentAddition.AddSkillFamily(family);
        }

        void CreateSurvivor()
        {
            var def = ScriptableObject.CreateInstance<SurvivorDef>();
            def.name = NAME;
            def.cachedName = NAME;
            def.bodyPrefab = BodyPrefab;
            def.displayPrefab = DisplayPrefab;
            def.primaryColor = new Color(0.95f, 0.55f, 0.15f);
            def.displayNameToken = "SCRAPJACK_NAME";
            def.descriptionToken = "SCRAPJACK_DESCRIPTION";
            def.outroFlavorToken = "SCRAPJACK_OUTRO";
            def.mainEndingEscapeFailureFlavorToken = "SCRAPJACK_FAIL";
            // The sort value sets this survivor's place in the selection list relative to other
            // survivors' values.
            def.desiredSortPosition = 100f;
            ContentAddition.AddSurvivorDef(def);
        }

        void AddTokens()
        {
            LanguageAPI.Add("SCRAPJACK_NAME", NAME);
            LanguageAPI.Add("SCRAPJACK_SUBTITLE", "Bolt-Bucket Bounty Hunter");
            // The damage figures in the texts repeat the coefficients in the states (1.25, 4.4,
            // 2.5, 14) and must be changed together.
            LanguageAPI.Add("SCRAPJACK_DESCRIPTION",
                "Scrapjack is a pint-sized salvager with an oversized arsenal and a jetpack held together by tape." +
                "<color=#CCD3E0>\n\n< ! > Hold Jump in the air to hover. Fuel refills on the ground." +
                "\n\n< ! > Pocket Rocket kicks you backwards: aim down mid-air for a rocket jump." +
                "\n\n< ! > Jet Boost scorches anything at the launch point. Use it to escape or to dive in." +
                "\n\n< ! > Overkill Cannon pierces everything in a line.</color>\n");
            LanguageAPI.Add("SCRAPJACK_OUTRO", "..and so they left, already planning the next heist.");
            LanguageAPI.Add("SCRAPJACK_FAIL", "..and so they vanished, still owed money.");

            LanguageAPI.Add("SCRAPJACK_PASSIVE_NAME", "Duct-Tape Jetpack");
            LanguageAPI.Add("SCRAPJACK_PASSIVE_DESCRIPTION", "Hold <style=cIsUtility>Jump</style> in the air to <style=cIsUtility>fly</style> and steer freely. Fuel refills on the ground. <style=cIsUtility>Immune to fall damage</style>.");
            LanguageAPI.Add("SCRAPJACK_PRIMARY_NAME", "Scrap Blaster");
            LanguageAPI.Add("SCRAPJACK_PRIMARY_DESCRIPTION", "Rapidly fire a blaster for <style=cIsDamage>125% damage</style>.");
            LanguageAPI.Add("SCRAPJACK_SECONDARY_NAME", "Pocket Rocket");
            LanguageAPI.Add("SCRAPJACK_SECONDARY_DESCRIPTION", "Fire an explosive rocket for <style=cIsDamage>440% damage</style>. The recoil <style=cIsUtility>pushes you back</style>. Holds 4 charges.");
            LanguageAPI.Add("SCRAPJACK_UTILITY_NAME", "Jet Boost");
            LanguageAPI.Add("SCRAPJACK_UTILITY_DESCRIPTION", "<style=cIsUtility>Blast off hard</style> in the direction you're moving, scorching nearby enemies for <style=cIsDamage>250% damage</style>. <style=cIsUtility>Briefly invulnerable</style>. Holds 3 charges.");
            LanguageAPI.Add("SCRAPJACK_SPECIAL_NAME", "Overkill Cannon");
            LanguageAPI.Add("SCRAPJACK_SPECIAL_DESCRIPTION", "Charge up, then fire a <style=cIsDamage>wide, piercing</style> beam for <style=cIsDamage>1400% damage</style>.");
        }
    }

    /// <summary>
    /// Every field is null until Load runs from the plugin's Awake.
    /// </summary>
    public static class Assets
    {
        public static GameObject BlasterTracer;
        public static GameObject BlasterHit;
        public static GameObject Muzzle;
        public static GameObject RocketProjectile;
        public static GameObject BoostBlast;
        public static GameObject JetPuff;
        public static GameObject OverkillTracer;
        public static GameObject OverkillHit;
        public static GameObject OverkillMuzzle;

        static GameObject Load(string key) =>
            Addressables.LoadAssetAsync<GameObject>(key).WaitForCompletion();

        public static void Load()
        {
            BlasterTracer = Load(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Commando.TracerCommandoDefault_prefab);
            BlasterHit = Load(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Commando.HitsparkCommando_prefab);
            Muzzle = Load(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Common_VFX.Muzzleflash1_prefab);
            RocketProjectile = Load(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Toolbot.ToolbotGrenadeLauncherProjectile_prefab);
            BoostBlast = Load(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Common_VFX.OmniExplosionVFXQuick_prefab);
            JetPuff = Load(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Common_VFX.CharacterLandImpact_prefab);
            OverkillTracer = Load(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Golem.TracerGolem_prefab);
            // OverkillHit loads the same address as BlasterHit.
            OverkillHit = Load(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Commando.HitsparkCommando_prefab);
            OverkillMuzzle = Load(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Commando.MuzzleflashFMJ_prefab);
        }
    }
}
