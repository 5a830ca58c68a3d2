/*
 * Stores serialized preview polygons and DTM/DSM grids and draws them as editor gizmos, each layer
 * shown only when its toggle is on and its data is set. The polygon and grid fields are hidden in
 * the inspector, so they are filled by other code or by serialization, not edited by hand.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SourceDataPreview : MonoBehaviour {
    [Serializable]
    public class Polygon {
        public List<Vector3> points = new List<Vector3> ();

        public Polygon () { }
        public Polygon (List<Vector3> points_) {
            points = points_;
        }

        /// <summary>
        /// Draws the polyline segment by segment, without closing it. The first segment is drawn at
        /// half alpha, which marks where the path starts and which way it runs. For example, 3
        /// points give 2 lines, the first one fainter. With fewer than 2 points nothing is drawn.
        /// </summary>
        public void Draw (Color col) {
            for (int i = 1; i < points.Count; ++i) {
                Color tmp = col;
                if (i == 1) { tmp.a = tmp.a / 2.0f; }
                Debug.DrawLine (points[i - 1], points[i], tmp);
            }
        }
    }

    [Serializable]
    public class GridCol {
        public bool[] values;
        /// <summary>
        /// Forwards to the values array, so an index outside it throws as any array access would.
        /// </summary>
        public bool this[int index] {
            get { return values[index]; }
            set { values[index] = value; }
        }
    }

    public string country;
    public string area;

    [HideInInspector]
    public Polygon gridBorderDTM;
    [HideInInspector]
    public Polygon gridTrimmedBorderDTM;
    [HideInInspector]
    public List<Polygon> tilesDTM;
    [HideInInspector]
    public List<Polygon> tilesDSM;
    [HideInInspector]
    public Polygon surroundingTerrain;
    [HideInInspector]
    public Polygon borderSource;
    [HideInInspector]
    public Polygon borderOutput;
    [HideInInspector]
    public BorderSettings borderSettings;
    [HideInInspector]
    public GridCol[] gridDTM;
    [HideInInspector]
    public GridCol[] gridDSM;

    public bool showDSM = true;
    public bool showDTM = true;
    public bool showSurroundingTerrain = true;
    public bool showBorder = true;
    public bool showBorderSettings = true;

    /// <summary>
    /// Debug.DrawLine inside Polygon.Draw draws lines that show in the Scene view while gizmos are
    /// drawn. Each layer is null-checked, so unset data is simply skipped.
    /// </summary>
    private void OnDrawGizmos () {
        if (showDSM && tilesDSM != null) {
            foreach (var item in tilesDSM) {
                item.Draw (Color.red);
            }
        }
        if (showDTM) {
            if (tilesDTM != null) {
                foreach (var item in tilesDTM) {
                    item.Draw (Color.blue);
                }
            }
            if (gridBorderDTM != null) {
                // Multiplying a Color scales alpha as well, so Color.blue * 0.1f gives (0, 0, 0.1,
                // 0.1): both dark and mostly transparent. Draw then halves that alpha again for
                // the first segment.
                gridBorderDTM.Draw (Color.blue * 0.1f);
            }
            if (gridTrimmedBorderDTM != null) {
                gridTrimmedBorderDTM.Draw (new Color (0.5f, 0.5f, 1f) * 0.2f);
            }
        }
        if (showSurroundingTerrain && surroundingTerrain != null) {
            surroundingTerrain.Draw (Color.green);
        }
        if (showBorder) {
            if (borderSource != null) {
                borderSource.Draw (Color.grey);
            }
            if (borderOutput != null) {
                borderOutput.Draw (Color.white);
            }
        }
        if (showBorderSettings && borderSettings != null) {
            borderSettings.OnDrawGizmos ();
        }
    }
}
