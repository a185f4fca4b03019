/*
 * Picks where to stand the lectern beside a trial gong. TryFind walks rings of points around it
 * and asks a PhysicsSurface whether ground lies under each point and whether the lectern's volume
 * is free there. The first point that passes both checks wins, and the tried, unsupported and
 * blocked counts come back as diagnostics either way.
 */
using System;
using RoR2;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace BindingLectern {
    public struct SurfacePoint {
        public Vector3 Point;
    }

    public static class LecternPlacement {
        /// <summary>
        /// Tries rings of twelve points around the gong, widening from just outside it, so the nearest supported,
        /// clear point wins.
        /// </summary>
        public static bool TryFind(TrialGongInteraction gong, Scene scene, out Vector3 position, out string diagnostics) {
            Vector3 origin = gong.transform.position;
            float yaw = gong.transform.eulerAngles.y;
            IPlacementSurface surface = new PhysicsSurface(origin.y, yaw);
            int tried = 0, unsupported = 0, blocked = 0;
            bool found = false;
            position = Vector3.zero;
            // Ten radii from 1.5 to 6 in steps of .5, times twelve angles, gives at most 120
            // points, so a failed search reports tried=120.
            for (float radius = 1.5f; radius <= 6f && !found; radius += .5f) {
                for (int step = 0; step < 12 && !found; step++) {
                    // Angles start at the gong's own yaw and step 30 degrees, with sine on x and
                    // cosine on z, so step 0 at yaw 0 lies along +z.
                    double angle = (yaw + step * 30f) * Math.PI / 180f;
                    float x = origin.x + radius * (float)Math.Sin(angle), z = origin.z + radius * (float)Math.Cos(angle);
                    SurfacePoint? surfacePoint = surface.Sample(x, z);
                    tried++;
                    if (surfacePoint == null) unsupported++;
                    else if (!surface.IsClear(x, surfacePoint.Value.Point.y, z)) blocked++;
                    else { position = surfacePoint.Value.Point; found = true; }
                }
            }
            diagnostics = "tried=" + tried + " unsupported=" + unsupported + " blocked=" + blocked;
            return found;
        }
    }

    sealed class PhysicsSurface : IPlacementSurface {
        readonly float floor;
        readonly Quaternion rotation;
        public PhysicsSurface(float floor, float yaw) { this.floor = floor; rotation = Quaternion.Euler(0f, yaw, 0f); }
        // Only world geometry is ground; props are obstacles.
        public SurfacePoint? Sample(float x, float z) {
            if (!Physics.Raycast(new Vector3(x, floor + 3f, z), Vector3.down, out RaycastHit hit, 6f, LayerIndex.world.mask)) return null;
            return new SurfacePoint { Point = hit.point };
        }
        // The lectern's volume, lifted .1 off the surface it stands on.
        public bool IsClear(float x, float y, float z) {
            // Half-extents .44, .8, .43 around a center .9 up span from .1 to 1.7 above the
            // surface.
            return !Physics.CheckBox(new Vector3(x, y + .9f, z), new Vector3(.44f, .8f, .43f), rotation, LayerIndex.world.mask | LayerIndex.defaultLayer.mask);
        }
    }
}
