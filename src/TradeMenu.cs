/*
 * Builds a server-side barter menu out of the command cube's pickup picker and runs the trade that
 * is picked. At load, Init clones the cube, strips its visuals and physics, turns off its stock
 * persistent listeners and swaps in a recolored panel. Open gathers the current offers into a
 * dictionary keyed by pickup, spawns a picker at Newt and routes the selected pickup back through
 * that dictionary into Do, which checks most trades again before running them. Harmony patches on
 * PickupPickerPanel pick out the cloned panel by name, turn off inspection, repaint it and write
 * each row's recipe tooltip, which BarterTooltipKeeper keeps in place. TitleShake animates the
 * title, and NewtPickerJanitor destroys the spawned picker once it is idle, too old or away from
 * the bazaar.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using HarmonyLib;
using R2API;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace NewtsBargain
{
    // The barter menu Newt opens when talked to: the command cube's own picker panel, recolored, listing
    // everything she can offer. Every line is a real pickup so the panel's own card and portrait carry the
    // rows; the mod only paints it and writes the recipe into each line's tooltip. Built once off the loaded
    // command cube; when it can't be built, Open falls back to trading Pearls outright.
    internal static class TradeMenu
    {
        /// <summary>
        /// Selects which trade routine Do runs for a picked row.
        /// </summary>
        private enum Kind { Elegy, Refine, Rock, Purify }

        /// <summary>
        /// One record per menu row, kept in Open's dictionary under the row's pickup. voidItem and
        /// result are only filled for Purify, and result is rolled when the menu opens, so a row's
        /// outcome is fixed for as long as that menu exists.
        /// </summary>
        private class Choice
        {
            public Kind kind;
            public ItemIndex voidItem = ItemIndex.None;
            public ItemIndex result = ItemIndex.None;
        }

        /// <summary>
        /// Blue is the light end of Recolor's gradient and the fill for coloredImages; DeepBlue is
        /// the dark end and the fill for darkColoredImages.
        /// </summary>
        static readonly Color Blue = new Color32(175, 200, 255, 255);
        static readonly Color DeepBlue = new Color32(76, 112, 176, 255);

        const string PaleBlue = "#C9DAFF";

        /// <summary>
        /// Null whenever setup failed or has not run yet; Open checks this to decide between the
        /// menu and the direct fallback trades.
        /// </summary>
        static GameObject pickerPrefab;
        static readonly HashSet<uint> openedThisVisit = new HashSet<uint>();

        /// <summary>
        /// Given to the picker as its contextString.
        /// </summary>
        internal const string Context = "Barter";

        // How the menu names itself on its title line, written straight in UI colors.
        internal const string TitleToken = "NEWTSBARGAIN_TRADE_TITLE";

        // The pickup offered for the stone, looked up once by its name token.
        static PickupIndex promise = PickupIndex.none;

        internal static void Init()
        {
            // The dot separators use #6F8FC4, which is the same 111/143/196 blue that Moon paints
            // the crescents beside the title.
            Unlock.Tokens[TitleToken] = "<color=#6F8FC4>·</color> <color=#A6E3FF>Barter with Newt</color> <color=#6F8FC4>·</color>";

            // A new stage clears the visit, and so does a new run.
            Stage.onServerStageBegin += stage => openedThisVisit.Clear();
            Run.onRunStartGlobal += run => openedThisVisit.Clear();

            // Setup runs once the game has loaded. Any exception along the way is logged and
            // leaves pickerPrefab null, so Open uses the fallback trades.
            RoR2Application.onLoad += () =>
            {
                try
                {
                    // WaitForCompletion blocks until the addressable is loaded, so the rest of the
                    // setup can use the cube straight away.
                    GameObject cube = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Command/CommandCube.prefab").WaitForCompletion();
                    if (!cube) { Plugin.Log.LogWarning("Command cube not found; Newt's trade menu is off."); return; }

                    // Passing true to PrefabAPI registers the clone as a network prefab, which
                    // NetworkServer.Spawn in Open needs so that clients can create it.
                    pickerPrefab = PrefabAPI.InstantiateClone(cube, "NewtTradePicker", true);
                    // Removed on the clone, which is not a scene object, so when it is spawned at
                    // Newt's position there is no visible or solid cube.
                    foreach (Renderer r in pickerPrefab.GetComponentsInChildren<Renderer>(true)) Object.DestroyImmediate(r);
                    foreach (Collider c in pickerPrefab.GetComponentsInChildren<Collider>(true)) Object.DestroyImmediate(c);
                    foreach (Light l in pickerPrefab.GetComponentsInChildren<Light>(true)) Object.DestroyImmediate(l);
                    // The cube's own particles: this isn't a use point, it's a menu, so strip them like the rest.
                    foreach (ParticleSystem ps in pickerPrefab.GetComponentsInChildren<ParticleSystem>(true)) Object.DestroyImmediate(ps);
                    foreach (Highlight h in pickerPrefab.GetComponentsInChildren<Highlight>(true)) Object.DestroyImmediate(h);
                    foreach (PingInfoProvider ping in pickerPrefab.GetComponentsInChildren<PingInfoProvider>(true)) Object.DestroyImmediate(ping);

                    // Everything else the menu does goes through this controller, so without one
                    // the prefab is dropped and Open falls back.
                    PickupPickerController picker = pickerPrefab.GetComponent<PickupPickerController>();
                    if (!picker) { Plugin.Log.LogWarning("Command cube has no picker; Newt's trade menu is off."); pickerPrefab = null; return; }

                    // Mute the stock handlers: they would grant the cube's items.
                    Mute(picker.onPickupSelected);
                    // Mute only reaches listeners wired into the prefab. The listener that Open
                    // adds at runtime still fires.
                    Mute(picker.onUniquePickupSelected);
                    Mute(picker.onServerInteractionBegin);

                    // The picker is spawned at Newt with no collider. The large cutoff keeps the
                    // panel from closing because of the player's distance from it.
                    picker.cutoffDistance = 10000f;
                    picker.contextString = Context;
                    // The recolored panel carries the name that IsOurPanel looks for, which is how
                    // the Harmony patches tell this menu apart from every other picker.
                    picker.panelPrefab = Recolor(picker.panelPrefab);
                }
                catch (Exception ex)
                {
                    Plugin.Log.LogError("Newt's trade menu failed to set up: " + ex);
                    pickerPrefab = null;
                }
            };
        }

        /// <summary>
        /// Switches off every persistent listener by index and leaves runtime listeners registered
        /// with AddListener untouched. A null event is ignored.
        /// </summary>
        static void Mute(UnityEngine.Events.UnityEventBase ev)
        {
            if (ev == null) return;
            for (int i = 0; i < ev.GetPersistentEventCount(); i++)
                ev.SetPersistentListenerState(i, UnityEngine.Events.UnityEventCallState.Off);
        }

        // A copy of the panel with its slate faces shifted toward the mod's blue. Token text is swapped on the
        // menu's heading lines and nowhere else, so the lines themselves keep the game's own wording.
        static GameObject Recolor(GameObject panelPrefab)
        {
            // With no panel prefab on the cube, null is handed back and becomes the picker's
            // panel.
            if (!panelPrefab) return null;
            // false here means the panel clone is not registered on the network; it is only
            // instantiated locally as UI.
            GameObject panel = PrefabAPI.InstantiateClone(panelPrefab, "NewtTradePickerPanel", false);
            foreach (Image image in panel.GetComponentsInChildren<Image>(true))
            {
                if (!image) continue;
                Color c = image.color;
                // Weighted luminance of the original color. 0 maps to DeepBlue and 1 maps to Blue,
                // so a mid-grey of 0.5 lands halfway between them. The original alpha is kept.
                float lum = c.r * 0.3f + c.g * 0.59f + c.b * 0.11f;
                Color tint = Color.Lerp(DeepBlue, Blue, lum);
                image.color = new Color(tint.r, tint.g, tint.b, c.a);
            }
            foreach (LanguageTextMeshController text in panel.GetComponentsInChildren<LanguageTextMeshController>(true))
            {
                if (!text) continue;
                Plugin.Log.LogInfo("Trade menu text token: " + text.token);
                string token = text.token ?? string.Empty;
                // Case-insensitive substring tests, so any token containing one of these words is
                // turned into the title.
                if (token.IndexOf("COMMAND", StringComparison.OrdinalIgnoreCase) >= 0
                    || token.IndexOf("PICKER", StringComparison.OrdinalIgnoreCase) >= 0
                    || token.IndexOf("ARTIFACT", StringComparison.OrdinalIgnoreCase) >= 0
                    || token.IndexOf("CHOOSE", StringComparison.OrdinalIgnoreCase) >= 0)
                    text.token = TitleToken;
            }
            return panel;
        }

        internal static bool IsOurPanel(PickupPickerPanel p)
        {
            // Unity appends "(Clone)" to the names of instantiated objects, so the match is a
            // prefix match, not an equality test.
            return p && p.gameObject.name.StartsWith("NewtTradePickerPanel", StringComparison.Ordinal);
        }

        // Rendering the slate after its own paint has run.
        internal static void PaintPanel(PickupPickerPanel p)
        {
            // Called from the postfix after SetPickupOptions, so these colors overwrite whatever
            // the panel set itself. Each image keeps its own alpha.
            if (p.coloredImages != null)
                foreach (Image im in p.coloredImages)
                    if (im) im.color = new Color(Blue.r, Blue.g, Blue.b, im.color.a);
            if (p.darkColoredImages != null)
                foreach (Image im in p.darkColoredImages)
                    if (im) im.color = new Color(DeepBlue.r, DeepBlue.g, DeepBlue.b, im.color.a);
            // Safe to reach more than once per panel, because ShakeTitle skips text that already
            // has a TitleShake.
            ShakeTitle(p);
        }

        static Sprite moonSprite;

        // A plain circle with a shallow crescent cut from its right edge. Generated rather than shipped.
        static Sprite MoonSprite()
        {
            // Cached, so the texture is generated only once and both moons share it.
            if (moonSprite) return moonSprite;
            const int n = 64;
            // The disc has radius 29.44 and is centered at (32, 32) in a 64-pixel square. The bite
            // is a circle centered 12.8 pixels to the right, with radius 29.44 × 0.92 ≈ 27.08.
            const float r = 29.44f;
            const float cc = 32f;
            const float bite = 12.8f;
            Texture2D tex = new Texture2D(n, n, TextureFormat.RGBA32, false) { filterMode = FilterMode.Bilinear, wrapMode = TextureWrapMode.Clamp };
            for (int y = 0; y < n; y++)
            {
                for (int x = 0; x < n; x++)
                {
                    float px = x + 0.5f, py = y + 0.5f;
                    // inDisc is a signed distance that is positive inside the disc, and inBite is
                    // positive outside the bite circle. Their minimum is positive only inside
                    // both. Adding 0.5 and clamping gives a soft edge one pixel wide, so a pixel
                    // center that lies exactly on the rim gets alpha 0.5.
                    float inDisc = r - Mathf.Sqrt((px - cc) * (px - cc) + (py - cc) * (py - cc));
                    float inBite = Mathf.Sqrt((px - cc - bite) * (px - cc - bite) + (py - cc) * (py - cc)) - r * 0.92f;
                    float a = Mathf.Clamp01(Mathf.Min(inDisc, inBite) + 0.5f);
                    tex.SetPixel(x, y, new Color(1f, 1f, 1f, a));
                }
            }
            tex.Apply();
            moonSprite = Sprite.Create(tex, new Rect(0, 0, n, n), new Vector2(0.5f, 0.5f));
            return moonSprite;
        }

        static RectTransform Moon(Transform title, bool mirrored)
        {
            // A new UI object parented under the title, so TitleShake can place it in the title's
            // own coordinates.
            GameObject go = new GameObject(mirrored ? "MoonRight" : "MoonLeft", typeof(RectTransform));
            go.transform.SetParent(title, false);
            Image img = go.AddComponent<Image>();
            img.sprite = MoonSprite();
            img.color = new Color32(111, 143, 196, 255);
            // Kept out of raycasts so the moons never catch clicks meant for the panel.
            img.raycastTarget = false;
            RectTransform mrt = (RectTransform)go.transform;
            // Anchors and pivot at the center, so the anchoredPosition values that TitleShake
            // writes are measured from the title rect's center.
            mrt.pivot = mrt.anchorMax = mrt.anchorMin = new Vector2(0.5f, 0.5f);
            // The right moon is flipped on x, so its cut faces the opposite way to the left one.
            mrt.localScale = new Vector3(mirrored ? -1f : 1f, 1f, 1f);
            return mrt;
        }

        // The barter menu's title gets bigger, flanked by two moons, and its letters twitch. The twitch is
        // written into the mesh vertices after each rebuild, because the localiser rewrites the text.
        static void ShakeTitle(PickupPickerPanel p)
        {
            foreach (LanguageTextMeshController text in p.GetComponentsInChildren<LanguageTextMeshController>(true))
            {
                // Only the text that Recolor switched to TitleToken is treated.
                if (!text || text.token != TitleToken) continue;
                TMP_Text tmp = text.GetComponent<TMP_Text>();
                // An existing TitleShake marks text that was already treated, so repaints neither
                // grow the font again nor add more moons.
                if (!tmp || tmp.GetComponent<TitleShake>()) continue;
                tmp.fontSize *= 1.35f;
                // Auto-sizing is turned off so the 1.35× font size is not recalculated away.
                tmp.enableAutoSizing = false;
                TitleShake shake = tmp.gameObject.AddComponent<TitleShake>();
                shake.text = tmp;
                shake.left = Moon(tmp.transform, false);
                shake.right = Moon(tmp.transform, true);
            }
        }

        /// <summary>
        /// Singular at exactly 1: Pearls(1) gives "1 Pearl" and Pearls(3) gives "3 Pearls", both in
        /// Pearl yellow.
        /// </summary>
        static string Pearls(int n)
        {
            return "<color=" + NewtVoice.PearlYellow + ">" + n + (n == 1 ? " Pearl" : " Pearls") + "</color>";
        }

        static string Irradiants(int n)
        {
            return "<color=" + NewtVoice.PearlYellow + ">" + n + (n == 1 ? " Irradiant Pearl" : " Irradiant Pearls") + "</color>";
        }

        /// <summary>
        /// Often(1) gives "(once per visit)" and Often(4) gives "(4 times per visit)", in smaller
        /// type.
        /// </summary>
        static string Often(int n)
        {
            return " <size=80%>(" + (n == 1 ? "once" : n + " times") + " per visit)</size>";
        }

        static string ItemName(ItemIndex i)
        {
            ItemDef def = ItemCatalog.GetItemDef(i);
            // Falls back to "?" when the catalog has no item for the index.
            return def ? Language.GetString(def.nameToken) : "?";
        }

        // The offer's price and result as tooltip text; null for anything that isn't one of Newt's offers.
        static string Recipe(PickupIndex pickup)
        {
            // A null result makes Button leave the row exactly as the panel drew it.
            PickupDef def = PickupCatalog.GetPickupDef(pickup);
            if (def == null) return null;
            const string arrow = " <color=#8FA3C7>→</color> ";
            EquipmentIndex lunarPortal = EquipmentCatalog.FindEquipmentIndex(Plugin.ElegyName);
            // The None check comes first, so a failed ElegyName lookup cannot match a pickup that
            // has no equipment.
            if (def.equipmentIndex != EquipmentIndex.None && def.equipmentIndex == lunarPortal)
            {
                string sold = "<color=" + PaleBlue + ">" + Language.GetString(def.nameToken) + "</color>";
                string lunarItem = Plugin.ElegyNeedsLunar.Value ? " + <color=#5CA7FF>a random lunar item</color>" : string.Empty;
                // Two lines, one paid in Pearls and one in Irradiant Pearls, both adding the
                // lunar-item cost when ElegyNeedsLunar is on. The per-visit count is floored at 1,
                // so a setting of 0 still reads "once".
                return Pearls(Plugin.Cost) + lunarItem + arrow + sold + "\n<size=85%>or</size> " + Irradiants(Plugin.IrradiantCostValue) + lunarItem + arrow + sold + Often(Math.Max(1, Plugin.TradesPerVisit.Value));
            }
            if (def.itemIndex == ItemIndex.None) return null;
            if (def.itemIndex == RoR2Content.Items.ShinyPearl.itemIndex)
                return Pearls(Plugin.RefineCostValue) + arrow + Irradiants(1) + Often(1);
            // The stone's offer. Its result name is masked as ??? until the local profile has
            // discovered the pickup.
            if (def.itemIndex == ItemCatalog.FindItemIndex("LunarFlower"))
            {
                ItemIndex stoneItem = ItemCatalog.FindItemIndex("TradableRock");
                // Uses the stone item's own name when the catalog has it, and a generic phrase
                // otherwise.
                string stone = stoneItem != ItemIndex.None ? ItemName(stoneItem) : "the stone";
                return "<color=" + PaleBlue + ">" + stone + "</color>" + arrow + "<color=" + PaleBlue + ">" + (IsSecret(pickup) ? "???" : Language.GetString(def.nameToken)) + "</color>" + Often(1);
            }
            if (Trade.IsVoid(def.itemIndex))
            {
                // Every counterpart of the void item is listed and joined with "or", because the
                // actual result is rolled separately.
                List<ItemIndex> outs = Trade.Counterparts(def.itemIndex);
                string results = string.Join(" or ", outs.ConvertAll(ItemName));
                return "<color=" + NewtVoice.VoidPurple + ">" + ItemName(def.itemIndex) + "</color> + " + (Trade.CostsIrradiant(def.itemIndex) ? Irradiants(1) : Pearls(1))
                       + arrow + "<color=" + PaleBlue + ">" + results + "</color>" + "\n<size=85%>The whole stack turns back.</size>" + Often(1);
            }
            return null;
        }

        /// <summary>
        /// Runs from the prefix, so the flag is already false when SetPickupOptions builds the
        /// buttons.
        /// </summary>
        internal static void BeforeSetup(PickupPickerPanel p)
        {
            // Newt's lines have nothing to inspect.
            Traverse.Create(p).Field("_inspectFeatureIsEnabled").SetValue(false);
        }

        internal static void Button(PickupPickerPanel p, int index)
        {
            // The options and buttons are private fields read through Traverse. The index comes
            // from UpdateButtonUI, so it is checked against both arrays before use.
            PickupPickerController.Option[] options = Traverse.Create(p).Field("pickupOptions").GetValue<PickupPickerController.Option[]>();
            object alloc = Traverse.Create(p).Field("buttonAllocator").GetValue();
            IList buttons = alloc != null ? Traverse.Create(alloc).Field("elements").GetValue() as IList : null;
            if (options == null || buttons == null || index < 0 || index >= options.Length || index >= buttons.Count) return;
            Component button = buttons[index] as Component;
            if (!button) return;

            PickupIndex pickup = options[index].pickup.pickupIndex;
            PickupDef def = PickupCatalog.GetPickupDef(pickup);
            string recipe = Recipe(pickup);
            if (def == null || recipe == null) return;

            // An undiscovered promise is shown as a black silhouette, the way the game shows unknown pickups.
            bool secret = IsSecret(pickup);
            if (secret)
            {
                foreach (Image image in button.GetComponentsInChildren<Image>(true))
                {
                    // Only images that show this pickup's own icon are blacked out, so the frame
                    // and background keep their colors.
                    if (image && image.sprite == def.iconSprite) image.color = Color.black;
                }
            }

            // The tooltip provider is read off the button itself or its children.
            TooltipProvider tip = button.GetComponent<TooltipProvider>() ?? button.GetComponentInChildren<TooltipProvider>(true);
            if (!tip) return;

            // The title is overridden with the pickup's name or ???, tinted with the pickup's dark
            // color. The body is the recipe, with a dormant line in front of it for a secret
            // pickup.
            TooltipContent tc = new TooltipContent
            {
                titleToken = string.Empty, overrideTitleText = secret ? "???" : Language.GetString(def.nameToken), titleColor = def.darkColor,
                overrideBodyText = secret ? "An unfulfilled promise laying dormant.\n\n" + recipe : recipe,
                bodyColor = Color.white,
            };
            tip.enabled = true;
            tip.SetContent(tc);

            // The panel rewrites the tip on its own, so the line is held on the button and handed back
            // whenever it's lost.
            BarterTooltipKeeper keeper = button.GetComponent<BarterTooltipKeeper>() ?? button.gameObject.AddComponent<BarterTooltipKeeper>();
            keeper.tip = tip;
            keeper.content = tc;
        }

        /// <summary>
        /// Found by scanning every ItemDef for the name token and cached once valid. While it is
        /// not found, each call scans again and returns none.
        /// </summary>
        static PickupIndex Promise()
        {
            if (promise.isValid) return promise;
            foreach (ItemDef d in ItemCatalog.allItemDefs)
            {
                if (d && d.nameToken == "ENEMIES_RETURNS_JUDGEMENT_ITEM_LUNARFLOWER_NAME") { promise = PickupCatalog.FindPickupIndex(d.itemIndex); break; }
            }
            return promise;
        }

        static bool IsSecret(PickupIndex pickup)
        {
            PickupIndex p = Promise();
            if (!p.isValid || pickup != p) return false;
            LocalUser user = LocalUserManager.GetFirstLocalUser();
            // Secrecy depends on the first local user's profile. With no user or profile, the
            // pickup is not treated as secret.
            return user != null && user.userProfile != null && !user.userProfile.HasDiscoveredPickup(p);
        }

        internal static void Open(GameObject newt, Inventory inv, Component trader, Interactor who)
        {
            // Only the server builds the menu or runs trades. A missing inventory or Newt does
            // nothing.
            if (!NetworkServer.active || !inv || !newt) return;

            // Without the menu, the Pearl deal goes first and the stone barter takes its place when there is none.
            if (!pickerPrefab) { if (Trade.HasPearl(inv)) Trade.PearlTrade(newt, inv); else Trade.DoRock(trader, inv); return; }

            Dictionary<PickupIndex, Choice> choices = new Dictionary<PickupIndex, Choice>();
            List<PickupPickerController.Option> options = new List<PickupPickerController.Option>();
            // Each offer goes in through this helper. Invalid pickups are skipped and the first
            // Choice for a pickup wins, so rows appear as Elegy, Refine, Rock, then void items in
            // acquisition order.
            Action<PickupIndex, bool, Choice> add = (p, available, c) =>
            {
                if (!p.isValid || choices.ContainsKey(p)) return;
                choices[p] = c;
                // Availability is captured now, when the menu opens. Do checks most trades again
                // when a row is actually picked.
                options.Add(new PickupPickerController.Option { available = available, pickup = new UniquePickup(p) });
            };

            if (Trade.ElegyOffered())
            {
                EquipmentIndex portal = EquipmentCatalog.FindEquipmentIndex(Plugin.ElegyName);
                if (portal != EquipmentIndex.None)
                    add(PickupCatalog.FindPickupIndex(portal), Trade.ElegyAvailable(inv), new Choice { kind = Kind.Elegy });
            }
            if (Plugin.Refine.Value)
                add(PickupCatalog.FindPickupIndex(RoR2Content.Items.ShinyPearl.itemIndex), Trade.RefineAvailable(inv), new Choice { kind = Kind.Refine });
            if (Trade.RockAvailable(trader, inv))
            {
                ItemDef give = Trade.RockGive(trader);
                // The rock row is always marked available, since RockAvailable has just passed.
                if (give) add(PickupCatalog.FindPickupIndex(give.itemIndex), true, new Choice { kind = Kind.Rock });
            }
            if (Plugin.Purify.Value)
            {
                // Computed once, so a Purify that has already been used greys out every void row
                // together.
                bool spent = Trade.PurifyUsed(inv);
                foreach (ItemIndex idx in inv.itemAcquisitionOrder)
                {
                    if (inv.GetItemCountPermanent(idx) <= 0 || !Trade.IsVoid(idx)) continue;
                    ItemIndex result = Trade.RollResult(idx);
                    // A void item with no rolled result gets no row.
                    if (result == ItemIndex.None) continue;
                    add(PickupCatalog.FindPickupIndex(idx), !spent && Trade.CanAfford(inv, idx), new Choice { kind = Kind.Purify, voidItem = idx, result = result });
                }
            }

            // When nothing is on offer, no picker is spawned.
            if (options.Count == 0) return;

            GameObject go = UnityEngine.Object.Instantiate(pickerPrefab, newt.transform.position, Quaternion.identity);
            NetworkServer.Spawn(go);
            PickupPickerController picker = go.GetComponent<PickupPickerController>();

            // A prompt nobody is using any more is taken back down by the janitor.
            NewtPickerJanitor janitor = go.AddComponent<NewtPickerJanitor>();

            // Added at runtime, so Mute does not affect it. value is the picked pickup's index.
            // The finally block destroys the picker even if the trade throws or the pick is
            // unknown, so each menu serves only one pick.
            picker.onPickupSelected.AddListener(value =>
            {
                try
                {
                    Choice c;
                    if (choices.TryGetValue(new PickupIndex(value), out c)) Do(newt, inv, trader, c);
                }
                catch (Exception ex) { Plugin.Log.LogError(ex); }
                finally { if (go) NetworkServer.Destroy(go); }
            });

            // The options are set before the picker is opened for the interactor.
            picker.SetOptionsServer(options.ToArray());
            // Opening waits 0.15 s and is skipped if the picker or the interactor is gone by then.
            // janitor.opened is set only after a real open, so the janitor's idle check waits for
            // it.
            Plugin.Delay(0.15f, () =>
            {
                if (!go || !who) return;
                picker.OnInteractionBegin(who);
                janitor.opened = true;
            });
        }

        /// <summary>
        /// Checks the state again because the inventory can change between opening the menu and
        /// picking a row.
        /// </summary>
        static void Do(GameObject newt, Inventory inv, Component trader, Choice c)
        {
            if (!newt || !inv) return;
            switch (c.kind)
            {
                case Kind.Elegy:
                    if (Trade.ElegyAvailable(inv)) Trade.ElegyTrade(newt, inv);
                    break;
                case Kind.Refine:
                    if (Trade.RefineAvailable(inv)) Trade.RefineTrade(newt, inv);
                    break;
                case Kind.Rock:
                    // The rock case does no availability check of its own here.
                    Trade.DoRock(trader, inv);
                    break;
                case Kind.Purify:
                    // A refused Purify returns before Talk.Sync, while the other cases reach
                    // Talk.Sync even when their check fails.
                    if (!Plugin.Purify.Value || Trade.PurifyUsed(inv)) return;
                    if (inv.GetItemCountPermanent(c.voidItem) <= 0 || !Trade.CanAfford(inv, c.voidItem)) return;
                    Trade.DoPurify(newt, inv, c.voidItem, c.result);
                    break;
            }
            Talk.Sync(inv);
        }

    }

    // Keeps every line's recipe in its hover tip, handing the finished text back whenever the tip loses it.
    public class BarterTooltipKeeper : MonoBehaviour
    {
        /// <summary>
        /// Both fields are filled in by TradeMenu.Button.
        /// </summary>
        internal TooltipProvider tip;
        internal TooltipContent content;

        void LateUpdate()
        {
            if (!tip) return;
            if (!tip.enabled) tip.enabled = true;
            // Only the body text is compared, so a change to the title alone is not restored.
            if (tip.overrideBodyText != content.overrideBodyText) tip.SetContent(content);
        }
    }

    /// <summary>
    /// Makes the barter title's letters and its two flanking moons jitter every frame.
    /// </summary>
    public class TitleShake : MonoBehaviour
    {
        internal TMP_Text text;
        internal RectTransform left, right;

        void LateUpdate()
        {
            try
            {
                if (!text || !text.isActiveAndEnabled) return;
                // Rebuilds the mesh from the text each frame, so the offsets below start from
                // clean positions and do not pile up.
                text.ForceMeshUpdate();
                float t = Time.unscaledTime;
                // baseCap, 95% of the font size, sets the moons' size, their gap from the text and
                // their jitter.
                float baseCap = text.fontSize * 0.95f;
                TMP_TextInfo info = text.textInfo;

                // The moons sit level with the middle of the letters, averaged over the visible letters.
                float sum = 0f; int caps = 0;
                for (int i = 0; i < info.characterCount; i++)
                {
                    TMP_CharacterInfo c = info.characterInfo[i];
                    if (!c.isVisible || !char.IsLetter(c.character)) continue;
                    // Halfway between the baseline and a point 72% of the way up to the ascender.
                    // With baseline 0 and ascender 40, that is (0 + 28.8 + 0) / 2 = 14.4.
                    sum += (c.baseLine + c.ascender * 0.72f + c.baseLine * 0.28f) * 0.5f;
                    caps++;
                }
                Vector2 pivot = text.rectTransform.rect.center;
                // With no visible letters, the vertical center of the text bounds is used instead.
                float midY = caps > 0 ? sum / caps : text.textBounds.center.y;
                // Measured from the rect's center, to match the moons' centered anchors.
                Vector2 home = new Vector2(text.textBounds.center.x, midY) - pivot;
                float gap = text.textBounds.extents.x + baseCap * 0.75f;   // a little of its own cap clear of the words

                if (left)
                {
                    left.sizeDelta = new Vector2(baseCap, baseCap);
                    // The jitter amplitude is 3% of baseCap. For a font size of 40, baseCap is 38,
                    // so each moon wanders about 1.14 units.
                    left.anchoredPosition = home + new Vector2(-gap, 0f) + new Vector2(Mathf.Sin(t * 39f), Mathf.Cos(t * 43f)) * (baseCap * 0.03f);
                }
                if (right)
                {
                    right.sizeDelta = new Vector2(baseCap, baseCap);
                    // The frequencies and phases differ from the left moon's, so the two moons do
                    // not move together.
                    right.anchoredPosition = home + new Vector2(gap, 0f) + new Vector2(Mathf.Sin(t * 41f + 1f), Mathf.Cos(t * 37f + 2f)) * (baseCap * 0.03f);
                }

                bool any = false;
                for (int i = 0; i < info.characterCount; i++)
                {
                    TMP_CharacterInfo c = info.characterInfo[i];
                    if (!c.isVisible) continue;
                    Vector3[] verts = info.meshInfo[c.materialReferenceIndex].vertices;
                    // The phase depends on i, so each letter moves on its own path. The amplitude
                    // is 3.5% of that glyph's point size.
                    Vector3 off = new Vector3(Mathf.Sin(t * 37f + i * 1.7f), Mathf.Cos(t * 41f + i * 2.3f), 0f) * (c.pointSize * 0.035f);
                    // Each visible glyph is a quad of four vertices starting at vertexIndex, so
                    // all four move together.
                    for (int v = 0; v < 4; v++) verts[c.vertexIndex + v] += off;
                    any = true;
                }
                // Pushes only vertex positions back to the mesh, and only when at least one glyph
                // was moved.
                if (any) text.UpdateVertexData(TMP_VertexDataUpdateFlags.Vertices);
            }
            catch { }
        }
    }

    /// <summary>
    /// Destroys a spawned barter picker on the server once it has gone unused, grown too old or
    /// left the bazaar.
    /// </summary>
    public class NewtPickerJanitor : MonoBehaviour
    {
        internal bool opened;
        float age;
        NetworkUIPromptController prompt;

        void Awake() { prompt = GetComponent<NetworkUIPromptController>(); }

        void FixedUpdate()
        {
            if (!NetworkServer.active) return;
            age += Time.fixedDeltaTime;
            // After a 0.5 s grace period, an opened picker whose prompt has no current participant
            // counts as abandoned.
            bool gone = opened && age > 0.5f && prompt && !prompt.currentParticipantMaster;
            // A hard limit of 120 seconds, or the bazaar no longer being the current scene, also
            // removes the picker.
            if (gone || age > 120f || !NewtEvents.IsBazaar()) NetworkServer.Destroy(gameObject);
        }
    }

    // Turns inspection off before our panel fills in its lines, and paints the panel afterwards.
    [HarmonyPatch(typeof(PickupPickerPanel), "SetPickupOptions")]
    internal static class TradeMenuPaintPatch
    {
        /// <summary>
        /// Runs before SetPickupOptions builds the rows, which is when inspection has to be off.
        /// </summary>
        static void Prefix(PickupPickerPanel __instance)
        {
            try { if (TradeMenu.IsOurPanel(__instance)) TradeMenu.BeforeSetup(__instance); }
            catch (Exception ex) { Plugin.Log.LogError(ex); }
        }

        /// <summary>
        /// Runs after the panel has applied its own colors, so the mod's paint is the one that
        /// stays.
        /// </summary>
        static void Postfix(PickupPickerPanel __instance)
        {
            try { if (TradeMenu.IsOurPanel(__instance)) TradeMenu.PaintPanel(__instance); }
            catch (Exception ex) { Plugin.Log.LogError(ex); }
        }
    }

    // Writes the recipe into each of our lines' tooltips.
    [HarmonyPatch(typeof(PickupPickerPanel), "UpdateButtonUI")]
    internal static class TradeMenuButtonPatch
    {
        /// <summary>
        /// __0 is UpdateButtonUI's first argument, the index of the button being refreshed.
        /// </summary>
        static void Postfix(PickupPickerPanel __instance, int __0)
        {
            try { if (TradeMenu.IsOurPanel(__instance)) TradeMenu.Button(__instance, __0); }
            catch (Exception ex) { Plugin.Log.LogError(ex); }
        }
    }
}
