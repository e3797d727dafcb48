using Sollevik.Core.Voxel;
using Sollevik.Utility;
using Sollevik.VoxelSystem.Graphs;
using System;
using Unity.Mathematics;
using UnityEngine;

namespace Sollevik.Metaball
{
    /// <summary>
    /// Describes a Meta Ball.
    /// Cheap and fast mathematical description of a ball.
    /// </summary>
    public struct MetaBall
    {
        /// <summary>
        /// Position is taken in generator space. Radius is stored squared so evaluation needs no
        /// square root. The transform scale is ignored.
        /// </summary>
        public MetaBall(MetaBall_GameObject container)
        {
            Vector3 pos = container.generator.GetMetaPosition(container);
            Center_X = pos.x;
            Center_Y = pos.y;
            Center_Z = pos.z;
            InitialValue = container.InitialValue;
            Radius2 = container.Radius * container.Radius;
            FinalMultiplier = container.FinalMultiplier;
            OrderID = 0;
        }

        /// <summary>
        /// The order id used by the modifiers
        /// </summary>
        public int OrderID;
        /// <summary>
        /// The x position of the pivot
        /// </summary>
        public float Center_X;
        /// <summary>
        /// The y position of the pivot
        /// </summary>
        public float Center_Y;
        /// <summary>
        /// The z position of the pivot
        /// </summary>
        public float Center_Z;
        /// <summary>
        /// Start value of ball algorithm. Determines if ball has an influence on surrounded space
        /// </summary>
        public float InitialValue;
        /// <summary>
        /// squared radius of ball
        /// </summary>
        public float Radius2;
        /// <summary>
        /// Multiplier applied to the final value
        /// </summary>
        public float FinalMultiplier;

        /// <summary>
        /// Evaluates ball value at given point
        /// </summary>
        public float EvaluateCellValue(float Pos_X, float Pos_Y, float Pos_Z)
        {
            float dx = Pos_X - Center_X;
            float dy = Pos_Y - Center_Y;
            float dz = Pos_Z - Center_Z;

            float distanceSquared = dx * dx + dy * dy + dz * dz;
            // Density falls off with squared distance. With InitialValue 1, it reaches 0 exactly
            // at the radius. For example, with radius 2 and distance 1, the result is 1 - 1/4 =
            // 0.75.
            float density = InitialValue - (distanceSquared / Radius2);
            // Negative density is clamped to 0 before the multiplier is applied, so a negative
            // FinalMultiplier can only subtract.
            return Mathf.Max(0, (density)) * FinalMultiplier;
        }
    }

    /// <summary>
    /// Describes a Meta Ellipse shape
    /// </summary>
    public struct MetaEllipse
    {
        public MetaEllipse(MetaBall_GameObject container)
        {
            Vector3 pos = container.generator.GetMetaPosition(container);
            Center_X = pos.x;
            Center_Y = pos.y;
            Center_Z = pos.z;

            Rotation = container.generator.GetMetaRotation(container);

            InitialValue = container.InitialValue;
            FinalMultiplier = container.FinalMultiplier;

            // Only the local scale of this object is applied, not the scale of its parents.
            Vector3 scale = container.transform.localScale;
            BoxSize_X = container.BoxSize.x * scale.x;
            BoxSize_Y = container.BoxSize.y * scale.y;
            BoxSize_Z = container.BoxSize.z * scale.z;

            OrderID = 0;
        }

        /// <summary>
        /// The order id used by the modifiers
        /// </summary>
        public int OrderID;
        /// <summary>
        /// The x position of the pivot
        /// </summary>
        public float Center_X;
        /// <summary>
        /// The y position of the pivot
        /// </summary>
        public float Center_Y;
        /// <summary>
        /// The z position of the pivot
        /// </summary>
        public float Center_Z;
        /// <summary>
        /// Start value of ball algorithm. Determines if ball has an influence on surrounded space
        /// </summary>
        public float InitialValue;
        /// <summary>
        /// Multiplier applied to the final value
        /// </summary>
        public float FinalMultiplier;
        /// <summary>
        /// Box Size on x Axis
        /// </summary>
        public float BoxSize_X;
        /// <summary>
        /// Box Size on y Axis
        /// </summary>
        public float BoxSize_Y;
        /// <summary>
        /// Box Size on z Axis
        /// </summary>
        public float BoxSize_Z;
        /// <summary>
        /// Current rotation of gameObject
        /// </summary>
        public Quaternion Rotation;

