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

        // A copy of g named exactly nameToSet that stays out of the scene (a prefab); with registerNetwork it
        // carries a NetworkIdentity so its copies can be spawned.
        public static GameObject InstantiateClone(this GameObject g, string nameToSet, bool registerNetwork = true)
        {
            GameObject clone = Object.Instantiate(g);
            clone.name = nameToSet;
            clone.MarkAsPrefab();
            if (registerNetwork && !clone.GetComponent<NetworkIdentity>())
                clone.AddComponent<NetworkIdentity>();
            return clone;
        }
    }
}
