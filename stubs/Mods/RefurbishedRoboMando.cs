// Stand-in for the RoboMando survivor mod: on every body that starts it tries to swap in its hidden skin, which fails on bodies that have none.
using System;
using System.Runtime.CompilerServices;
using BepInEx;
using RoR2;
using UnityEngine;

namespace RefurbishedRoboMando
{
    [BepInPlugin(GUID, "RefurbishedRoboMando", "0.0.1")]
    public class RoboMandoPlugin : BaseUnityPlugin
    {
        public const string GUID = "refurbished.robomando";

        void Awake() { CharacterBody.onBodyStartGlobal += body => HiddenSkin.ChangeSkin(body); }
    }

    public static class HiddenSkin
    {
        public const string SkinChild = "HiddenSkin";

        // Throws when the body's model has no hidden skin, which is so for every body of the game.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ChangeSkin(CharacterBody body)
        {
            Transform model = body && body.modelLocator ? body.modelLocator.modelTransform : null;
            Transform skin = model ? model.Find(SkinChild) : null;
            if (!skin) throw new InvalidOperationException("No hidden skin on " + (body ? body.name : "null"));
            skin.gameObject.SetActive(true);
        }
    }
}
