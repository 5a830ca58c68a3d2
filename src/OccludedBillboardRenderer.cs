/*
 * Draws billboard icons but hides any that are behind the camera, behind terrain, or overlapped on
 * screen by a nearer visible icon. sortedItems holds a wrapper for every icon, and hidden icons
 * are moved out of the base renderer into invisibleItems. Visibility is recalculated every 0.3
 * seconds and before each mesh rebuild. It is only recalculated when the camera has moved or
 * turned, or after PositionTracker.Reset following an add or remove.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class OccludedBillboardRenderer : BillboardRenderer
{
    private List<BillboardRenderer.Billboard> invisibleItems = new List<BillboardRenderer.Billboard>();
    private List<SortableBillboard> sortedItems = new List<SortableBillboard>();
    private PositionTracker cameraPosition = new PositionTracker();

    public OccludedBillboardRenderer()
    {
    }

    private void Awake()
    {
        base.StartCoroutine(UpdateVisibilityCo());
    }

    private IEnumerator UpdateVisibilityCo()
    {
        while (true)
        {
            UpdateVisibility();
            yield return new WaitForSeconds(0.3f);
        }
    }

    private void UpdateVisibility()
    {
        Camera camera = Camera.main;
        if (!this.cameraPosition.NeedsUpdate(camera.transform))
        {
            return;
        }
        // Icon sizes are fractions of the shorter screen side; size 0.05 on a 1920x1080 screen
        // gives 54 pixels.
        float single = Mathf.Min((float)Screen.width, (float)Screen.height);
        using (List<SortableBillboard>.Enumerator enumerator = this.sortedItems.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                SortableBillboard current = enumerator.Current;
                current.screenPosition = camera.WorldToScreenPoint(current.billboard.position);
                current.screenSize = current.billboard.size * single;
                // Each pass starts from scratch: a point with positive depth is in front of the
                // camera.
                current.shouldRender = current.screenPosition.z > 0f;
                current.distance = current.screenPosition.z;
            }
        }
        // Sorting nearest first means that when icons overlap, the nearer one always wins.
        this.sortedItems.Sort(SortableBillboard.CompareDistance);
        TerrainFacade instance = TerrainFacade.Instance;
        Vector3 position = camera.transform.position;
        int num = 0;
        while (num < this.sortedItems.Count)
        {
            SortableBillboard item = this.sortedItems[num];
            if (item.shouldRender)
            {
                // The per-billboard cache is handed to the terrain test so it can be reused
                // between passes.
                item.shouldRender = !HideIfBehindTerrain.IsBehindTerrain(instance, position, item.billboard.position, item.raycastResultCache);
            }
            // Only icons whose state changes are moved between the base renderer and
            // invisibleItems.
            if (item.shouldRender != item.isRendering)
            {
                BillboardRenderer.Billboard billboard = item.billboard;
                if (item.shouldRender)
                {
                    this.AddItem(billboard);
                    this.invisibleItems.Remove(billboard);
                }
                else
                {
                    this.invisibleItems.Add(billboard);
                    base.RemoveItem(billboard.guid, true);
                }
            }
            if (item.shouldRender)
            {
                // Hides farther icons whose square footprint overlaps this one, using the larger
                // of the x and y gaps between their centres.
                for (int i = num + 1; i < this.sortedItems.Count; i++)
                {
                    SortableBillboard sortableBillboard = this.sortedItems[i];
                    if (sortableBillboard.shouldRender)
                    {
                        Vector3 offset = item.screenPosition - sortableBillboard.screenPosition;
                        float gap = Mathf.Max(Mathf.Abs(offset.x), Mathf.Abs(offset.y));
                        // Example: sizes 54 and 40 give a limit of 47 pixels; centres 30 apart
                        // horizontally and 10 vertically give a gap of 30, so the farther icon is
                        // hidden.
                        if (gap < (item.screenSize + sortableBillboard.screenSize) / 2f)
                        {
                            sortableBillboard.shouldRender = false;
                        }
                    }
                }
                num++;
            }
            else
            {
                num++;
            }
        }
    }

    public override void AddIcon(Guid guid, Vector3 position, float size, Texture texture, Color color)
    {
        base.AddIcon(guid, position, size, texture, color);
        SortableBillboard sortableBillboard = new SortableBillboard()
        {
            billboard = base.FindItem(guid)
        };
        this.sortedItems.Add(sortableBillboard);
        this.cameraPosition.Reset();
    }

    /// <summary>
    /// Searches the wrappers rather than the base list, so hidden icons can still be found; returns
    /// null when the guid is unknown.
    /// </summary>
    protected override BillboardRenderer.Billboard FindItem(Guid guid)
    {
        using (List<SortableBillboard>.Enumerator enumerator = this.sortedItems.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                SortableBillboard current = enumerator.Current;
                if (current.billboard.guid != guid)
                {
                    continue;
                }
                return current.billboard;
            }
            return null;
        }
    }

    public override void RemoveAllItems()
    {
        base.RemoveAllItems();
        this.invisibleItems.Clear();
        this.sortedItems.Clear();
    }

    protected override void BuildMeshData()
    {
        // Visibility is refreshed first, so the mesh reflects the current camera.
        this.UpdateVisibility();
        base.BuildMeshData();
    }

    public override void RemoveItem(Guid guid, bool showNonExistWarning = true)
    {
        // A hidden icon exists only in invisibleItems, so it is removed there instead of from the
        // base renderer.
        int num = this.invisibleItems.FindIndex((BillboardRenderer.Billboard i) => i.guid == guid);
        if (num >= 0)
        {
            this.invisibleItems.RemoveAt(num);
        }
        else
        {
            base.RemoveItem(guid, showNonExistWarning);
        }
        num = this.sortedItems.FindIndex((SortableBillboard i) => i.billboard.guid == guid);
        if (num >= 0)
        {
            this.sortedItems.RemoveAt(num);
        }
        else if (showNonExistWarning)
        {
            Debug.LogError(string.Concat("Failed to find item: ", guid));
        }
        this.cameraPosition.Reset();
    }

    private class PositionTracker
    {
        private Vector3 lastPos;

        private Vector3 lastDir;

        public PositionTracker()
        {
        }

        /// <summary>
        /// Records the new pose whenever it reports a change, so the next call compares against it.
        /// </summary>
        public bool NeedsUpdate(Transform camera)
        {
            Vector3 position = camera.position;
            Vector3 vector3 = camera.forward;
            if ((this.lastPos - position).magnitude <= 1f && (this.lastDir - vector3).magnitude <= 0.001f)
            {
                return false;
            }
            this.lastPos = position;
            this.lastDir = vector3;
            return true;
        }

        /// <summary>
        /// The zero direction is one unit away from any forward vector, so the next NeedsUpdate
        /// returns true.
        /// </summary>
        public void Reset()
        {
            this.lastDir = Vector3.zero;
            this.lastPos = Vector3.zero;
        }
    }

    private class SortableBillboard
    {
        public BillboardRenderer.Billboard billboard;

        public float distance;

        /// <summary>
        /// An icon counts as drawn while its billboard has a parent.
        /// </summary>
        public bool isRendering
        {
            get
            {
                return this.billboard.parent != null;
            }
        }

        public Vector3 screenPosition;

        public float screenSize;

        public bool shouldRender = true;

        public HeightmapData.RaycastResultCache raycastResultCache = new HeightmapData.RaycastResultCache();

        public SortableBillboard()
        {
        }

        public static int CompareDistance(SortableBillboard a, SortableBillboard b)
        {
            int num = a.distance.CompareTo(b.distance);
            if (num == 0)
            {
                // On equal depth, an icon that is already drawn sorts first, so ties keep the
                // current winner visible.
                num = b.isRendering.CompareTo(a.isRendering);
            }
            return num;
        }
    }
}
