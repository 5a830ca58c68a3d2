/*
 * Estimates how far cameras are from the terrain, keeping one smoothed estimator per camera
 * transform. Estimate creates a camera's estimator on first use and returns its current value.
 * FixedUpdate eases every estimator's average toward its latest terrain-raycast distance. Each
 * estimator raycasts again only after its camera has moved more than one unit or turned.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public class CameraDistanceEstimator : MonoBehaviourSingleton<CameraDistanceEstimator>
{
    /// <summary>
    /// Keyed by camera transform; entries are only added, never removed.
    /// </summary>
    private Dictionary<Transform, CameraDistanceEstimator.Estimator> estimators = new Dictionary<Transform, CameraDistanceEstimator.Estimator>();

    public CameraDistanceEstimator()
    {
    }

    /// <summary>
    /// Pass useHeight to blend the distance along the view ray with the camera's height above the
    /// ground.
    /// </summary>
    public float Estimate(Transform camera, bool useHeight)
    {
        Estimator estimator;
        if (!this.estimators.TryGetValue(camera, out estimator))
        {
            estimator = new Estimator();
            this.estimators.Add(camera, estimator);
        }
        return estimator.Estimate(camera, useHeight);
    }

    /// <summary>
    /// Smoothing runs at the fixed physics rate, so the average changes at the same pace whatever
    /// the frame rate.
    /// </summary>
    private void FixedUpdate()
    {
        using (Dictionary<Transform, Estimator>.Enumerator enumerator = this.estimators.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                enumerator.Current.Value.FixedUpdate();
            }
        }
    }

    private class Estimator
    {
        private float collisionDistance;

        private float cameraHeight;

        /// <summary>
        /// A negative value marks that no hit has been recorded yet, so the first hit is copied in
        /// directly instead of being blended up from -1.
        /// </summary>
        private float collisionDistanceAvg = -1f;

        private Vector3 lastPos;

        private Vector3 lastDir;

        public Estimator()
        {
        }

        public float Estimate(Transform camera, bool useHeight)
        {
            Vector3 position = camera.position;
            Vector3 vector3 = camera.forward;
            // Small movements reuse the last raycast, which keeps this call cheap when run every
            // frame.
            if ((this.lastPos - position).magnitude > 1f || (this.lastDir - vector3).magnitude > 0.001f)
            {
                // lastPos and lastDir are stored only after a successful update, so if the
                // heightmap is not ready the next call tries again.
                if (this.Update(position, vector3))
                {
                    this.lastPos = position;
                    this.lastDir = vector3;
                }
            }
            // Example: an average of 200 and a height of 50 give 125 with useHeight, or 200
            // without it.
            return (!useHeight ? this.collisionDistanceAvg : (this.collisionDistanceAvg + this.cameraHeight) / 2f);
        }

        public void FixedUpdate()
        {
            // Each step covers 5% of the remaining gap; from 100 toward 200 the value becomes 105,
            // then 109.75.
            this.collisionDistanceAvg = Mathf.Lerp(this.collisionDistanceAvg, this.collisionDistance, 0.05f);
        }

        private bool Update(Vector3 pos, Vector3 dir)
        {
            if (TerrainFacade.Instance == null || !TerrainFacade.Instance.IsHeightmapReady())
            {
                return false;
            }
            Vector3 vector3;
            // On a miss, collisionDistance keeps its previous value, but the height is still
            // refreshed.
            if (TerrainFacade.Instance.Raycast(new Ray(pos, dir), out vector3))
            {
                this.collisionDistance = (pos - vector3).magnitude;
                if (this.collisionDistanceAvg < 0f)
                {
                    this.collisionDistanceAvg = this.collisionDistance;
                }
            }
            this.cameraHeight = pos.y - TerrainFacade.Instance.GetAltitude(pos.x, pos.z);
            return true;
        }
    }
}
