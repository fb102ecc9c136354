namespace NewtsBargain
{
    using UnityEngine.Networking;

    using Object = UnityEngine.Object;

    // Looks for a networked object whose name starts with "MealPrep" in the current scene.
    internal static class ChefCompat
    {
        internal static bool ChefHere()
        {
            try
            {
                // Every NetworkIdentity in the scene is scanned on each call, and the name match
                // ignores case. Any exception is logged and read as false.
                foreach (NetworkIdentity id in Object.FindObjectsOfType<NetworkIdentity>())
                    if (id && id.gameObject.name.StartsWith("MealPrep", System.StringComparison.OrdinalIgnoreCase))
                        return true;
            }
            catch (System.Exception e) { Plugin.Log.LogError(e); }

            return false;
        }
    }
}