        /// <summary>
        /// Evaluates box value at given point
        /// </summary>
        public float EvaluateCellValue(float Pos_X, float Pos_Y, float Pos_Z)
        {
            Vector3 pos = new Vector3(Pos_X - Center_X, Pos_Y - Center_Y, Pos_Z - Center_Z);
            // Rotation is the inverse rotation from GetMetaRotation, which brings the offset into
            // the shape's own axes.
            pos = Rotation * pos;

            Pos_X = pos.x;
            Pos_Y = pos.y;
            Pos_Z = pos.z;

            float actualX = Mathf.Abs(Pos_X);
            float actualY = Mathf.Abs(Pos_Y);
            float actualZ = Mathf.Abs(Pos_Z);

            // A BoxSize of zero on any axis divides by zero.
            float X = (actualX * actualX) / (BoxSize_X * BoxSize_X);
            float Y = (actualY * actualY) / (BoxSize_Y * BoxSize_Y);
            float Z = (actualZ * actualZ) / (BoxSize_Z * BoxSize_Z);

            // The sum is scaled by 0.33, so with InitialValue 1 the surface lies where the
            // normalized sum is about 3. For example, on the x axis alone that is about 1.73 times
            // BoxSize_X.
            float density = InitialValue - (X + Y + Z) * 0.33f;
            return Mathf.Max(0, (density)) * FinalMultiplier;
        }
    }

    /// <summary>
    /// Describes a Meta Box, similar to metaEllipse but with the addition to have rounded edges
    /// </summary>
    public struct MetaBox
    {
        public MetaBox(MetaBall_GameObject container)
        {
            Vector3 pos = container.generator.GetMetaPosition(container);
            Center_X = pos.x;
            Center_Y = pos.y;
            Center_Z = pos.z;

            Rotation = container.generator.GetMetaRotation(container);

            InitialValue = container.InitialValue;
            FinalMultiplier = container.FinalMultiplier;

            Vector3 scale = container.transform.localScale;
            BoxSize_X = container.BoxSize.x * scale.x;
            BoxSize_Y = container.BoxSize.y * scale.y;
            BoxSize_Z = container.BoxSize.z * scale.z;
            // Each edge radius is clamped to at least 0.001, which avoids dividing by zero below.
            Radius_X = MathF.Max(0.001f, container.RadialAxis.x * scale.x);
            Radius_Y = MathF.Max(0.001f, container.RadialAxis.y * scale.y);
            Radius_Z = MathF.Max(0.001f, container.RadialAxis.z * scale.z);
            OrderID = 0;
        }

        /// <summary>
        /// The order id used by the modifiers
        /// </summary>
        public int OrderID;
        /// <summary>
        /// Current rotation of gameObject
        /// </summary>
        public Quaternion Rotation;
        /// <summary>
        /// The x position of the pivot
        /// </summary>
        public float Center_X;
        /// <summary>
        /// The y position of the pivot
        /// </summary>
        public float Center_Y;
        /// <summary>
        /// The z position of the pivot
        /// </summary>
        public float Center_Z;
        /// <summary>
        /// Start value of ball algorithm. Determines if ball has an influence on surrounded space
        /// </summary>
        public float InitialValue;
        /// <summary>
        /// Multiplier applied to the final value
        /// </summary>
        public float FinalMultiplier;
        /// <summary>
        /// Box Size on x Axis
        /// </summary>
        public float BoxSize_X;
        /// <summary>
        /// Box Size on y Axis
        /// </summary>
        public float BoxSize_Y;
        /// <summary>
        /// Box Size on z Axis
        /// </summary>
        public float BoxSize_Z;
        /// <summary>
        /// Radius of edges on x axis
        /// </summary>
        public float Radius_X;
        /// <summary>
        /// Radius of edges on y axis
        /// </summary>
        public float Radius_Y;
        /// <summary>
        /// Radius of edges on Z axis
        /// </summary>
        public float Radius_Z;

        /// <summary>
        /// Evaluates box value at given point
        /// </summary>
        public float EvaluateCellValue(float Pos_X, float Pos_Y, float Pos_Z)
        {
            Vector3 pos = new Vector3(Pos_X - Center_X, Pos_Y - Center_Y, Pos_Z - Center_Z);
            pos = Rotation * pos;

            Pos_X = pos.x;
            Pos_Y = pos.y;
            Pos_Z = pos.z;

            float actualX = Mathf.Abs(Pos_X);
            float actualY = Mathf.Abs(Pos_Y);
            float actualZ = Mathf.Abs(Pos_Z);

            // Any point outside the half-extents gives 0 outright, so the shape never reaches past
            // the box.
            if (actualX > BoxSize_X || actualY > BoxSize_Y || actualZ > BoxSize_Z)
                return 0;


            // Distance is measured only beyond the inner core, which is BoxSize minus the radius.
            // For example, with size 1, radius 0.25 and x at 0.9, the distance is 0.15.
            float clampedDistX = Mathf.Max(0, actualX - (BoxSize_X - Radius_X));
            float clampedDistY = Mathf.Max(0, actualY - (BoxSize_Y - Radius_Y));
            float clampedDistZ = Mathf.Max(0, actualZ - (BoxSize_Z - Radius_Z));

            float X = clampedDistX * clampedDistX;
            float Y = clampedDistY * clampedDistY;
            float Z = clampedDistZ * clampedDistZ;

            float R_X = Radius_X * Radius_X;
            float R_Y = Radius_Y * Radius_Y;
            float R_Z = Radius_Z * Radius_Z;

            // With InitialValue 1, a single axis reaches 0 when the distance equals its radius.
            // That point lies exactly on the box face.
            float density = InitialValue - (X / R_X + Y / R_Y + Z / R_Z);
            return Mathf.Max(0, (density)) * FinalMultiplier;
        }
    }
}
