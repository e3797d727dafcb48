using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Sollevik.CrystalGenerator.Positioning
{
    //Defines a boundary sphere for positions
    //Calculates the next possible position by projecting a new position from
    //the last position
    public partial class CrystalPosition_Dendrite : CrystalPosition
    {
        /// <summary>
        /// NewLastPoint = LastPoints[Count - 1 - setIndex]. Subtract uses setIndex = x. Divide uses
        /// Count/x. Example: Count 10, x 2, Divide gives LastPoints[4].
        /// </summary>
        public enum BacktrackType
        {
            Subtract,
            Divide
        }
        //Distance between crystals
        [Header("Positioning Settings:")]
        [Tooltip("Distance between Crystals")]
        public float Range = 0.02f;
        //Restrictions for possible regions where next crystal may be generated
        //Defines an angle between which it is allowed to project the next position
        [Header("Allowed directions for next crystals:")]
        [Range(0, 180)]
        //Angle lower bound
        public float MinAngle;
        //Angle upper bound
        [Range(0, 180)]
        public float MaxAngle = 180;
        //Reverse the Calculation? MinAngle and MaxAngle then define a "forbidden zone" 
        //It's complementary zone will be used to calculate new positions
        public bool NegateAngle = false;

        //Apply same angles as above for initial crystal
        [Header("Startdirection for new dendrite:")]
        [Range(0, 180)]
        public float InitialMinAngle = 0;
        //Apply same angles as above for initial crystal
        [Range(0, 180)]
        public float InitialMaxAngle = 180;

        [Space]
        //For the first crystal, range of the distance factor for its projected position
        public float InitialSpawnZone_Min = 1;
        public float InitialSpawnZone_Max = 1;
        //Radius of the boundary sphere
        public float Boundary = 50;

        //Offset for new position may be calculated as projection between Min and Max. 
        [Space]
        public Vector3 LocalSpread_Min = new Vector3(0, 0, 0);
        public Vector3 LocalSpread_Max = new Vector3(0, 0, 0);
        //Reverse the calculation of the angles
        public bool NegateInitialAngle = false;

        /// <summary>
        /// This is the path since the last reset, and its last entry is the growth tip. LastPoint
        /// is the point grown from, and tip minus LastPoint gives the growth direction.
        /// </summary>
        [HideInInspector]
        public List<Vector3> LastPoints;
        [HideInInspector]
        public Vector3 LastPoint;

        [Header("Backtrack Settings")]
        [Tooltip("Subtract goes back Count - x, Division goes back to Count/x. x = Random value between Backtrack_Min/Max")]
        public BacktrackType BacktrackOperator;
        public float Backtrack_Min;
        public float Backtrack_Max;
        [Range(0, 1)]
        public float Backtrack_chance;

        [Tooltip("Dendrite is finished if it collides with world geometry. Uses Collision Layer defined by the Crystal Generator")]
        public bool CollideWithWorld = true;
        //Orientation of a mesh.
        [Header("General Settings:")]
        [Tooltip("Orientation of crystals is influenced by the spawnposition")]
        public bool OverideRotation = false;
        //Event feedback if crystal hit surface
        public UnityEvent OnHitSurface;

        /// <summary>
        /// Overriden preview method draws the area of generation, the allowed angles and
        /// the path of the last projected position.
        /// </summary>
        /// <param name="Generator"></param>
        public override void Preview(CrystalGenerator Generator)
        {
#if UNITY_EDITOR
            if (AxisRays) { PreviewAxisRays(Generator); return; }
#endif
            //Show the boundary of this crystal
            Gizmos.DrawWireSphere(transform.position, Boundary);

            Gizmos.DrawWireSphere(transform.position, InitialSpawnZone_Min);
            Gizmos.DrawWireSphere(transform.position, InitialSpawnZone_Max);

            Vector3 LocalCrystalPosition = new Vector3(0, 0, 0);
            if (LastPoints == null)
            {
                LastPoints = new List<Vector3>();
            }
            Vector3 direction = LocalCrystalPosition - LastPoint;
            // With fewer than two path points, transform.up serves as the reference direction.
            if (LastPoints.Count > 1)
            {
                LocalCrystalPosition = LastPoints[LastPoints.Count - 1];

                direction = LocalCrystalPosition - LastPoint;
                Gizmos.color = Color.blue;
                Gizmos.DrawLine(transform.position + LocalCrystalPosition, transform.position + LastPoint);
            }

            else
            {
                direction = transform.up;
            }

            if (Generator.CrystalCount == 0)
            {
                LastPoints = new List<Vector3>();
            }

            Gizmos.color = Color.white;
            Vector3 currentPoint = GetDirection();
            // A fixed seed keeps the preview lines stable between redraws. The seed is reset from
            // the tick count afterwards so later random calls do not repeat a fixed sequence.
            Random.InitState(0);

            for (int i = 0; i < 30; i++)
            {
                for (int j = 0; j < 30; j++)
                {

                    Vector3 Offset = Core.Math.MathUtilities.RandomVector(LocalSpread_Min, LocalSpread_Max) * Range;
                    Vector3 worldOffset = transform.localToWorldMatrix.MultiplyPoint3x4(Offset) - transform.position;
                    // A 30 by 30 grid in 12° steps covers 0° to 348° on both angles.
                    currentPoint = Core.Math.MathUtilities.spherePosition(i * 12f, j * 12f) * Range;
                    float angle = Vector3.Angle(currentPoint, direction);

                    // Bounds are exclusive. Without NegateAngle the angle must lie inside them,
                    // and with it the angle must lie outside.
                    if ((!NegateAngle == (angle > MinAngle && angle < MaxAngle)))
                    {
                        Gizmos.color = Color.cyan;
                        Gizmos.DrawLine(transform.position + LocalCrystalPosition, transform.position + LocalCrystalPosition + (currentPoint + worldOffset));
                    }

                    // Yellow lines are drawn at half length to keep them apart from the cyan ones.
                    if (!NegateInitialAngle == (angle > InitialMinAngle && angle < InitialMaxAngle))
                    {
                        Gizmos.color = Color.yellow;
                        Gizmos.DrawLine(transform.position + LocalCrystalPosition, transform.position + LocalCrystalPosition + (currentPoint + worldOffset) / 2);
                    }
                }
            }

            Random.InitState(System.Environment.TickCount);
            Gizmos.color = Color.white;
        }
        /// <summary>
        /// Returns a random direction with the length of Range.
        /// </summary>
        /// <returns></returns>
        public Vector3 GetDirection()
        {
            return Random.onUnitSphere * Range;
        }
        /// <summary>
        /// When called, genertor will ask for new position, given from this instance.
        /// </summary>
        /// <param name="Generator">Generator calling</param>
        /// <returns></returns>
        public override Vector3 CalculatePosition(CrystalGenerator Generator)
        {
            if (AxisRays) return CalculateAxisRayPosition(Generator);
            // With no crystal list, the origin is returned and the path is left untouched.
            if (Generator.Crystals == null)
            {
                return new Vector3();
            }

            if (Generator.CrystalCount == 0)
            {
                LastPoints = new List<Vector3>();
            }
            //Calculate offset we add to new position
            Vector3 Offset = Core.Math.MathUtilities.RandomVector(LocalSpread_Min, LocalSpread_Max) * Range;
            // Subtracting the position after MultiplyPoint3x4 leaves the offset rotated and scaled
            // but not translated.
            Vector3 worldOffset = transform.localToWorldMatrix.MultiplyPoint3x4(Offset) - transform.position;
            //If there are no crystals, LastPoints List is empty, we try to project a new direction
            //First position is {0, 0, 0} because the dendrite grows from the crystal positions
            //Crystal positions are calculated in local space, so for following positions we will always
            //project from {0,0,0}
            Vector3 localProjectedPos;
            localProjectedPos = new Vector3();
            //Projection from initial crystal
            if (LastPoints.Count == 0)
            {
                LastPoints.Add(new Vector3(0, 0, 0));
                LastPoint = new Vector3(0, 0, 0);
                localProjectedPos = GetDirection();
                Vector3 startDirection = GetDirection();
                for (int i = 0; i < 1000; i++)
                {

                    startDirection = GetDirection();
                    float angleInit = Vector3.Angle(startDirection, transform.up);

                    if ((!NegateInitialAngle == (angleInit > InitialMinAngle && angleInit < InitialMaxAngle)))
                    {
                        break;
                    }
                }
                LastPoints.Add((startDirection + worldOffset) * Random.Range(InitialSpawnZone_Min, InitialSpawnZone_Max));
            }


            if (Random.Range(0f, 1f) < Backtrack_chance)
            {
                // Adding 0.5 before the cast rounds non-negative values to nearest, for example
                // 2.6 becomes 3. Negative values truncate toward zero.
                int Index = (int)(Random.Range(Backtrack_Min, Backtrack_Max) + 0.5f);
                int setIndex = 0;
                if (BacktrackOperator == BacktrackType.Subtract)
                {
                    setIndex = Index;
                }
                if (BacktrackOperator == BacktrackType.Divide)
                {
                    // Division by zero is avoided by clamping x to at least 1.
                    if (Index <= 0)
                    {
                        Index = 1;
                    }
                    setIndex = LastPoints.Count / Index;

                }

                // Clamped so the lookup stays at or above index 0.
                if (setIndex >= LastPoints.Count)
                {
                    setIndex = LastPoints.Count - 1;
                }
                Vector3 NewLastPoint = LastPoints[LastPoints.Count - 1 - setIndex];

                Vector3 startDirection = GetDirection();
                for (int i = 0; i < 1000; i++)
                {

                    startDirection = GetDirection();
                    // The restart direction uses the initial angle limits, measured against the
                    // vector from LastPoint to the backtrack point.
                    float angleInit = Vector3.Angle(startDirection, NewLastPoint - LastPoint);

                    if ((!NegateInitialAngle == (angleInit > InitialMinAngle && angleInit < InitialMaxAngle)))
                    {
                        break;
                    }
                }
                // The path restarts at the backtrack point with a first step of one hundredth of
                // the sampled direction plus offset.
                LastPoint = NewLastPoint;
                LastPoints.Clear();
                LastPoints.Add(NewLastPoint + (startDirection + worldOffset) / 100);
            }


            localProjectedPos = LastPoints[LastPoints.Count - 1];

            Vector3 projVec = GetDirection();
            Vector3 direction = (localProjectedPos - LastPoint);

            //Check if newly generated angle is allowed
            //Lets create a new position
            //Test the position against the angle
            for (int i = 0; i < 1000; i++)
            {
                projVec = GetDirection();
                float angle = Vector3.Angle(projVec, direction);

                if ((!NegateAngle == (angle > MinAngle && angle < MaxAngle)))
                {
                    break;
                }
            }

            // LastPoint must take the old tip before the step is added, or the direction used
            // below and on the next call would be zero.
            LastPoint = localProjectedPos;
            localProjectedPos += projVec;

            //Add offset to the position of the crystal to spread it out
            localProjectedPos += worldOffset;

            //Add new local position to the list of local positions
            LastPoints.Add(localProjectedPos);

            //If we tried to add a position beyond the boundary, block it
            if (localProjectedPos.sqrMagnitude > Boundary * Boundary)
            {
                LastPoints.Clear();
            }
            direction = localProjectedPos - LastPoint;
            // The ray covers only the new step, from the previous point to the new tip, in world
            // space.
            if (CollideWithWorld && Physics.Raycast(new Ray(transform.position + LastPoint, direction), direction.magnitude, Generator.CollisionLayer.value))
            {
                LastPoints.Clear();
                OnHitSurface.Invoke();
            }

            if (OverideRotation)
            {
                // Crystals are rotated so their up axis follows the last step.
                Generator.OverrideRotation = Quaternion.FromToRotation(Vector3.up, direction).eulerAngles;
            }


            return localProjectedPos;
        }
    }
}
