/*
 * Represents one editable vertex of a line, or a node, together with an optional Unity marker
 * object shown for it. The marker keeps its own position, index and selection state. Show creates
 * or removes the GameObject from the digitiser's prefab and parent. Moves update the stored
 * position and the object if it exists, then tell the parent line through MovePointMarker. A node
 * marker is one whose nodeId is set: it counts as an end point, is never re-indexed and gets a
 * name without an index.
 */
using UnityEngine;
using System;

namespace AssemblyCSharp
{
    public class LinePointMarker
    {
        // Construction
        public LinePointMarker(Guid lineId, bool isEndPoint, int pointIndex, Vector3 position, IHasPointMarkersReadOnly parentLine)
        {
            this.PointIndex = pointIndex;
            this.parentLine = parentLine;
            this.arcId = lineId;
            this.IsEndPoint = isEndPoint;
            this.position = position;
        }

        /// <summary>
        /// In the node constructor, arcId stays Guid.Empty and IsEndPoint is forced to true.
        /// </summary>
        public LinePointMarker(Guid nodeId, int pointIndex, Vector3 position, IHasPointMarkersReadOnly parentLine)
        {
            this.PointIndex = pointIndex;
            this.parentLine = parentLine;
            this.nodeId = nodeId;
            this.IsEndPoint = true;
            this.position = position;
        }

        // Fields
        public int PointIndex;
        /// <summary>
        /// Assigning this directly does not recolour the marker object; Select does both.
        /// </summary>
        public bool IsSelected;
        public bool IsEndPoint;


        // Methods

        public System.Nullable<System.Guid> NodeId
        {
            get
            {
                return this.nodeId;
            }
        }

        public Guid ArcId
        {
            get
            {
                return this.arcId;
            }
        }

        public Vector3 Position
        {
            get
            {
                return this.position;
            }
        }

        public IHasPointMarkersReadOnly ParentLine
        {
            get
            {
                return this.parentLine;
            }
        }

        public void DestroyMarkerObject()
        {
            if (this.markerObject != null)
            {
                UnityEngine.Object.Destroy(this.markerObject);
            }
        }

        /// <summary>
        /// Always destroys first, so Show(true) on a visible marker replaces its object instead of
        /// adding a second one.
        /// </summary>
        public void Show(bool on)
        {
            this.DestroyMarkerObject();
            if (on)
            {
                this.CreateMarkerObject(this.PointIndex);
            }
        }

        /// <summary>
        /// Setting a node id turns the marker into a node marker: ReIndex then ignores it, and the
        /// node name appears on the next Show(true).
        /// </summary>
        public void ResetNodeId(Guid id)
        {
            this.nodeId = id;
        }

        public void ReIndex(int index)
        {
            if (!this.nodeId.HasValue) // Cannot ReIndex a node
            {
                // A hidden marker is renumbered too; only the name needs a marker object.
                this.PointIndex = index;
                if (this.markerObject != null)
                {
                    string splitString = "_PointMarker_";
                    string name = this.markerObject.name;
                    // Keeps the name up to and including the separator and appends the new index,
                    // e.g. "Line (id)_PointMarker_3" reindexed to 7 becomes "Line
                    // (id)_PointMarker_7".
                    int splitIndex = name.IndexOf(splitString) + splitString.Length;
                    string newName = name.Substring(0,splitIndex);
                    this.markerObject.name = String.Format("{0}{1}", newName, index);
                }
            }
        }

        public void Select(bool selected)
        {
            this.IsSelected = selected;
            if (this.markerObject != null)
            {
                this.markerObject.GetComponent<Renderer>().material.color = this.GetPointColour();
            }
        }

        public void MoveBy(Vector3 moveBy, bool updateLine)
        {
            Vector3 tempPosition = position + moveBy;
            // The offset is applied in x and z only. Its y is discarded, because y is replaced by
            // the terrain surface altitude at the new spot, so the marker stays on the ground.
            SetPosition(new Vector3 (tempPosition.x, GeometryFacade.Terrain.GetAltitude (tempPosition.x, tempPosition.z, true), tempPosition.z));
            parentLine.MovePointMarker(this, updateLine);
        }

        public void MoveTo(Vector3 position, bool updateLine)
        {
            SetPosition(position);
            this.parentLine.MovePointMarker(this, updateLine);
        }

        private void SetPosition(Vector3 position)
        {
            this.position = position;
            if (this.markerObject != null)
            {
                this.markerObject.transform.position = position;
            }
        }

        private void CreateMarkerObject(int index)
        {
            GameObject markerPrefab;
            GameObject pileToParentTo;

            GeometryFacade.Digitiser.GetPointMarkerInfo(out markerPrefab, out pileToParentTo);
            
            // Create the point marker object
            this.markerObject = (GameObject)GameObject.Instantiate(markerPrefab, this.position, Quaternion.identity);
            Radical.SetParent(this.markerObject, pileToParentTo);
            // Position is set again after parenting so the object ends at the marker's position
            // whatever SetParent did to its transform.
            this.markerObject.transform.position = position;

            this.markerObject.GetComponent<Renderer>().material.color = this.GetPointColour();
            if (this.IsEndPoint)
            {
                // End points are drawn at one and a half times the size of other points.
                markerObject.transform.localScale *= 1.5f;
            }
            if (!nodeId.HasValue)
            {
                this.markerObject.name = String.Format("Line ({0})_PointMarker_{1}", this.arcId, index);
            }
            else
            {
                this.markerObject.name = String.Format("NODE ({0})_PointMarker", this.nodeId);
            }
        }

        private Color GetPointColour()
        {
            bool isEndNode = (nodeId.HasValue || this.IsEndPoint);
            // Selection takes priority over type: a selected marker is magenta; otherwise nodes
            // and end points are green and inner points are yellow.
            return this.IsSelected ? this.SelectedColour : isEndNode ? this.DeselectedNodeColour : this.DeselectedColour;
        }


        // Fields
        private System.Nullable<System.Guid> nodeId;
        private Guid arcId;
        private Color SelectedColour = Color.magenta;
        private Color DeselectedColour = Color.yellow;
        private Color DeselectedNodeColour = Color.green;

        private Vector3 position;

        private IHasPointMarkersReadOnly parentLine;
        private GameObject markerObject;
    }
}
