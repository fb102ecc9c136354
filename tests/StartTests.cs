/*
 * Starts the world once through the loader and checks what the plug-in leaves behind at startup.
 * It must be registered under its GUID. Its config file must hold four settings with their default
 * values and no "Newt sings" entry. Its three network message types must already be registered.
 * Every class in its assembly that carries HarmonyPatch must own at least one applied prefix,
 * postfix or finalizer.
 */
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using HarmonyLib;
using R2API.Networking;
using Xunit;

namespace NewtsBargain.Tests
{
    public class StartTests
    {
        [Fact]
        public void PluginStartsThroughTheLoaderAndAppliesEveryPatch()
        {
            World.Start();
            Assert.True(Chainloader.PluginInfos.ContainsKey("evrotor.newtsbargain"));

            string config = File.ReadAllText(World.ConfigFile);
            // Matching whole "key = value" lines checks that each setting is bound and also what
            // its default is.
            foreach (string line in new[] { "Where Elegy drops = LunarPods", "Newt speaks = true",
                         "Newt comments on the Bazaar = true", "Always translate Newt = false" })
                Assert.Contains(line, config);
            Assert.DoesNotContain("Newt sings", config);

            // Already registered by the plug-in, so registering again is refused.
            Assert.False(NetworkingAPI.RegisterMessageType<NewtFxMessage>());
            Assert.False(NetworkingAPI.RegisterMessageType<NewtChatMessage>());
            Assert.False(NetworkingAPI.RegisterMessageType<NewtTalkState>());

            // A patch failure is caught only through the log, so both words must appear in the
            // same log line.
            Assert.DoesNotContain(World.Log, l => l.Contains("Patch ") && l.Contains(" failed"));
            // Inherit is false, so only classes that declare HarmonyPatch themselves are checked.
            var patchClasses = typeof(Plugin).Assembly.GetTypes().Where(t => t.GetCustomAttributes(typeof(HarmonyPatch), false).Length > 0);
            // Collects the declaring classes of every prefix, postfix and finalizer on every
            // patched method in the process. Transpilers are not included, so a class that only
            // transpiles would fail the check below.
            var owners = Harmony.GetAllPatchedMethods().Select(Harmony.GetPatchInfo)
                .SelectMany(p => p.Prefixes.Concat(p.Postfixes).Concat(p.Finalizers)).Select(p => p.PatchMethod.DeclaringType).ToHashSet();
            foreach (var t in patchClasses) Assert.Contains(t, owners);
        }
    }
}
