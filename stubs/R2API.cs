/*
 * Small working replacement for the R2API library, which no registry serves: PrefabAPI copies and
 * names a prefab, ContentAddition keeps what the plug-in adds for the game, LanguageAPI keeps each
 * token's text.
 */
using System.Collections.Generic;
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace R2API
{
    public static class PrefabAPI
    {
        /// <summary>There is no network here, so registerNetwork changes nothing.</summary>
        public static GameObject InstantiateClone(GameObject g, string nameToSet, bool registerNetwork)
        {
            var clone = Object.Instantiate(g);
            clone.name = nameToSet;
            return clone;
        }
    }

    public static class ContentAddition
    {
        public static readonly List<GameObject> Bodies = new List<GameObject>();
        public static readonly List<GameObject> Masters = new List<GameObject>();
        public static readonly List<System.Type> EntityStates = new List<System.Type>();
        public static readonly List<SkillDef> SkillDefs = new List<SkillDef>();
        public static readonly List<SkillFamily> SkillFamilies = new List<SkillFamily>();
        public static readonly List<SurvivorDef> SurvivorDefs = new List<SurvivorDef>();

        public static void AddBody(GameObject bodyPrefab) => Bodies.Add(bodyPrefab);
        public static void AddMaster(GameObject masterPrefab) => Masters.Add(masterPrefab);
        public static void AddSkillDef(SkillDef skillDef) => SkillDefs.Add(skillDef);
        public static void AddSkillFamily(SkillFamily skillFamily) => SkillFamilies.Add(skillFamily);
        public static void AddSurvivorDef(SurvivorDef survivorDef) => SurvivorDefs.Add(survivorDef);

        public static void AddEntityState<T>(out bool wasAdded) where T : EntityState
        {
            wasAdded = !EntityStates.Contains(typeof(T));
            if (wasAdded) EntityStates.Add(typeof(T));
        }
    }

    public static class LanguageAPI
    {
        public static readonly Dictionary<string, string> Texts = new Dictionary<string, string>();

        public static void Add(string key, string value) => Texts[key] = value;
    }
}
