/*
 * Five float scale factors that Unity serializes as fields because the struct is marked
 * Serializable.
 */
using System;
using UnityEngine;

[Serializable]
public struct ForkParameters
{
    public float ForkPowerScale;
    public float ForkSpeedScale;
    public float ForkAngularSpeedScale;
    public float ForkLifetimeScale;
    public float ForkLifeScale;
}
