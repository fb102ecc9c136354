// Stand-in for the game's users (RoR2): local users with their profiles, network users, and achievements
// installed per local user and granted into that user's profile.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public class UserProfile
    {
        public string name;
        readonly HashSet<UnlockableDef> unlocked = new HashSet<UnlockableDef>();
        readonly HashSet<PickupIndex> discovered = new HashSet<PickupIndex>();
        internal readonly HashSet<string> achievements = new HashSet<string>();

        public bool HasUnlockable(UnlockableDef def) => def && unlocked.Contains(def);
        public void GrantUnlockable(UnlockableDef def) { if (def) unlocked.Add(def); }
        public bool HasAchievement(string id) => achievements.Contains(id);
        public bool HasDiscoveredPickup(PickupIndex p) => discovered.Contains(p);
        public void DiscoverPickup(PickupIndex p) { discovered.Add(p); }
        internal IEnumerable<UnlockableDef> Unlocked => unlocked;
    }

    public class LocalUser
    {
        public UserProfile userProfile;
        public NetworkUser currentNetworkUser;
        public GameObject cachedMasterObject => currentNetworkUser && currentNetworkUser.master ? currentNetworkUser.master.gameObject : null;
        internal readonly List<Achievements.BaseAchievement> achievements = new List<Achievements.BaseAchievement>();
    }

    public static class LocalUserManager
    {
        static readonly List<LocalUser> users = new List<LocalUser>();
        public static readonly ReadOnlyCollection<LocalUser> readOnlyLocalUsersList = users.AsReadOnly();
        public static LocalUser GetFirstLocalUser() => users.Count > 0 ? users[0] : null;

        // Signs in a local user with the given profile; the achievements not yet earned are installed for them.
        public static LocalUser AddUser(UserProfile profile)
        {
            var user = new LocalUser { userProfile = profile };
            users.Add(user);
            AchievementManager.Install(user);
            return user;
        }

        public static void ClearUsers()
        {
            foreach (var u in users)
                foreach (var a in u.achievements.ToArray()) a.Uninstall();
            users.Clear();
        }
    }

    public class NetworkUser : NetworkBehaviour
    {
        static readonly List<NetworkUser> instances = new List<NetworkUser>();
        public static readonly ReadOnlyCollection<NetworkUser> readOnlyInstancesList = instances.AsReadOnly();
        /// <summary>
        /// Unlike RoR2, where this list holds only the network users of local players, this stub's
        /// list holds every enabled NetworkUser.
        /// </summary>
        public static readonly ReadOnlyCollection<NetworkUser> readOnlyLocalPlayersList = instances.AsReadOnly();

        public LocalUser localUser;
        public string userName;
        public uint lunarCoins;
        // The server gives the user lunar coins (picked up, or rewarded).
        public void AwardLunarCoins(uint count) { lunarCoins += count; }
        public PlayerCharacterMasterController masterController;
        public CharacterMaster master => masterController ? masterController.master : null;
        // What the user's profile has unlocked, as the server sees it.
        private List<UnlockableDef> unlockables = new List<UnlockableDef>();

        void OnEnable() { if (!instances.Contains(this)) instances.Add(this); }
        void OnDisable() { instances.Remove(this); }

        internal void Setup(LocalUser user, string name)
        {
            localUser = user;
            userName = name;
            user.currentNetworkUser = this;
            unlockables = user.userProfile.Unlocked.ToList();
        }
        // The server learns of the unlock; the run makes what it gates available at once.
        internal void ServerHandleUnlock(UnlockableDef def)
        {
            if (unlockables.Contains(def)) return;
            unlockables.Add(def);
            if (Run.instance) Run.instance.OnServerUnlockableGranted(def);
        }
    }

    public class AchievementDef
    {
        public string identifier, unlockableRewardIdentifier;
        public Type type;
        public Sprite achievedIcon;
        public void SetAchievedIcon(Sprite icon) { achievedIcon = icon; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RegisterAchievementAttribute : Attribute
    {
        public readonly string identifier, unlockableRewardIdentifier;
        /// <summary>
        /// The prerequisite achievement, lunar coin reward and server tracker type are accepted
        /// here but never stored, unlike RoR2's attribute, which keeps them as fields.
        /// </summary>
        public RegisterAchievementAttribute(string identifier, string unlockableRewardIdentifier,
            string prerequisiteAchievementIdentifier, uint lunarCoinReward, Type serverTrackerType = null)
        {
            this.identifier = identifier;
            this.unlockableRewardIdentifier = unlockableRewardIdentifier;
        }
    }

    public static class AchievementManager
    {
        static readonly List<AchievementDef> defs = new List<AchievementDef>();

        // Finds every type carrying RegisterAchievementAttribute in the loaded assemblies.
        internal static void Collect()
        {
            defs.Clear();
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = asm.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var t in types)
                {
                    var attr = (RegisterAchievementAttribute)Attribute.GetCustomAttribute(t, typeof(RegisterAchievementAttribute), false);
                    if (attr != null && typeof(Achievements.BaseAchievement).IsAssignableFrom(t))
                        defs.Add(new AchievementDef { identifier = attr.identifier, unlockableRewardIdentifier = attr.unlockableRewardIdentifier, type = t });
                }
            }
            foreach (var user in LocalUserManager.readOnlyLocalUsersList) Install(user);
        }

        public static AchievementDef GetAchievementDef(string id) => defs.FirstOrDefault(d => d.identifier == id);

        internal static void Install(LocalUser user)
        {
            foreach (var def in defs)
            {
                if (user.userProfile.HasAchievement(def.identifier) || user.achievements.Any(a => a.achievementDef == def)) continue;
                var a = (Achievements.BaseAchievement)Activator.CreateInstance(def.type);
                a.achievementDef = def;
                a.localUser = user;
                user.achievements.Add(a);
                a.OnInstall();
            }
        }
    }
}

namespace RoR2.Achievements
{
    public abstract class BaseAchievement
    {
        public LocalUser localUser;
        public AchievementDef achievementDef;

        public virtual void OnInstall() { }
        public virtual void OnUninstall() { }

        internal void Uninstall()
        {
            OnUninstall();
            localUser.achievements.Remove(this);
        }

        // Earns the achievement: its unlockable goes into the user's profile, and the server learns of it.
        public void Grant()
        {
            var profile = localUser.userProfile;
            if (profile.HasAchievement(achievementDef.identifier)) return;
            profile.achievements.Add(achievementDef.identifier);
            var reward = UnlockableCatalog.GetUnlockableDef(achievementDef.unlockableRewardIdentifier);
            profile.GrantUnlockable(reward);
            if (reward && localUser.currentNetworkUser) localUser.currentNetworkUser.ServerHandleUnlock(reward);
            Debug.Log("Achievement granted: " + achievementDef.identifier);
            Uninstall();
        }
    }
}
