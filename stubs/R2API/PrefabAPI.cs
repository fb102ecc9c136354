// Stand-in for R2API's prefab module: PrefabAPI.InstantiateClone makes a renamed copy kept out of the scene.
using BepInEx;
using UnityEngine;
using UnityEngine.Networking;

namespace R2API
{
    [BepInPlugin(PrefabAPI.PluginGUID, PrefabAPI.PluginName, PrefabAPI.PluginVersion)]
    public sealed class PrefabPlugin : BaseUnityPlugin
    {
    }

    public static class PrefabAPI
    {
        public const string PluginGUID = "com.bepis.r2api.prefab";
        public const string PluginName = "R2API.Prefab";
        public const string PluginVersion = "1.0.0";

        // Out of the scene itself, so copies made under it don't wake up (no Awake, OnEnable or Start).
        private static GameObject holder;

        // A copy of g named exactly nameToSet that stays out of the scene (a prefab, at the root); with
        // registerNetwork it carries a NetworkIdentity so its copies can be spawned.
        public static GameObject InstantiateClone(this GameObject g, string nameToSet, bool registerNetwork = true)
        {
            if (!holder) holder = new GameObject("R2API prefab holder").MarkAsPrefab();
            GameObject clone = Object.Instantiate(g, holder.transform);
            clone.name = nameToSet;
            clone.MarkAsPrefab();
            clone.transform.SetParent(null);
            if (registerNetwork && !clone.GetComponent<NetworkIdentity>())
                clone.AddComponent<NetworkIdentity>();
            return clone;
        }
    }
}
