/*
 * Serializable camera and pylon placements plus a water height range, each placement held as a
 * position and a rotation vector.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[Serializable]
public class TransformObject
{
    public Vector3 Position { get; set; }
    public Vector3 Rotation { get; set; }
    
    public TransformObject()
    {
    }
    
    public TransformObject(Vector3 postion, Vector3 rotation)
    {
        this.Position = new Vector3(postion.x, postion.y, postion.z);
        this.Rotation = new Vector3(rotation.x, rotation.y, rotation.z);
    }
}

[Serializable]
public class SceneData
{
    /// <summary>
    /// Starts with an empty pylon list so entries can be added at once; MainCameraTransform stays
    /// null until set.
    /// </summary>
    public SceneData()
    {
        PylonTransforms = new List<TransformObject>();
    }

    public float minWaterHeight;
    public float maxWaterHeight;
    public TransformObject MainCameraTransform { get; set; }
    public List<TransformObject> PylonTransforms { get; set; }
}
