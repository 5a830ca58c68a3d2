/*
 * Line renderer whose lines also carry a border colour, body and cap textures, and fade start and
 * end values. These are written into shader properties when each material group's material is
 * built.
 */
using System;
using UnityEngine;

public class RoadLineRenderer : LineRendererBaseT<RoadLineRenderer>
{
    class RoadLine : LineRendererBase.Line
    {
        public Color BorderColor;
        public Texture LineTexture;
        public Texture LineCapTexture;
        public float FadeStart;
        public float FadeEnd;

        public override bool SameMaterial(LineRendererBase.Line line)
        {
            // The cast requires the other line to be a RoadLine. Lines share a material only when
            // every colour, texture and fade value matches.
            RoadLine roadLine = (RoadLine)line;
            return roadLine.color == color && roadLine.BorderColor == BorderColor && roadLine.LineTexture == LineTexture && roadLine.LineCapTexture == LineCapTexture && roadLine.FadeStart == FadeStart && roadLine.FadeEnd == FadeEnd;
        }

        public override void SetupLineMaterial(Material mat)
        {
            base.SetupLineMaterial(mat);

            SetupMaterial(mat, LineTexture);
        }

        public override void SetupLineCapMaterial(Material mat)
        {
            base.SetupLineCapMaterial(mat);

            SetupMaterial(mat, LineCapTexture);
        }

        void SetupMaterial(Material mat, Texture tex)
        {
            mat.SetColor("_Color", color);
            mat.SetColor("_BorderColor", BorderColor);
            mat.SetFloat("_FadeStart", FadeStart);
            mat.SetFloat("_FadeEnd", FadeEnd);

            // A texture is set only when one is given; otherwise the material keeps its own
            // _MainTex. The cap texture is null when the short overload is used.
            if (tex != null)
            {
                mat.SetTexture("_MainTex", tex);
            }
        }
    }

    const float kEndLengthDistance = 400f;
    const float kEndLengthPercent = 0.2f;

    public void AddLine(Guid guid, Vector3[] points, Color color, Color borderColor, float fadeStart, float fadeEnd, float lineWidth, Texture lineTexture)
    {
        // The short overload uses the line width as the cap width and passes no cap texture.
        AddLine(guid, points, color, borderColor, fadeStart, fadeEnd, lineWidth, lineTexture, lineWidth, null);
    }

    public void AddLine(Guid guid, Vector3[] points, Color color, Color borderColor, float fadeStart, float fadeEnd, float lineWidth, Texture lineTexture, float lineCapWidth, Texture lineCapTexture)
    {
        RoadLine newLine = new RoadLine();
        newLine.BorderColor = borderColor;
        newLine.LineTexture = lineTexture;
        newLine.LineCapTexture = lineCapTexture;
        newLine.FadeStart = fadeStart;
        newLine.FadeEnd = fadeEnd;

        AddLine(newLine, guid, points, color, lineWidth, lineCapWidth);
    }
}
