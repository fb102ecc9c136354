/*
 * Interactable that sends a player either to Newt's dialogue or to the pearl trade menu.
 */
using RoR2;
using UnityEngine;

namespace NewtsBargain;

public class PearlTrader : MonoBehaviour, IInteractable
{
    public string GetContextString(Interactor activator)
    {
        var inv = Trade.Inv(activator);
        // Checks run in the same order as OnInteractionBegin, so the prompt names the action that
        // will happen: an intro or a first talk this visit wins over trading.
        return Talk.NeedsIntro(inv) || Talk.FirstOfVisit(inv)
            ? Talk.Context
            : Trade.HasPearl(inv) ? TradeMenu.Context : Talk.Context;
    }

    public Interactability GetInteractability(Interactor activator)
    {
        var inv = Trade.Inv(activator);
        // Disabled only when the player needs no intro, holds no pearl and has nothing left to
        // say.
        return Talk.NeedsIntro(inv) || Trade.HasPearl(inv) || Talk.CanChat(inv)
            ? Interactability.Available : Interactability.Disabled;
    }

    public void OnInteractionBegin(Interactor activator)
    {
        // Clients return at once, and only the server runs the chosen action.
        if (!UnityEngine.Networking.NetworkServer.active) return;
        var inv = Trade.Inv(activator);
        if (Talk.NeedsIntro(inv)) Talk.Intro(activator, inv);
        else if (Talk.FirstOfVisit(inv)) Talk.Chat(inv);
        else if (Trade.HasPearl(inv)) TradeMenu.Open(gameObject, inv, null, activator);
        else if (Talk.CanChat(inv)) Talk.Chat(inv);
    }

    public bool ShouldIgnoreSpherecastForInteractibility(Interactor activator) => false;
    public bool ShouldShowOnScanner() => false;
    public bool ShouldProximityHighlight() => true;
    public int GetInteractablePriority(Interactor activator) => 0;
    public bool ShouldSpawnLesserInteractionRewards(Interactor activator) => false;
}
