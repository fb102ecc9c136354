// Stand-in for the game's entity states (EntityStates, RoR2.EntityStateMachine): Newt's spawn and his kick,
// and the Artificer's cell being opened.
using System;
using System.Runtime.CompilerServices;
using RoR2;
using UnityEngine;

namespace RoR2
{
    /// <summary>
    /// Runs one entity state at a time per machine and adds the fixed timestep to its age each
    /// physics tick; Newt's spawn and kick states time out into Idle, the kick then starting the
    /// shop's exit.
    /// </summary>
    public class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public EntityStates.EntityState state { get; private set; }

        public static EntityStateMachine FindByCustomName(GameObject obj, string name)
        {
            if (!obj) return null;
            foreach (var esm in obj.GetComponents<EntityStateMachine>())
                if (esm.customName == name) return esm;
            return null;
        }

        // The old state leaves and the new one enters at once.
        public void SetNextState(EntityStates.EntityState next)
        {
            // The switch happens at once in this stub, while the game only queues the state and
            // swaps it on the machine's next update.
            state?.OnExit();
            state = next;
            if (next == null) return;
            next.outer = this;
            next.OnEnter();
        }

        void FixedUpdate()
        {
            if (state == null) return;
            state.fixedAge += Time.fixedDeltaTime;
            state.FixedUpdate();
        }
    }
}

namespace EntityStates
{
    public class EntityState
    {
        public EntityStateMachine outer;
        public float fixedAge;
        public GameObject gameObject => outer ? outer.gameObject : null;

        public virtual void OnEnter() { }
        public virtual void OnExit() { }
        public virtual void FixedUpdate() { }

        protected Animator GetModelAnimator()
        {
            var locator = gameObject ? gameObject.GetComponent<ModelLocator>() : null;
            return locator && locator.modelTransform ? locator.modelTransform.GetComponent<Animator>() : null;
        }
    }

    public class Idle : EntityState { }
}

namespace EntityStates.NewtMonster
{
    public class SpawnState : EntityState
    {
        public static string spawnSoundString = "Play_newt_spawn";
        public static float duration = 2f;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnEnter()
        {
            var anim = GetModelAnimator();
            if (anim) anim.Play("Spawn", anim.GetLayerIndex("Body"), 0f);
            Util.PlaySound(spawnSoundString, gameObject);
        }

        public override void FixedUpdate()
        {
            if (fixedAge >= duration) outer.SetNextState(new Idle());
        }
    }

    // Newt stomps and sends the visitors out of his shop through his own exit.
    public class KickFromShop : EntityState
    {
        private static float duration = 3f;
        public static string stompSoundString = "Play_newt_stomp";
        public static GameObject stompEffectPrefab;
        private float myDuration;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnEnter()
        {
            myDuration = duration;
            var anim = GetModelAnimator();
            if (anim) anim.Play("Stomp", anim.GetLayerIndex("Body"), 0f);
            Util.PlaySound(stompSoundString, gameObject);
        }

        public override void FixedUpdate()
        {
            if (fixedAge < myDuration) return;
            var exit = gameObject.GetComponentInChildren<SceneExitController>();
            outer.SetNextState(new Idle());
            if (exit) exit.Begin();
        }
    }
}

namespace EntityStates.LockedMage
{
    // The Artificer's cell opening: whoever opened it is handed to onOpened.
    public class UnlockingMage : EntityState
    {
        public static event Action<Interactor> onOpened;
        public Interactor opener;

        public override void OnEnter() { onOpened?.Invoke(opener); }
    }
}
