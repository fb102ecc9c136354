/*
 * Runs each player's conversation with Newt on the server and mirrors the outcome to clients.
 * Counters keyed by the inventory's net id walk a player through a two-step intro. After that,
 * each stage visit allows one stage line, sometimes a second line of lore or a rock hint, and once
 * per run a trade reminder two stages after the trade intro. Intro and Chat speak through
 * NewtVoice, animate Newt and end with Sync, so the clients' PearlTrader prompts match the server.
 */
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using R2API.Networking.Interfaces;
using RoR2;
using RoR2.ExpansionManagement;
using UnityEngine;
using UnityEngine.Networking;

namespace NewtsBargain;

internal static class Talk
{
    internal const string Context = "Talk to Newt";

    /// <summary>
    /// The dictionaries without the client prefix are server state; the client ones hold the last
    /// flags received through ClientState.
    /// </summary>
    private static readonly Dictionary<uint, int> introStep = new();
    private static readonly Dictionary<uint, int> toldAtStage = new();
    private static readonly HashSet<uint> reminded = new();
    private static readonly Dictionary<uint, int> talksThisVisit = new();
    /// <summary>
    /// Lore is tracked by Tongue text across all players, so each lore line is spoken at most once
    /// per run.
    /// </summary>
    private static readonly HashSet<string> loreSaid = new();
    private static readonly Dictionary<uint, int> metAtStage = new();
    private static readonly Dictionary<uint, bool> loreNext = new();
    private static readonly Dictionary<uint, bool> hintNext = new();
    private static readonly Dictionary<uint, bool> clientIntro = new();
    private static readonly Dictionary<uint, bool> clientChat = new();
    private static readonly Dictionary<uint, bool> clientFirst = new();

    internal static void ClientState(uint key, bool intro, bool chat, bool first)
    {
        clientIntro[key] = intro;
        clientChat[key] = chat;
        clientFirst[key] = first;
    }

    internal static void Init()
    {
        // Client copies are wiped each run, and the chat and first flags also each stage, so until
        // the server syncs again the client checks fall back to true.
        Run.onRunStartGlobal += _ =>
        {
            clientIntro.Clear(); clientChat.Clear();
            loreNext.Clear(); hintNext.Clear();
        };
        Stage.onStageStartGlobal += _ =>
        {
            clientChat.Clear();
            clientFirst.Clear();
        };
        Run.onRunStartGlobal += _ =>
        {
            introStep.Clear();
            toldAtStage.Clear();
            reminded.Clear();
            talksThisVisit.Clear();
            loreSaid.Clear();
            metAtStage.Clear();
        };
        // A new stage gives every player a fresh visit, with one stage line and possibly a
        // follow-up.
        Stage.onServerStageBegin += _ =>
        {
            talksThisVisit.Clear();
            loreNext.Clear();
            hintNext.Clear();
        };
    }

    /// <summary>
    /// Returns 0 for a missing inventory or one without a NetworkIdentity, so all such inventories
    /// share one key.
    /// </summary>
    private static uint Key(Inventory inv)
    {
        var ni = inv ? inv.GetComponent<NetworkIdentity>() : null;
        return ni ? ni.netId.Value : 0;
    }

    internal static bool NeedsIntro(Inventory inv)
    {
        if (!inv || !Plugin.NewtSpeaks.Value) return false;
        // A client with no synced value assumes true, so the prompt stays available until the
        // server says otherwise.
        if (!NetworkServer.active)
            return !clientIntro.TryGetValue(Key(inv), out var pending) || pending;
        // Step 0 means not yet met and 1 means the greeting was given; after the trade intro the
        // step reaches 2 and NeedsIntro turns false.
        introStep.TryGetValue(Key(inv), out int step);
        return step < 2;
    }

    private static bool ReminderDue(Inventory inv)
    {
        uint key = Key(inv);
        // Due once per run, two clears after the trade intro: a player told at stage 3 is due from
        // stageClearCount 5 until Chat records the reminder.
        return !reminded.Contains(key) && toldAtStage.TryGetValue(key, out int told)
            && Run.instance && Run.instance.stageClearCount >= told + 2;
    }

    internal static bool FirstOfVisit(Inventory inv)
    {
        if (!inv || !Plugin.NewtSpeaks.Value) return false;
        if (!NetworkServer.active)
            return !clientFirst.TryGetValue(Key(inv), out var fresh) || fresh;
        if (ReminderDue(inv)) return true;
        talksThisVisit.TryGetValue(Key(inv), out int talks);
        return talks == 0;
    }

    internal static bool CanChat(Inventory inv)
    {
        if (!inv || !Plugin.NewtSpeaks.Value) return false;
        if (!NetworkServer.active)
            return !clientChat.TryGetValue(Key(inv), out var chat) || chat;
        if (ReminderDue(inv)) return true;
        talksThisVisit.TryGetValue(Key(inv), out int n);
        if (n == 0) return true;
        // A second talk is allowed only when the first one rolled lore or a hint; once n reaches
        // 2, chat stays closed until the next stage.
        return n == 1 && loreNext.TryGetValue(Key(inv), out var l) && l;
    }

