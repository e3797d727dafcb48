/*
 * Declares two option sets: how crystals are destroyed, and which collider shape fragments
 * receive.
 */
using UnityEngine;
using Unity.Mathematics;
using Unity.Burst;
using Sollevik.Core.Mesh;

namespace Sollevik.CrystalGenerator.Native
{
    public enum CrystalDestructionMode { Remove, ShatterIndividuals, ShatterRegion }

    public enum FragmentColliderSetting { NoCollider, Sphere, Box, Convex }
}
