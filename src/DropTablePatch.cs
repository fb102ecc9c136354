/*
 * Keeps Elegy out of the run's stock drop lists while Plugin.OnlyFromNewt is on, and can let lunar
 * pods roll it instead. After Run.BuildDropTable builds its lists, a postfix strips Elegy's pickup
 * from every List<PickupIndex> field on Run. It then invokes PickupDropTable.RegenerateAll, and
 * that method's prefix strips again, so the tables are rebuilt from the stripped lists.
 * LunarPodPatch runs after ChestBehavior.Roll on the server and may swap a lunar pod's rolled
 * pickup for Elegy.
 */
namespace NewtsBargain
{
    using System.Collections.Generic;
    using System.Reflection;
    using HarmonyLib;
    using RoR2;
    using UnityEngine;
    using UnityEngine.Networking;

    // Every field on Run that holds a PickupIndex list, so the strip can't be missed by rename.
    internal static class ElegyLists
    {
        internal static void Strip(Run run)
        {
            if (!run || !Plugin.OnlyFromNewt.Value)
                return;

            EquipmentIndex elegy = EquipmentCatalog.FindEquipmentIndex(Plugin.ElegyName);
            if (elegy == EquipmentIndex.None)
                return;

            // Everywhere=true means the stock drop chance is already in play.
            if (Plugin.Everywhere.Value && run.IsEquipmentAvailable(elegy))
                return;

            PickupIndex pickup = PickupCatalog.FindPickupIndex(elegy);
            foreach (FieldInfo field in typeof(Run).GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                // Only fields typed exactly as List<PickupIndex> qualify, and a field holding null
                // fails the type test on the next step.
                if (field.FieldType != typeof(List<PickupIndex>))
                    continue;
                if (!(field.GetValue(run) is List<PickupIndex> list))
                    continue;
                // RemoveAll drops every copy, so a list holding Elegy twice loses both, and a list
                // without it is unchanged.
                list.RemoveAll(p => p == pickup);
            }
        }
    }

    // Strips Elegy again whenever the drop tables are regenerated.
    [HarmonyPatch(typeof(PickupDropTable), nameof(PickupDropTable.RegenerateAll))]
    internal static class DropTableRegenPatch
    {
        /// <summary>
        /// Stripping before regeneration keeps Elegy out of the rebuilt tables whichever caller
        /// triggers RegenerateAll.
        /// </summary>
        private static void Prefix(Run __0)
        {
            try { ElegyLists.Strip(__0); }
            catch (System.Exception e) { Plugin.Log.LogError(e); }
        }
    }

    // Postfix so the strip lands after the stock lists are built.
    [HarmonyPatch(typeof(Run), nameof(Run.BuildDropTable))]
    internal static class DropTablePatch
    {
        /// <summary>
        /// Resolved once; if it isn't found this stays null, and the postfix still strips but skips
        /// the rebuild.
        /// </summary>
        private static readonly MethodInfo regenAll = AccessTools.Method(typeof(PickupDropTable), nameof(PickupDropTable.RegenerateAll));

        private static void Postfix(Run __instance)
        {
            try
            {
                // The RegenerateAll call that follows goes through the patched method, so
                // DropTableRegenPatch strips the lists once more before the tables are built.
                ElegyLists.Strip(__instance);

                // Rebuild the drop tables from the stripped lists.
                if ((regenAll != null) && Plugin.OnlyFromNewt.Value)
                    regenAll.Invoke(null, new object[] { __instance });
            }
            catch (System.Exception e) { Plugin.Log.LogError(e); }
        }
    }

    // Gives lunar pods outside the Bazaar a chance to hold Elegy.
    [HarmonyPatch(typeof(ChestBehavior), nameof(ChestBehavior.Roll))]
    internal static class LunarPodPatch
    {
        /// <summary>
        /// Found by name, so a non-public setter still resolves; if it is null the pod keeps its
        /// stock roll.
        /// </summary>
        private static readonly System.Reflection.MethodInfo setPickup = AccessTools.PropertySetter(typeof(ChestBehavior), "currentPickup");

        private static void Postfix(ChestBehavior __instance)
        {
            try
            {
                // Only the server rewrites rolls, and only with lunar pods enabled, Newt-only on
                // and Everywhere off.
                if (!NetworkServer.active || !Plugin.LunarPods.Value || !Plugin.OnlyFromNewt.Value || Plugin.Everywhere.Value)
                    return;

                // Pods are recognised by a case-insensitive "LunarChest" substring in the object's
                // name.
                if (!__instance || (__instance.gameObject.name.IndexOf("LunarChest", System.StringComparison.OrdinalIgnoreCase) < 0))
                    return;

                SceneDef scene = SceneCatalog.GetSceneDefForCurrentScene();
                // The Bazaar is excluded, as is any scene with no SceneDef.
                if (!scene || (scene.cachedName == "bazaar"))
                    return;

                Run run = Run.instance;
                EquipmentIndex elegy = EquipmentCatalog.FindEquipmentIndex(Plugin.ElegyName);
                if (!run || (elegy == EquipmentIndex.None) || !run.IsEquipmentAvailable(elegy))
                    return;

                // Weighted as one more entry in the lunar pool.
                int poolSize = (run.availableLunarCombinedDropList != null) ? run.availableLunarCombinedDropList.Count : 0;
                // With n entries in the lunar list, Elegy wins when the float falls below 1/(n+1);
                // for example, 9 entries give a 1 in 10 chance, and a null or empty list makes it
                // certain.
                if (run.treasureRng.nextNormalizedFloat >= (1f / (poolSize + 1)))
                    return;

                if (setPickup != null)
                    setPickup.Invoke(__instance, new object[] { new UniquePickup(PickupCatalog.FindPickupIndex(elegy)) });
            }
            catch (System.Exception e) { Plugin.Log.LogError(e); }
        }
    }
}
