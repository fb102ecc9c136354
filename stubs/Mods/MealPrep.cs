// Stand-in for a chef mod: it sets up a networked meal-prep station ("MealPrep") in the Bazaar.
using BepInEx;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace ChefMealPrep
{
    [BepInPlugin(GUID, "ChefMealPrep", "0.0.1")]
    public class ChefPlugin : BaseUnityPlugin
    {
        public const string GUID = "chef.mealprep";

        void Awake() { Stage.onServerStageBegin += OnServerStageBegin; }

        static void OnServerStageBegin(Stage stage)
        {
            if (!stage || !stage.sceneDef || stage.sceneDef.cachedName != "bazaar") return;
            var go = new GameObject("MealPrep", typeof(NetworkIdentity));
            go.transform.position = new Vector3(12f, 0f, -4f);
            NetworkServer.Spawn(go);
        }
    }
}
