/*
 * Queries a surface point at a horizontal position, and whether a spot is clear.
 */
using RoR2;
using UnityEngine;

namespace BindingLectern {
    public interface IPlacementSurface {
        SurfacePoint? Sample(float x, float z);
        bool IsClear(float x, float y, float z);
    }
}
