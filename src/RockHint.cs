/*
 * Decides, at most once per run, whether Newt drops a hint about the tradable rock item, and
 * reports whether any player is carrying it. Rolls lets the hint through only on later stages and
 * only while nobody holds the rock or either flower item. Said then blocks further hints until the
 * next run starts.
 */
using RoR2;
using UnityEngine;

namespace NewtsBargain;

internal static class RockHint
{
    private const float Chance = 0.35f;
    private static bool hinted;

    internal static void Init()
    {
        Run.onRunStartGlobal += _ => hinted = false;
    }

    private static ItemIndex Find(string name) => ItemCatalog.FindItemIndex(name);

    /// <summary>
    /// The hint applies only when an item named TradableRock exists in the item catalog.
    /// </summary>
    private static bool Installed() => Find("TradableRock") != ItemIndex.None;

    private static bool SomeoneHas(ItemIndex i)
    {
        if (i == ItemIndex.None) return false;
        foreach (var pcmc in PlayerCharacterMasterController.instances)
            if (pcmc && pcmc.master && pcmc.master.inventory
                && pcmc.master.inventory.GetItemCountPermanent(i) > 0) return true;
        return false;
    }

    internal static bool CarriedNow()
    {
        try
        {
            return Installed() && SomeoneHas(Find("TradableRock"));
        }
        catch (System.Exception e)
        {
            Plugin.Log.LogError(e);
            return false;
        }
    }

    internal static bool Rolls(Inventory inv)
    {
        try
        {
            // Requires at least five stages cleared, and no hint already given this run.
            if (hinted || !inv || !Installed() || !Run.instance
                || Run.instance.stageClearCount < 5) return false;
            if (Run.instance.GetEventFlag("ER_PileOfDirtDropped")) return false;
            if (SomeoneHas(Find("TradableRock")) || SomeoneHas(Find("LunarFlower"))
                || SomeoneHas(Find("VoidFlower"))) return false;
            // Heretic players always get the hint once the checks above pass.
            if (IsHeretic(inv)) return true;
            int tiered = 0;
            foreach (var i in inv.itemAcquisitionOrder)
            {
                var def = ItemCatalog.GetItemDef(i);
                if (def && def.tier == ItemTier.Lunar)
                    tiered += inv.GetItemCountPermanent(i);
            }
            // Each permanent lunar item adds 8 percent to a 10 percent base, capped at 85: three
            // lunar items give 0.34, and ten would give 0.90 but are capped.
            float chance = Mathf.Min(0.85f, 0.10f + 0.08f * tiered);
            return Random.value < chance;
        }
        catch (System.Exception e)
        {
            Plugin.Log.LogError(e);
            return false;
        }
    }

    internal static void Said() => hinted = true;

    private static bool IsHeretic(Inventory inv)
    {
        var master = inv.GetComponent<CharacterMaster>();
        var body = master ? master.GetBody() : null;
        string bodyName = body ? BodyCatalog.GetBodyName(body.bodyIndex) : string.Empty;
        return (bodyName ?? string.Empty).IndexOf("Heretic", System.StringComparison.OrdinalIgnoreCase) >= 0
            || NewtVoice.HasAllHeresies(inv);
    }
}
