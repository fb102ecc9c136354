// Stand-in for the game's chat, its chat box, its pickup picker (the command cube's menu), tooltips and the logbook
// (RoR2, RoR2.UI, RoR2.UI.LogBook). Everything runs in one process, so the host is also the only client.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace RoR2
{
    /// <summary>
    /// Chat text goes into one static log, and every change makes the chat box rebuild its whole
    /// text from it. The command cube's picker opens a panel built from its prefab with one button
    /// per option, and a click submits that option's index back to the picker, whose handlers grant
    /// the chosen item to the prompt's participant before the panel closes. Panel buttons and the
    /// logbook build tooltips from each pickup's definition, and the logbook picks its unlock text
    /// by the viewer's profile.
    /// </summary>
    public abstract class ChatMessageBase
    {
        public abstract string ConstructChatString();
    }

    public static class Chat
    {
        private static readonly List<string> log = new List<string>();
        public static IReadOnlyList<string> readOnlyLog => log;
        public static event Action onChatChanged;

        public class SimpleChatMessage : ChatMessageBase
        {
            public string baseToken;
            public string[] paramTokens;
            public override string ConstructChatString()
                => paramTokens == null ? Language.GetString(baseToken) : Language.GetStringFormatted(baseToken, paramTokens);
        }

        public class PlayerDeathChatMessage : SimpleChatMessage
        {
            public override string ConstructChatString() => "<style=cDeath>" + base.ConstructChatString() + "</style>";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AddMessage(string message)
        {
            log.Add(message);
            onChatChanged?.Invoke();
        }

        // On the server: the message reaches every client, where its text joins the chat.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SendBroadcastChat(ChatMessageBase message)
        {
            if (!NetworkServer.active || message == null) return;
            // Here the string is built once on the host and added straight to the local log,
            // whereas the game sends the message itself over the network for each client to build
            // and show.
            AddMessage(message.ConstructChatString());
        }

        internal static void Clear() { log.Clear(); onChatChanged?.Invoke(); }
    }

    public class NetworkUIPromptController : NetworkBehaviour
    {
        public CharacterMaster currentParticipantMaster { get; private set; }
        public void SetParticipantMasterFromInteractor(Interactor interactor)
        {
            var body = interactor ? interactor.GetComponent<CharacterBody>() : null;
            currentParticipantMaster = body ? body.master : null;
        }
        public void ClearParticipant() { currentParticipantMaster = null; }
    }

    public class PickupIndexUnityEvent : UnityEvent<int> { }
    public class UniquePickupUnityEvent : UnityEvent<UniquePickup> { }
    public class InteractorUnityEvent : UnityEvent<Interactor> { }

    public class PickupPickerController : NetworkBehaviour, IInteractable
    {
        public struct Option { public UniquePickup pickup; public bool available; }

        public PickupIndexUnityEvent onPickupSelected = new PickupIndexUnityEvent();
        public UniquePickupUnityEvent onUniquePickupSelected = new UniquePickupUnityEvent();
        public InteractorUnityEvent onServerInteractionBegin = new InteractorUnityEvent();
        public float cutoffDistance = 10f;
        public string contextString = "Choose";
        public GameObject panelPrefab;
        Option[] options = Array.Empty<Option>();
        PickupPickerPanel panel;

        public NetworkUIPromptController prompt => GetComponent<NetworkUIPromptController>();
        public PickupPickerPanel openPanel => panel ? panel : null;

        public void SetOptionsServer(Option[] newOptions) { options = newOptions ?? Array.Empty<Option>(); }

        // The player becomes the prompt's participant and their client opens the panel.
        public void OnInteractionBegin(Interactor activator)
        {
            onServerInteractionBegin.Invoke(activator);
            prompt.SetParticipantMasterFromInteractor(activator);
            if (!panelPrefab) return;
            panel = UnityEngine.Object.Instantiate(panelPrefab).GetComponent<PickupPickerPanel>();
            panel.pickerController = this;
            panel.SetPickupOptions(options);
        }

        // A client's choice reaches the server: an available option is taken (the participant still known to the
        // handlers), then the panel closes.
        public void SubmitChoice(int index)
        {
            if (index < 0 || index >= options.Length || !options[index].available) return;
            var picked = options[index].pickup;
            onPickupSelected.Invoke(picked.pickupIndex.value);
            onUniquePickupSelected.Invoke(picked);
            ClosePanel();
        }

        public void ClosePanel()
        {
            if (panel) UnityEngine.Object.Destroy(panel.gameObject);
            panel = null;
            if (prompt) prompt.ClearParticipant();
        }

        void FixedUpdate()
        {
            var master = prompt ? prompt.currentParticipantMaster : null;
            var body = master ? master.GetBody() : null;
            if (master && (!body || Vector3.Distance(body.transform.position, transform.position) > cutoffDistance)) ClosePanel();
        }

        void OnDestroy() { if (panel) UnityEngine.Object.Destroy(panel.gameObject); }

        public string GetContextString(Interactor activator) => contextString;
        public Interactability GetInteractability(Interactor activator) => Interactability.Available;
    }

    // The command cube and its menu, as the game ships them.
    internal static class Picker
    {
        internal static GameObject CommandCubePrefab()
        {
            var cube = new GameObject("CommandCube", typeof(NetworkIdentity));
            cube.AddComponent<MeshRenderer>();
            cube.AddComponent<BoxCollider>();
            cube.AddComponent<Highlight>();
            cube.AddComponent<PingInfoProvider>();
            cube.AddComponent<NetworkUIPromptController>();
            var glow = Game.Child(cube, "Glow");
            glow.AddComponent<Light>();
            glow.AddComponent<ParticleSystem>();
            Game.Child(glow, "Shell").AddComponent<MeshRenderer>();
            var picker = cube.AddComponent<PickupPickerController>();
            // The cube's own handlers: picking grants the chosen item to whoever holds the cube.
            picker.onPickupSelected.AddPersistentListener(value => Grant(picker, new PickupIndex(value)));
            picker.onUniquePickupSelected.AddPersistentListener(p => Debug.Log("Command cube chose " + p.pickupIndex));
            picker.onServerInteractionBegin.AddPersistentListener(who => Debug.Log("Command cube opened"));
            picker.contextString = "Choose an item";
            picker.panelPrefab = PanelPrefab();
            return cube.MarkAsPrefab();
        }

        static void Grant(PickupPickerController picker, PickupIndex pickup)
        {
            var master = picker.prompt ? picker.prompt.currentParticipantMaster : null;
            var def = PickupCatalog.GetPickupDef(pickup);
            if (master && def != null && def.itemIndex != ItemIndex.None) master.inventory.GiveItemPermanent(def.itemIndex, 1);
        }

        static GameObject PanelPrefab()
        {
            var panel = new GameObject("PickupPickerPanel", typeof(RectTransform));
            var bg = panel.AddComponent<Image>();
            bg.color = new Color(0.25f, 0.25f, 0.25f, 0.9f);
            var frame = Game.Child(panel, "Frame", typeof(RectTransform)).AddComponent<Image>();
            frame.color = new Color(0.8f, 0.8f, 0.8f);
            var heading = Game.Child(panel, "Heading", typeof(RectTransform));
            var text = heading.AddComponent<TextMeshProUGUI>();
            text.fontSize = 24f;
            heading.AddComponent<LanguageTextMeshController>().token = "PICKUP_PICKER_CHOOSE_HEADER";
            var container = Game.Child(panel, "Buttons", typeof(RectTransform));
            var p = panel.AddComponent<PickupPickerPanel>();
            p.coloredImages = new[] { frame };
            p.darkColoredImages = new[] { bg };
            p.buttonContainer = container.transform;
            var button = new GameObject("PickupButton", typeof(RectTransform));
            button.AddComponent<Image>().color = Color.white;
            button.AddComponent<MPButton>();
            button.AddComponent<TooltipProvider>();
            Game.Child(button, "Icon", typeof(RectTransform)).AddComponent<Image>();
            p.buttonPrefab = button.MarkAsPrefab();
            return panel.MarkAsPrefab();
        }
    }
}

namespace RoR2.UI
{
    public struct TooltipContent
    {
        public string titleToken, overrideTitleText, bodyToken, overrideBodyText;
        public Color titleColor, bodyColor;
    }

    public class TooltipProvider : MonoBehaviour
    {
        public string titleToken, bodyToken, overrideTitleText, overrideBodyText;

        public void SetContent(TooltipContent content)
        {
            titleToken = content.titleToken; overrideTitleText = content.overrideTitleText;
            bodyToken = content.bodyToken; overrideBodyText = content.overrideBodyText;
        }

        // The text a player reads when hovering.
        public string bodyText => !string.IsNullOrEmpty(overrideBodyText) ? overrideBodyText : Language.GetString(bodyToken);
        public string titleText => !string.IsNullOrEmpty(overrideTitleText) ? overrideTitleText : Language.GetString(titleToken);
    }

    public class LanguageTextMeshController : MonoBehaviour
    {
        public string token;
        void Start() { Refresh(); }
        void Update() { Refresh(); }
        void Refresh()
        {
            var tmp = GetComponent<TMP_Text>();
            if (tmp) tmp.text = Language.GetString(token);
        }
    }

    public class MPButton : MonoBehaviour
    {
        public bool interactable = true;
        public UnityEvent onClick = new UnityEvent();

        // A click goes through only when the button can be used.
        public void Click() { if (interactable && isActiveAndEnabled) onClick.Invoke(); }

        // Hovering a line: the panel shows that line's own tooltip again.
        public void Hover() { var panel = GetComponentInParent<PickupPickerPanel>(); if (panel) panel.ShowDefaultTooltip(this); }
    }

    public class UIElementAllocator<T> where T : Component
    {
        readonly GameObject elementPrefab;
        readonly Transform container;
        private List<T> elements = new List<T>();
        public IReadOnlyList<T> Elements => elements;

        public UIElementAllocator(Transform container, GameObject elementPrefab)
        {
            this.container = container;
            this.elementPrefab = elementPrefab;
        }

        public void AllocateElements(int count)
        {
            while (elements.Count > count) { UnityEngine.Object.Destroy(elements[elements.Count - 1].gameObject); elements.RemoveAt(elements.Count - 1); }
            while (elements.Count < count) elements.Add(UnityEngine.Object.Instantiate(elementPrefab, container).GetComponent<T>());
        }
    }

    public class PickupPickerPanel : MonoBehaviour
    {
        public Image[] coloredImages;
        public Image[] darkColoredImages;
        public Transform buttonContainer;
        public GameObject buttonPrefab;
        public PickupPickerController pickerController;
        private bool _inspectFeatureIsEnabled = true;
        private PickupPickerController.Option[] pickupOptions = Array.Empty<PickupPickerController.Option>();
        private UIElementAllocator<MPButton> buttonAllocator;

        public IReadOnlyList<MPButton> buttons => buttonAllocator.Elements;

        void Awake() { buttonAllocator = new UIElementAllocator<MPButton>(buttonContainer, buttonPrefab); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetPickupOptions(PickupPickerController.Option[] options)
        {
            pickupOptions = options;
            buttonAllocator.AllocateElements(options.Length);
            var first = options.Length > 0 ? PickupCatalog.GetPickupDef(options[0].pickup.pickupIndex) : null;
            if (first != null)
            {
                foreach (var im in coloredImages) if (im) im.color = new Color(first.darkColor.r * 1.5f, first.darkColor.g * 1.5f, first.darkColor.b * 1.5f);
                foreach (var im in darkColoredImages) if (im) im.color = first.darkColor;
            }
            for (int i = 0; i < options.Length; i++)
            {
                int index = i;
                var b = buttonAllocator.Elements[i];
                b.onClick.RemoveAllListeners();
                b.onClick.AddListener(() => pickerController.SubmitChoice(index));
                UpdateButtonUI(i);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateButtonUI(int index)
        {
            var option = pickupOptions[index];
            var def = PickupCatalog.GetPickupDef(option.pickup.pickupIndex);
            var button = buttonAllocator.Elements[index];
            button.interactable = option.available;
            var icon = button.transform.Find("Icon").GetComponent<Image>();
            icon.sprite = def?.iconSprite;
            icon.color = option.available ? Color.white : Color.gray;
            ShowDefaultTooltip(button);
        }

        internal void ShowDefaultTooltip(MPButton button)
        {
            int index = buttonAllocator.Elements.ToList().IndexOf(button);
            var def = index >= 0 && index < pickupOptions.Length ? PickupCatalog.GetPickupDef(pickupOptions[index].pickup.pickupIndex) : null;
            var tip = button.GetComponent<TooltipProvider>();
            if (def == null || !tip) return;
            tip.SetContent(new TooltipContent
            {
                titleToken = def.nameToken, titleColor = def.darkColor,
                overrideBodyText = _inspectFeatureIsEnabled ? "Inspect for details." : null, bodyColor = Color.white,
            });
        }
    }

    public class ChatBox : MonoBehaviour
    {
        private TMP_InputField messagesText;

        // The chat box on the player's screen, made once and kept between stages.
        internal static void Open()
        {
            if (UnityEngine.Object.FindObjectOfType<ChatBox>()) return;
            var go = new GameObject("ChatBox", typeof(RectTransform));
            UnityEngine.Object.DontDestroyOnLoad(go);
            var field = new GameObject("MessagesText", typeof(RectTransform));
            field.transform.SetParent(go.transform, false);
            var input = field.AddComponent<TMP_InputField>();
            var textObject = new GameObject("Text", typeof(RectTransform));
            textObject.transform.SetParent(field.transform, false);
            input.textComponent = textObject.AddComponent<TextMeshProUGUI>();
            go.AddComponent<ChatBox>().messagesText = input;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Start()
        {
            Chat.onChatChanged += BuildChat;
            BuildChat();
        }

        void OnDestroy() { Chat.onChatChanged -= BuildChat; }

        private void BuildChat()
        {
            if (!messagesText) return;
            messagesText.text = string.Join("\n", Chat.readOnlyLog);
            if (messagesText.textComponent) messagesText.textComponent.text = messagesText.text;
            ScrollToBottom();
        }

        /// <summary>
        /// Does nothing in this stub, unlike the game's chat box, which scrolls the message view to
        /// its end.
        /// </summary>
        private void ScrollToBottom() { }
    }
}

namespace RoR2.UI.LogBook
{
    public class Entry
    {
        public object extraData;
    }

    public static class LogBookController
    {
        // The logbook's pickup page as the viewer hovers each of its entries: one tooltip per pickup.
        public static Dictionary<PickupIndex, TooltipContent> OpenPickupPage(UserProfile viewer)
            => PickupCatalog.allPickups.ToDictionary(p => p.pickupIndex,
                p => GetPickupTooltipContent(new Entry { extraData = p.pickupIndex }, viewer));

        // A pickup's tooltip: how to unlock it while the viewer hasn't, what unlocked it once they have.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TooltipContent GetPickupTooltipContent(Entry entry, UserProfile viewerProfile)
        {
            var def = PickupCatalog.GetPickupDef((PickupIndex)entry.extraData);
            var content = new TooltipContent { titleToken = def.nameToken, titleColor = def.darkColor };
            var unlockable = def.unlockableDef;
            if (unlockable)
                content.overrideBodyText = viewerProfile != null && viewerProfile.HasUnlockable(unlockable)
                    ? unlockable.getUnlockedString() : unlockable.getHowToUnlockString();
            return content;
        }
    }
}
