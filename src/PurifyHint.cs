namespace NewtsBargain
{
    using RoR2;
    using UnityEngine;

    internal static class PurifyHint
    {
        /// <summary>
        /// While true, TakeTurn gives no hint; it is cleared only when a run starts.
        /// </summary>
        internal static bool purifiedThisRun;

        // Set when someone holds a void item on arrival; stays set until the next run starts.
        internal static bool Unlocked;

        private static int hintsThisRun;

        private const float Chance = 0.25f;
        private const int MaxPerRun = 2;

        internal static void Init()
        {
            // All three are reset together so hint counts and flags never carry from one run into
            // the next.
            Run.onRunStartGlobal += _ => { purifiedThisRun = false; hintsThisRun = 0; Unlocked = false; };
        }

        internal static void NoteArrival()
        {
            if (SomeoneHasVoid())
                Unlocked = true;
        }

        // The first hint comes whenever someone holds a void item; later ones only
        // at Chance, and never more than MaxPerRun in a run.
        internal static bool TakeTurn()
        {
            // Any exception counts as no hint and leaves hintsThisRun unchanged.
            try
            {
                if (!Plugin.Purify.Value || purifiedThisRun || hintsThisRun >= MaxPerRun)
                    return false;
                if (!SomeoneHasVoid() || ((hintsThisRun > 0) && (Random.value >= Chance)))
                    return false;

                // The count rises only after every check passes, so refused turns never use up
                // MaxPerRun.
                hintsThisRun++;
                return true;
            }
            catch (System.Exception e) { Plugin.Log.LogError(e); return false; }
        }

        private static bool SomeoneHasVoid()
        {
            foreach (PlayerCharacterMasterController pc in PlayerCharacterMasterController.instances)
                if (pc && pc.master && Trade.HasVoidItem(pc.master.inventory))
                    return true;
            return false;
        }
    }
}
