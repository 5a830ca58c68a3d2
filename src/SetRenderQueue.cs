using UnityEngine;

//
// A simple script to trick rendering engine to use different, for example 2nd material for mesh
//
// Behaviour: Unity calculates based on things like switching materials and static/dynamic objects
// in which order objecs should be rendered to get best possible performance.
//
// Operation:
//  - Get material
//  - Add 'delta'
//
// Notes:
//  - Good practice is to define new renderqueues between the ready made ones
//
//  https://docs.unity3d.com/ScriptReference/Material-renderQueue.html
//

public class SetRenderQueue : MonoBehaviour {

    public int delta;

    void Start () {
        // The material accessor makes a per-renderer copy, so only this object's queue changes; a
        // negative delta draws it earlier.
        GetComponent<Renderer> ().material.renderQueue += delta;
    }
}
