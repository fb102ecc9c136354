// Stand-in for an item mod that adds the Heaven Transmitter item.
using BepInEx;
using OtherMods;
using RoR2;
using RoR2.ContentManagement;

namespace DegenerateItems
{
    [BepInPlugin(GUID, "DegenerateItems", "0.0.1")]
    public class DegenerateItemsPlugin : BaseUnityPlugin
    {
        public const string GUID = "degenerate.items";
        public const string TransmitterName = "DEGENERATEITEMS_HEAVENTRANSMITTER_NAME";

        public static ItemDef HeavenTransmitter;

        void Awake()
        {
            HeavenTransmitter = ModItems.Item(TransmitterName, TransmitterName, ItemTier.Tier2);
            ContentManager.collectContentPackProviders += add => add(new ItemPackProvider(HeavenTransmitter));
            RoR2Application.onLoad += () => Language.currentLanguage.SetStringByToken(TransmitterName, "Heaven Transmitter");
        }
    }
}
