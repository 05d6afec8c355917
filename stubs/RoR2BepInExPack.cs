/*
 * Stand-in for the address list of the game's assets in the RoR2BepInExPack library, which no
 * registry serves: each constant is the address of one asset, as the folder and file it names.
 */
namespace RoR2BepInExPack
{
    public static class GameAssetPathsBetter
    {
        public static class RoR2_Base_Commando
        {
            public const string CommandoBody_prefab = "RoR2/Base/Commando/CommandoBody.prefab";
            public const string CommandoDisplay_prefab = "RoR2/Base/Commando/CommandoDisplay.prefab";
            public const string CommandoMonsterMaster_prefab = "RoR2/Base/Commando/CommandoMonsterMaster.prefab";
            public const string TracerCommandoDefault_prefab = "RoR2/Base/Commando/TracerCommandoDefault.prefab";
            public const string HitsparkCommando_prefab = "RoR2/Base/Commando/HitsparkCommando.prefab";
            public const string MuzzleflashFMJ_prefab = "RoR2/Base/Commando/MuzzleflashFMJ.prefab";
        }

        public static class RoR2_Base_Common_VFX
        {
            public const string Muzzleflash1_prefab = "RoR2/Base/Common/VFX/Muzzleflash1.prefab";
            public const string OmniExplosionVFXQuick_prefab = "RoR2/Base/Common/VFX/OmniExplosionVFXQuick.prefab";
            public const string CharacterLandImpact_prefab = "RoR2/Base/Common/VFX/CharacterLandImpact.prefab";
        }

        public static class RoR2_Base_Toolbot
        {
            public const string ToolbotGrenadeLauncherProjectile_prefab = "RoR2/Base/Toolbot/ToolbotGrenadeLauncherProjectile.prefab";
        }

        public static class RoR2_Base_Golem
        {
            public const string TracerGolem_prefab = "RoR2/Base/Golem/TracerGolem.prefab";
        }
    }
}
