/*
 * Batches many items into a growing set of child mesh renderers, each holding one combined mesh
 * and a material array. An item goes into the first submesh that stays under kMaxVertexCount with
 * it added; if none fits, a new child GameObject is created. Adding or removing an item only marks
 * the mesh data dirty, and the base class calls BuildMeshData later. Each rebuild groups a
 * submesh's items by SameMaterial, asks the subclass to build the mesh, and swaps in the new mesh
 * and materials after destroying the old ones.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Text;

/// <summary>
/// Base class for renderers that batch a group of items onto multiple meshes, resulting in fewer draw calls
/// </summary>
public abstract class BatchedRendererBaseT<TSubMesh, TItem> : BatchedRendererBase 
    where TSubMesh : BatchedRendererBaseT<TSubMesh, TItem>.SubMesh, new()
    where TItem : BatchedRendererBaseT<TSubMesh,TItem>.Item
{
    /// <summary>
    /// Tracks the items of one child renderer; Remove and Clear also null each item's parent so
    /// that it no longer points at this submesh.
    /// </summary>
    public class SubMesh : BatchedRendererBase.SubMesh
    {
        public List<TItem> items = new List<TItem>();

        public virtual void Add(TItem item) { items.Add(item); }
        public virtual void Remove(TItem item, MonoBehaviour owner)
        {
            items.Remove(item);
            item.parent = null;
        }

        public virtual void Clear()
        {
            foreach (var i in items)
            {
                i.parent = null;
            }
            items.Clear();
        }
    }

    public abstract class Item
    {
        public Guid guid;
        /// <summary>
        /// Set by AddItem and used by RemoveItem to reach the owning submesh.
        /// </summary>
        public TSubMesh parent;

        public abstract bool SameMaterial(TItem item);
    }

    protected const int kMaxVertexCount = 65000;

    protected abstract int GetVertexCount(TSubMesh submesh, TItem newItem);

    protected abstract Mesh BuildSubMesh(TSubMesh sub, List<TItem> differentMaterials, List<int> materialIndices, out Material[] newMaterials);

    protected List<TSubMesh> subMeshes = new List<TSubMesh>();

    protected TSubMesh AddSubMeshRenderer(GameObject go)
    {
        go.AddComponent<MeshFilter>().sharedMesh = new Mesh();
        var r = go.AddComponent<MeshRenderer>();
        // Batched meshes neither cast nor receive shadows.
        r.receiveShadows = r.castShadows = false;
        var m = new TSubMesh();
        m.renderer = r;
        subMeshes.Add(m);
        return m;
    }

    TSubMesh BuildSubMeshRenderer(string name)
    {
        var go = new GameObject(name);
        // The child is parented under this renderer and takes this GameObject's name.
        go.transform.parent = transform;
        return AddSubMeshRenderer(go);
    }

    protected virtual TItem FindItem(Guid guid)
    {
        foreach (var sm in subMeshes)
        {
            foreach (var n in sm.items)
            {
                if (n.guid == guid) return n;
            }
        }
        return null;
    }

    /// <summary>
    /// First fit: existing submeshes are scanned in order, and a submesh is chosen when its count
    /// from GetVertexCount, with the new item included, stays below kMaxVertexCount. Otherwise a
    /// new child is created.
    /// </summary>
    TSubMesh GetSubMeshForItem(TItem item)
    {

        foreach (var sm in subMeshes)
        {
            if (GetVertexCount(sm, item) < kMaxVertexCount) return sm;
        }

        return BuildSubMeshRenderer(name);
    }

    protected void AddItem(TItem item)
    {

        var sm = GetSubMeshForItem(item);

        item.parent = sm;

        sm.Add(item);

        InvalidateMeshData();
    }

    /// <summary>
    /// Returns whether an item with the given GUID exists in this renderer
    /// </summary>
    public bool ItemExists(Guid guid)
    {
        return FindItem(guid) != null;
    }

    /// <summary>
    /// Searches every submesh in turn. An unknown GUID logs all items, unless showNonExistWarning
    /// is false, and nothing else changes.
    /// </summary>
    public virtual void RemoveItem(Guid guid, bool showNonExistWarning = true)
    {
        var l = FindItem(guid);
        if (l == null)
        {
            if (showNonExistWarning) Debug.LogError("Item with GUID " + guid + " doesn't exist\n\n " + ItemsToString(), this);
            return;
        }

        l.parent.Remove(l, this);
        InvalidateMeshData();
    }

    protected override void BuildMeshData()
    {
        // The base clears the dirty flag before any rebuilding starts.
        base.BuildMeshData();

        // With no items anywhere, all child meshes are destroyed instead of rebuilt; otherwise
        // every submesh is rebuilt, empty ones included.
        if (!subMeshes.Any(sm => sm.items.Count > 0))
        {
            CleanMesh();
            return;
        }

        var matIndices = new List<int>();
        for (int i = 0; i < subMeshes.Count; ++i)
        {
            var sub = subMeshes[i];
            var differentMaterials = GetDifferentMaterials(sub, matIndices);
            Material[] newMaterials;
            var newMesh = BuildSubMesh(sub, differentMaterials, matIndices, out newMaterials);

            // This submesh owns its previous material array, which is destroyed before the new one
            // replaces it.
            foreach (var m in sub.materials)
            {
                Destroy(m);
            }

            sub.materials = newMaterials;

            sub.renderer.sharedMaterials = newMaterials;

            newMesh.name = name;
            // Passing true makes the mesh no longer readable, releasing its CPU-side copy after
            // upload.
            newMesh.UploadMeshData(true);
            var mf = sub.renderer.GetComponent<MeshFilter>();
            DestroyImmediate(mf.sharedMesh);
            mf.sharedMesh = newMesh;

            // The first mesh's bounds are grown to take in every later submesh's mesh.
            if (i > 0)
            {
                var firstMesh = subMeshes[0].renderer.GetComponent<MeshFilter>().sharedMesh;
                var firstBounds = firstMesh.bounds;
                firstBounds.Encapsulate(newMesh.bounds);
                firstMesh.bounds = firstBounds;
            }

        }

    }

    void CleanMesh()
    {
        var filters = GetComponentsInChildren<MeshFilter>();
        foreach (var mf in filters)
        {
            DestroyImmediate(mf.sharedMesh);
            mf.sharedMesh = null;
        }
    }

    protected string ItemsToString()
    {
        int count = 0;
        foreach (TSubMesh m in subMeshes) count += m.items.Count;
        var edgeStr = new StringBuilder();
        edgeStr.Append("Lines (").Append(count).Append("): \n");
        foreach (var m in subMeshes)
        {
            foreach (var v in m.items)
            {
                edgeStr.Append(v.ToString()).Append('\n');
            }
        }
        return edgeStr.ToString();
    }


    /// <summary>
    /// Empties all submeshes but keeps their renderers; the next rebuild then finds no items and
    /// destroys the meshes.
    /// </summary>
    public virtual void RemoveAllItems()
    {
        foreach (var m in subMeshes)
        {
            m.Clear();
        }
        InvalidateMeshData();
    }

    public virtual void PrepareEditorRenderer()
    {
        BuildMeshData();
    }

    #region Utility Methods

    [ContextMenu("Log items")]
    void LogItems()
    {
        Debug.Log(ItemsToString(), null);
    }

    /// <summary>
    /// Groups items by SameMaterial. differentMaterials keeps the first item of each group, and
    /// materialIndices gets each item's group index. Example: items A, B and C, where C matches A,
    /// give [A, B] and indices [0, 1, 0].
    /// </summary>
    protected List<TItem> GetDifferentMaterials(SubMesh sub, List<int> materialIndices)
    {
        var differentMaterials = new List<TItem>();
        materialIndices.Clear();
        if (materialIndices.Capacity < sub.items.Count) materialIndices.Capacity = sub.items.Count;

        for (int i = 0; i < sub.items.Count; ++i)
        {
            var n = sub.items[i];
            int foundMatIdx = differentMaterials.FindIndex(l => n.SameMaterial(l));
            if (foundMatIdx >= 0)
            {
                materialIndices.Add(foundMatIdx);
            }
            else
            {
                materialIndices.Add(differentMaterials.Count);
                differentMaterials.Add(n);
            }
        }

        return differentMaterials;
    }



    #endregion
}
