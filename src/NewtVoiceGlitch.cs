/*
 * Two chat-text effects for Newt's lines. VoidRipple is added to each ChatBox's message text when
 * the box starts, and on every frame it shakes each visible character inside a TextMeshPro link
 * whose id is newtvoid. WaveStripPatch removes voffset tags from Newt's chat messages before they
 * are stored. Both follow the WavyText setting: with it on, the ripple runs and the tags stay;
 * with it off, the ripple stops and the tags are stripped.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using HarmonyLib;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;

namespace NewtsBargain;

internal class VoidRipple : MonoBehaviour
{
    internal TMP_Text text;

    private void LateUpdate()
    {
        try
        {
            if (!Plugin.WavyText.Value || !text || !text.isActiveAndEnabled
                || text.text == null
                || text.text.IndexOf("newtvoid", System.StringComparison.Ordinal) < 0) return;
            // The mesh is regenerated first so the offsets land on fresh vertices; otherwise they
            // would add up from frame to frame.
            text.ForceMeshUpdate();
            var info = text.textInfo;
            bool dirty = false;
            float t = Time.unscaledTime;
            for (int l = 0; l < info.linkCount; l++)
            {
                var link = info.linkInfo[l];
                if (link.GetLinkID() != "newtvoid") continue;
                for (int i = link.linkTextfirstCharacterIndex;
                     i < link.linkTextfirstCharacterIndex + link.linkTextLength
                     && i < info.characterCount; i++)
                {
                    var ch = info.characterInfo[i];
                    if (!ch.isVisible) continue;
                    var verts = info.meshInfo[ch.materialReferenceIndex].vertices;
                    // The offset scales with glyph size: a 20-point character moves up to 0.7
                    // units on each axis, along a sine and a cosine whose phase shifts with the
                    // character index.
                    float amp = ch.pointSize * 0.035f;
                    var off = new Vector3(
                        Mathf.Sin(t * 37f + i * 1.7f),
                        Mathf.Cos(t * 41f + i * 2.3f), 0f) * amp;
                    for (int k = 0; k < 4; k++) verts[ch.vertexIndex + k] += off;
                    dirty = true;
                }
            }
            if (dirty) text.UpdateVertexData(TMP_VertexDataUpdateFlags.Vertices);
        }
        catch
        {
        }
    }
}

[HarmonyPatch(typeof(ChatBox), "Start")]
internal static class VoidRipplePatch
{
    private static void Postfix(ChatBox __instance)
    {
        try
        {
            var input = Traverse.Create(__instance).Field("messagesText")
                .GetValue<TMP_InputField>();
            var tmp = input ? input.textComponent : null;
            // Skips text that already carries a ripple, so repeated Start calls don't stack
            // components.
            if (!tmp || tmp.GetComponent<VoidRipple>()) return;
            tmp.gameObject.AddComponent<VoidRipple>().text = tmp;
        }
        catch (System.Exception e)
        {
            Plugin.Log.LogError(e);
        }
    }
}

[HarmonyPatch]
internal static class WaveStripPatch
{
    private static readonly Regex voffset
        = new Regex(@"</?voffset[^>]*>");

    /// <summary>
    /// Patches every public static Chat.AddMessage overload that takes just one string.
    /// </summary>
    private static IEnumerable<System.Reflection.MethodBase> TargetMethods()
    {
        foreach (var m in typeof(Chat).GetMethods(
                     System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public))
            if (m.Name == "AddMessage"
                && m.GetParameters().Length == 1
                && m.GetParameters()[0].ParameterType == typeof(string))
                yield return m;
    }

    private static void Prefix(ref string __0)
    {
        // Acts only when wavy text is off and the message contains the >Newt: marker, leaving
        // other chat untouched.
        if (Plugin.WavyText.Value || __0 == null
            || __0.IndexOf(">Newt:", System.StringComparison.Ordinal) < 0) return;
        __0 = voffset.Replace(__0, string.Empty);
    }
}