    internal static void Sync(Inventory inv)
    {
        try
        {
            if (!NetworkServer.active || !inv) return;
            // The flags are computed from server state and broadcast to all clients, which file
            // them under the same key.
            new NewtTalkState(Key(inv), NeedsIntro(inv), CanChat(inv),
                FirstOfVisit(inv)).Send(R2API.Networking.NetworkDestination.Clients);
        }
        catch (System.Exception e)
        {
            Plugin.Log.LogError(e);
        }
    }

    /// <summary>
    /// True on the stage where the greeting was given, which keeps lore and rock hints off that
    /// first visit.
    /// </summary>
    private static bool IntroVisit(Inventory inv)
        => Run.instance && metAtStage.TryGetValue(Key(inv), out int met)
            && Run.instance.stageClearCount == met;

    private static void Animate()
    {
        // Newt's body is found as NewtVoice.Send finds it: the first whose name starts with ShopkeeperBody.
        foreach (CharacterBody body in CharacterBody.readOnlyInstancesList)
            if (body && body.name.StartsWith("ShopkeeperBody", System.StringComparison.Ordinal))
            {
                NewtFxMessage.Send(body.gameObject, 3);
                break;
            }
    }

    private static NetworkUser UserOf(Inventory inv)
    {
        var master = inv ? inv.GetComponent<CharacterMaster>() : null;
        return master && master.playerCharacterMasterController
            ? master.playerCharacterMasterController.networkUser : null;
    }

    internal static void Intro(Interactor who, Inventory inv)
    {
        uint key = Key(inv);
        introStep.TryGetValue(key, out int step);
        // The step is advanced before speaking, and the old value picks the line: 0 gives the
        // character greeting, anything else the trade intro.
        introStep[key] = step + 1;
        Animate();
        var user = UserOf(inv);
        if (step == 0)
        {
            // Records the meeting stage for IntroVisit. The greeting follows the interactor's
            // body, not the inventory owner's.
            metAtStage[key] = Run.instance ? Run.instance.stageClearCount : 0;
            var body = who ? who.GetComponent<CharacterBody>() : null;
            string bodyName = body ? BodyCatalog.GetBodyName(body.bodyIndex) : string.Empty;
            NewtVoice.Say(new[] { CharacterLine(bodyName ?? string.Empty) }, user: user);
        }
        else
        {
            NewtVoice.Say(NewtVoice.TradeIntro, user: user, keep: true);
            toldAtStage[key] = Run.instance ? Run.instance.stageClearCount : 0;
        }
        Sync(inv);
    }

    internal static void Chat(Inventory inv)
    {
        uint key = Key(inv);
        // The reminder comes first and does not count as a talk, so the regular stage line is
        // still available afterwards.
        if (ReminderDue(inv))
        {
            reminded.Add(key);
            Animate();
            NewtVoice.Say(NewtVoice.TradeIntro, user: UserOf(inv), keep: true);
            Sync(inv);
            return;
        }
        talksThisVisit.TryGetValue(key, out int talked);
        talksThisVisit[key] = talked + 1;
        Animate();
        var user = UserOf(inv);
        if (talked == 0)
        {
            NewtVoice.Say(StageLineFor(inv, key), user: user);
            // Because of the && order, RockHint.Rolls and its random draw run only outside the
            // intro visit.
            bool askRock = !IntroVisit(inv) && RockHint.Rolls(inv);
            hintNext[key] = askRock;
            // A rock hint always opens a second talk; otherwise lore does, with LoreChance percent
            // odds, so 25 passes for Random.Range values 0 to 24.
            loreNext[key] = askRock || (!IntroVisit(inv) && LoreCandidates().Count > 0
                && Random.Range(0, 100) < Plugin.LoreChance.Value);
        }
        else if (talked == 1)
        {
            if (hintNext.TryGetValue(key, out var hint) && hint)
            {
                NewtVoice.Say(NewtVoice.RockHintLines, user: user);
                RockHint.Said();
            }
            else
            {
                var lore = LorePool();
                if (lore.Length > 0) NewtVoice.Say(lore, user: user);
            }
            // Both flags are cleared after the second talk, so CanChat turns false for the rest of
            // the stage.
            loreNext[key] = false;
            hintNext[key] = false;
        }
        Sync(inv);
    }

    private static Line CharacterLine(string bodyName)
    {
        // Artificer's line depends on whether every user has it unlocked and whether more than one
        // network user is present.
        if (bodyName == "MageBody")
        {
            if (!EveryoneHasArtificer()) return NewtVoice.ArtificerStillFrozen;
            return NetworkUser.readOnlyInstancesList.Count > 1
                ? NewtVoice.ArtificerWithCompany : NewtVoice.ArtificerAlone;
        }
        if (NewtVoice.CharacterLines.TryGetValue(bodyName, out var own)) return own;
        // Body names missing from the table fall back by substring to the Chirr or Heretic
        // entries, then to the generic new-face line.
        if (bodyName.IndexOf("Chirr", System.StringComparison.OrdinalIgnoreCase) >= 0
            && NewtVoice.CharacterLines.TryGetValue("ChirrBody", out own)) return own;
        if (bodyName.IndexOf("Heretic", System.StringComparison.OrdinalIgnoreCase) >= 0
            && NewtVoice.CharacterLines.TryGetValue("HereticBody", out own)) return own;
        return NewtVoice.NewFace;
    }

