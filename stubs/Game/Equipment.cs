// Stand-in for the game's equipment slot (RoR2.EquipmentSlot) with the Trophy Hunter's Tricorn: it targets a boss in
// front of the aim, shows its reticle there, and firing it kills that boss and spends the Tricorn.
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace RoR2
{
    public class Indicator
    {
        public GameObject visualizerPrefab;
        public Transform targetTransform;
        public bool active;
        /// <summary>
        /// This indicator only stores its fields and never creates a visualizer on screen, unlike
        /// the game's Indicator.
        /// </summary>
        public Indicator(GameObject owner, GameObject visualizerPrefab) { this.visualizerPrefab = visualizerPrefab; }
    }

    public class EquipmentSlot : NetworkBehaviour
    {
        private struct UserTargetInfo
        {
            public HurtBox hurtBox;
            public UserTargetInfo(HurtBox source)
            {
                hurtBox = source;
            }
        }

        private class FireEquipmentResult
        {
            public EquipmentIndex? equipmentIndexToTransformInto;
        }

        private UserTargetInfo currentTarget;
        private Indicator targetIndicator;

        public CharacterBody characterBody => GetComponent<CharacterBody>();
        public EquipmentIndex equipmentIndex => characterBody && characterBody.inventory ? characterBody.inventory.currentEquipmentIndex : EquipmentIndex.None;
        public Indicator indicator => targetIndicator;
        public HurtBox targetHurtBox => currentTarget.hurtBox;

        void Awake() { targetIndicator = new Indicator(gameObject, null); }

        void FixedUpdate() { UpdateTargets(equipmentIndex, true); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateTargets(EquipmentIndex targetingEquipmentIndex, bool userShouldAnticipateTarget)
        {
            if (targetingEquipmentIndex != DLC1Content.Equipment.BossHunter.equipmentIndex || !characterBody.inputBank)
            {
                InvalidateCurrentTarget();
                return;
            }
            // The nearest boss within 10 degrees of the aim.
            Ray aim = characterBody.inputBank.GetAimRay();
            HurtBox best = null;
            float bestDistance = float.MaxValue;
            foreach (var body in CharacterBody.readOnlyInstancesList)
            {
                if (!body || body == characterBody || !body.isBoss || !body.mainHurtBox) continue;
                Vector3 to = body.mainHurtBox.transform.position - aim.origin;
                if (Vector3.Angle(aim.direction, to) > 10f || to.magnitude >= bestDistance) continue;
                best = body.mainHurtBox;
                bestDistance = to.magnitude;
            }
            if (!best) { InvalidateCurrentTarget(); return; }
            currentTarget = new UserTargetInfo(best);
            targetIndicator.visualizerPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/DLC1/BossHunter/BossHunterIndicator.prefab").WaitForCompletion();
            targetIndicator.targetTransform = best.transform;
            targetIndicator.active = true;
        }

        private void InvalidateCurrentTarget()
        {
            currentTarget = default;
            targetIndicator.active = false;
            targetIndicator.targetTransform = null;
        }

        // The player presses the equipment key.
        public bool ExecuteIfReady()
        {
            // No cooldown or charge is checked or spent here, unlike the game's slot, which fires
            // only when a charge is ready.
            if (!NetworkServer.active || equipmentIndex == EquipmentIndex.None) return false;
            return equipmentIndex == DLC1Content.Equipment.BossHunter.equipmentIndex && FireBossHunter();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool FireBossHunter()
        {
            UpdateTargets(equipmentIndex, false);
            var target = currentTarget.hurtBox;
            if (!target || !target.healthComponent) return false;
            var kill = Addressables.LoadAssetAsync<GameObject>("RoR2/DLC1/BossHunter/BossHunterKillEffect.prefab").WaitForCompletion();
            EffectManager.SpawnEffect(kill, new EffectData { origin = target.transform.position }, true);
            // The boss is only killed here; the game's Tricorn also makes the boss drop its unique
            // reward item.
            target.healthComponent.TrueKill();
            SetFireEquipmentResult(new FireEquipmentResult { equipmentIndexToTransformInto = DLC1Content.Equipment.BossHunterConsumed.equipmentIndex });
            InvalidateCurrentTarget();
            return true;
        }

        private void SetFireEquipmentResult(FireEquipmentResult result)
        {
            if (result.equipmentIndexToTransformInto.HasValue && characterBody.inventory)
                characterBody.inventory.SetEquipmentIndex(result.equipmentIndexToTransformInto.Value);
        }
    }
}
