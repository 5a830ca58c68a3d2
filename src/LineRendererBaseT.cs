/*
 * Typed factory: creates a game object named after the concrete renderer type and the given name,
 * attaches that renderer, assigns the body and optional cap materials, and registers the object as
 * a submesh renderer.
 */
using UnityEngine;

public abstract class LineRendererBaseT<TSelf> : LineRendererBase
    where TSelf : LineRendererBaseT<TSelf>
{
    protected LineRendererBaseT()
    {

    }

    public static TSelf BuildLineRenderer(string name, Material lineMaterial, Material lineCapMaterial = null)
    {
        var go = new GameObject(typeof(TSelf).Name + "-" + name);
        var renderer = go.AddComponent<TSelf>();

        renderer.lineMaterial = lineMaterial;
        renderer.lineCapMaterial = lineCapMaterial;

        renderer.AddSubMeshRenderer(go);

        return renderer;
    }
}
