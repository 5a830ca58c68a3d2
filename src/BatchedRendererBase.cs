using UnityEngine;

/// <summary>
/// Base class for renderers that batch a group of items onto one mesh, resulting in fewer draw calls
/// </summary>
public abstract class BatchedRendererBase : MonoBehaviour
{
    public class SubMesh 
    {
        public Renderer renderer;
        public Material[] materials = new Material[0];
    }

    /// <summary>
    /// Changes are only flagged here. The mesh is rebuilt at most once, on LateUpdate or before
    /// render, whichever comes first.
    /// </summary>
    bool meshDataDirty;

    protected void InvalidateMeshData() { meshDataDirty = true; }

    void LateUpdate()
    {
        if (meshDataDirty) BuildMeshData();
    }

    protected virtual void OnWillRenderObject()
    {
        if (meshDataDirty) BuildMeshData();
    }

    /// <summary>
    /// To be overridden in subclasses that populate their Meshes
    /// </summary>
    protected virtual void BuildMeshData()
    {
        // Overrides must call this base method, or the mesh keeps being rebuilt every frame.
        meshDataDirty = false;
    }
}
