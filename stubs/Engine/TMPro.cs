// Stand-in for TextMeshPro (TMPro): text components laid out for real with a simple monospace layout, link spans, and vertex data.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum TMP_VertexDataUpdateFlags { Vertices = 1 }

    public struct TMP_CharacterInfo
    {
        public char character;
        public bool isVisible;
        public float pointSize;
        public int materialReferenceIndex;
        public int vertexIndex;
        public float baseLine, ascender, descender;
        public Vector3 bottomLeft, topLeft, topRight, bottomRight;
    }

    public struct TMP_LinkInfo
    {
        public int linkTextfirstCharacterIndex, linkTextLength;
        internal string id;

        public string GetLinkID() => id ?? string.Empty;
    }

    public struct TMP_MeshInfo
    {
        public Vector3[] vertices;
        public int vertexCount;
    }

    public class TMP_TextInfo
    {
        public int characterCount, linkCount;
        public TMP_CharacterInfo[] characterInfo = Array.Empty<TMP_CharacterInfo>();
        public TMP_LinkInfo[] linkInfo = Array.Empty<TMP_LinkInfo>();
        public TMP_MeshInfo[] meshInfo = { new TMP_MeshInfo { vertices = Array.Empty<Vector3>() } };
    }

    public abstract class TMP_Text : Graphic
    {
        // The layout: every character is Advance em wide; lines are LineHeight em apart, top-left aligned in the rect.
        const float Advance = 0.6f, Ascent = 0.8f, Descent = 0.2f, LineHeight = 1.2f;

        string m_text = string.Empty;
        TMP_TextInfo m_textInfo;
        Bounds m_bounds;

        /// <summary>
        /// Setting text here only stores it, so textInfo and textBounds stay as they were until
        /// ForceMeshUpdate runs; TextMesh Pro instead marks the text dirty and lays it out again on
        /// the next canvas rebuild.
        /// </summary>
        public virtual string text { get => m_text; set => m_text = value ?? string.Empty; }
        public float fontSize { get; set; } = 36f;
        /// <summary>
        /// This flag is stored but never read: layout always uses fontSize, whereas TextMesh Pro
        /// with auto-sizing fits the size to the rect.
        /// </summary>
        public bool enableAutoSizing { get; set; }
        public TMP_TextInfo textInfo => m_textInfo ??= new TMP_TextInfo();
        public Bounds textBounds => m_bounds;

        // Stand-in only: the vertices last pushed with UpdateVertexData (a copy), i.e. what was drawn.
        public Vector3[] DisplayedVertices { get; private set; }

        // Lays the text out again from scratch: tags hidden, links recorded, four vertices per visible character.
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) { Layout(); }

        /// <summary>
        /// The flags argument is ignored and every vertex of the first mesh is copied into
        /// DisplayedVertices; TextMesh Pro instead uploads the mesh data the flags name to its
        /// renderer.
        /// </summary>
        public void UpdateVertexData(TMP_VertexDataUpdateFlags flags)
        {
            TMP_MeshInfo mesh = textInfo.meshInfo[0];
            var shown = new Vector3[mesh.vertexCount];
            Array.Copy(mesh.vertices, shown, mesh.vertexCount);
            DisplayedVertices = shown;
        }

        void Layout()
        {
            string src = m_text ?? string.Empty;
            float size = fontSize;
            RectTransform rt = rectTransform;
            Rect area = rt != null ? rt.rect : new Rect(0f, 0f, 0f, 0f);
            float left = area.xMin, x = left, baseline = area.yMax - size * Ascent;

            var chars = new List<TMP_CharacterInfo>();
            var links = new List<TMP_LinkInfo>();
            var verts = new List<Vector3>();
            int openLink = -1;

            for (int i = 0; i < src.Length; i++)
            {
                char c = src[i];
                // Every well-formed tag is hidden here and only link tags take effect. TextMesh
                // Pro applies styling tags such as bold or color and shows unknown tags as text.
                // It also wraps lines at the rect's width, while this loop breaks lines only at a
                // newline.
                if (c == '<' && TagEnd(src, i) is int end)
                {
                    string tag = src.Substring(i + 1, end - i - 1);
                    string lower = tag.ToLowerInvariant();
                    if (lower.StartsWith("link=") || lower == "link")
                    {
                        if (openLink >= 0) CloseLink(links, openLink, chars.Count);
                        int idStart = i + 1 + 4, idLength = 0;
                        if (tag.Length > 4)
                        {
                            idStart = i + 1 + 5;
                            idLength = tag.Length - 5;
                            if (idLength >= 2 && (tag[5] == '"' || tag[5] == '\'') && tag[tag.Length - 1] == tag[5]) { idStart++; idLength -= 2; }
                        }
                        links.Add(new TMP_LinkInfo
                        {
                            linkTextfirstCharacterIndex = chars.Count,
                            id = src.Substring(idStart, idLength),
                        });
                        openLink = links.Count - 1;
                    }
                    else if (lower == "/link")
                    {
                        if (openLink >= 0) CloseLink(links, openLink, chars.Count);
                        openLink = -1;
                    }
                    i = end;
                    continue;
                }

                bool visible = !char.IsWhiteSpace(c) && !char.IsControl(c);
                float w = c == '\n' ? 0f : size * Advance;
                var info = new TMP_CharacterInfo
                {
                    character = c,
                    isVisible = visible,
                    pointSize = size,
                    materialReferenceIndex = 0,
                    vertexIndex = verts.Count,
                    baseLine = baseline,
                    ascender = baseline + size * Ascent,
                    descender = baseline - size * Descent,
                };
                info.bottomLeft = new Vector3(x, info.descender, 0f);
                info.topLeft = new Vector3(x, info.ascender, 0f);
                info.topRight = new Vector3(x + w, info.ascender, 0f);
                info.bottomRight = new Vector3(x + w, info.descender, 0f);
                if (visible)
                {
                    verts.Add(info.bottomLeft);
                    verts.Add(info.topLeft);
                    verts.Add(info.topRight);
                    verts.Add(info.bottomRight);
                }
                chars.Add(info);

                if (c == '\n')
                {
                    x = left;
                    baseline -= size * LineHeight;
                }
                else x += w;
            }
            if (openLink >= 0) CloseLink(links, openLink, chars.Count);

            TMP_TextInfo ti = textInfo;
            ti.characterCount = chars.Count;
            ti.characterInfo = chars.ToArray();
            ti.linkCount = links.Count;
            ti.linkInfo = links.ToArray();
            ti.meshInfo = new[] { new TMP_MeshInfo { vertices = verts.ToArray(), vertexCount = verts.Count } };

            if (verts.Count == 0)
            {
                m_bounds = new Bounds(new Vector3(area.center.x, area.center.y, 0f), Vector3.zero);
                return;
            }
            var b = new Bounds(verts[0], Vector3.zero);
            foreach (Vector3 v in verts) b.Encapsulate(v);
            m_bounds = b;
        }

        // A tag runs from '<' to the next '>', with no other '<' in between and no space right after the '<'.
        static int? TagEnd(string s, int open)
        {
            if (open + 1 >= s.Length || char.IsWhiteSpace(s[open + 1])) return null;
            for (int j = open + 1; j < s.Length; j++)
            {
                if (s[j] == '>') return j > open + 1 ? j : (int?)null;
                if (s[j] == '<') return null;
            }
            return null;
        }

        static void CloseLink(List<TMP_LinkInfo> links, int index, int characterCount)
        {
            TMP_LinkInfo link = links[index];
            link.linkTextLength = characterCount - link.linkTextfirstCharacterIndex;
            links[index] = link;
        }

        internal override void AfterClone()
        {
            m_textInfo = null;
            m_bounds = default;
            DisplayedVertices = null;
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        string m_text = string.Empty;

        public TMP_Text textComponent { get; set; }

        // Setting the field's text also shows it in its text component.
        public string text
        {
            get => m_text;
            set
            {
                m_text = value ?? string.Empty;
                if (textComponent) textComponent.text = m_text;
            }
        }
    }
}