    private static Line[] StageLineFor(Inventory inv, uint k)
    {
        var master = inv ? inv.GetComponent<CharacterMaster>() : null;
        var body = master ? master.GetBody() : null;
        string bodyName = body ? BodyCatalog.GetBodyName(body.bodyIndex) : string.Empty;
        int stage = Run.instance ? Run.instance.stageClearCount : 1;
        if (stage < 5)
        {
            var own = OwnLines(NewtVoice.CharacterStage, bodyName ?? string.Empty);
            // Per-character stage lines are indexed by stage minus one, clamped to 0..3: stages 0
            // and 1 use entry 0, and stage 4 uses entry 3.
            return own != null ? new[] { own[System.Math.Max(0, System.Math.Min(3, stage - 1))] } : StageLines();
        }
        var loop = OwnLines(NewtVoice.CharacterLoop, bodyName ?? string.Empty);
        if (loop == null) return NewtVoice.TalkLoop;
        // Loop lines repeat every five stages: stage 6 gives cycle 1 and entry 0, stage 9 gives
        // entry 3, and stage 10 gives cycle 0, also entry 3.
        int cycle = stage % 5;
        return loop[cycle == 0 ? 3 : cycle - 1];
    }

    /// <summary>
    /// Uses the same body-name fallback as CharacterLine without the Artificer case; null means the
    /// character has no lines of its own.
    /// </summary>
    private static T OwnLines<T>(Dictionary<string, T> table, string bodyName) where T : class
    {
        if (table.TryGetValue(bodyName, out var own)) return own;
        if (bodyName.IndexOf("Chirr", System.StringComparison.OrdinalIgnoreCase) >= 0
            && table.TryGetValue("ChirrBody", out own)) return own;
        if (bodyName.IndexOf("Heretic", System.StringComparison.OrdinalIgnoreCase) >= 0
            && table.TryGetValue("HereticBody", out own)) return own;
        return null;
    }

    private static Line[] StageLines()
    {
        int stage = Run.instance ? Run.instance.stageClearCount : 1;
        if (stage >= 5) return NewtVoice.TalkLoop;
        if (stage == 4) return NewtVoice.TalkStage45;
        if (stage >= 2) return NewtVoice.TalkStage23;
        return NewtVoice.TalkStage1;
    }

    private static Line[] LorePool()
    {
        var pool = LoreCandidates();
        if (pool.Count == 0) return System.Array.Empty<Line>();
        var pick = pool[Random.Range(0, pool.Count)];
        // Marking the pick's Tongue removes it from LoreCandidates for the rest of the run.
        loreSaid.Add(pick.Tongue);
        return new[] { pick };
    }

    private static System.Collections.Generic.List<Line> LoreCandidates()
    {
        var list = new System.Collections.Generic.List<Line>();
        foreach (var item in NewtVoice.Lore)
        {
            // Skips lines already said, lines whose expansion isn't enabled in this run, and lines
            // that need every user to own Artificer when someone doesn't.
            if (loreSaid.Contains(item.line.Tongue)) continue;
            if (item.dlc != null && !Dlc(item.dlc)) continue;
            if (item.needsArtificerFree && !EveryoneHasArtificer()) continue;
            list.Add(item.line);
        }
        return list;
    }

    internal static bool Dlc(string name)
    {
        try
        {
            var run = Run.instance;
            if (!run) return false;
            // Matches an ExpansionDef by name; having no run, finding no match or hitting an error
            // all give false.
            foreach (var def in ExpansionCatalog.expansionDefs)
                if (def && def.name == name) return run.IsExpansionEnabled(def);
        }
        catch (System.Exception e)
        {
            Plugin.Log.LogError(e);
        }
        return false;
    }

    private static readonly FieldInfo unlockablesField
        = AccessTools.Field(typeof(NetworkUser), "unlockables");

    internal static bool EveryoneHasArtificer()
    {
        try
        {
            var artificer = UnlockableCatalog.GetUnlockableDef("Characters.Mage");
            // An unknown unlockable, a missing field or any error counts as everyone having it,
            // and users whose list can't be read are skipped.
            if (!artificer || unlockablesField == null) return true;
            foreach (var user in NetworkUser.readOnlyInstancesList)
            {
                var owned = unlockablesField.GetValue(user) as System.Collections.Generic.List<UnlockableDef>;
                if (owned != null && !owned.Contains(artificer)) return false;
            }
        }
        catch (System.Exception e)
        {
            Plugin.Log.LogError(e);
        }
        return true;
    }
}
