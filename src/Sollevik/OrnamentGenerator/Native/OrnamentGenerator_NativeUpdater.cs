/*
 * Animates public float fields on the NativeAlgorithm components of the same object and rebuilds
 * the pattern when any algorithm reports a change. Each NativeAnimations entry picks an algorithm
 * by index and a field by name, sets it by reflection, and writes status text into Target and
 * Field. FixedUpdate applies values at a reduced rate and calls CreatePattern only when the
 * generator is idle. In edit mode, gizmo drawing only applies the values.
 */
using System.Collections.Generic;
using UnityEngine;
using Sollevik.OrnamentGenerator.Native.Algorithm;
using System;
using Sollevik.Core.LMS;

namespace Sollevik.OrnamentGenerator.Native
{
    [Serializable]
    public class NativeAlgorithmAnimation
    {
        public int TargetAlgorithm = 0;
        [Core.SollevikAttributes.ReadonlyText]
        public string Target;
        [Space]
        public string FieldKey;

        [Core.SollevikAttributes.ReadonlyText]
        public string Field;

        public AnimationCurve curve;
        public float start;
        public float speed;
        public float curvepower;
        [NonSerialized]
        public float currentvalue = 0;
    }

    public class OrnamentGenerator_NativeUpdater : MonoBehaviour
    {
        OrnamentGenerator_Native generator;
        /// <summary>
        /// Fixed steps skipped between updates; with frameSkip 3, one fixed step in four runs an
        /// update.
        /// </summary>
        public int frameSkip = 3;
        int skips;
        public List<NativeAlgorithmAnimation> NativeAnimations = new List<NativeAlgorithmAnimation>();
        NativeAlgorithm[] algorithms;

        DateTime time;

        private void OnDrawGizmosSelected()
        {
            if (Application.isPlaying) return;

            generator = GetComponent<OrnamentGenerator_Native>();
            algorithms = GetComponents<NativeAlgorithm>();

            if (generator)
            {
                UpdateAlgorithms();
            }
        }

        void OnEnable()
        {
            // The first update waits longer; with frameSkip 3, skips starts at 6 and the first
            // update runs on the seventh fixed step.
            skips = frameSkip + 3;

            var nc = GetComponent<NativeMeshCombiner>();
            if (nc)
                nc.HasCollision = false;
            generator = GetComponent<OrnamentGenerator_Native>();
        }

        void FixedUpdate()
        {
            if (skips > 0)
            {
                skips--;
                return;
            }
            skips = frameSkip;



            // A static object turns this component off for good and logs a warning instead of
            // animating.
            if (gameObject.isStatic)
            {
                enabled = false;
                Debug.LogWarning("Ornament Native animator on static objects is forbidden due to static batching!");
                return;
            }

            if (!generator)
                generator = GetComponent<OrnamentGenerator_Native>();


            // Field values are applied even while a build is running, and the rebuild check below
            // waits until the generator is idle.
            UpdateAlgorithms();

            if (generator && generator.isWorking) return;

            if (generator && generator.Algorithms != null)
            {
                bool changed = false;
                // ValueChanged is called on every algorithm, with no early exit at the first
                // change.
                for (int i = 0; i < generator.Algorithms.Length; i++)
                {
                    if (generator.Algorithms[i].ValueChanged())
                    {
                        changed = true;
                    }
                }

                //To much updates will slow down the system
                if (changed)
                {
                    generator.CreatePattern();
                    changed = false;
                }
            }
        }
        void UpdateAlgorithms()
        {
            // Fetched once here, so components added later in play mode are not seen, while
            // edit-mode gizmo passes refetch them.
            if (algorithms == null)
                algorithms = GetComponents<NativeAlgorithm>();
            for (int i = 0; i < NativeAnimations.Count; i++)
            {
                NativeAlgorithmAnimation n = NativeAnimations[i];

                // An out-of-range index is reported in Target and the entry is skipped.
                if (n.TargetAlgorithm < 0 || n.TargetAlgorithm >= algorithms.Length)
                {
                    n.Target = "No algorithm found at index: " + n.TargetAlgorithm;
                    continue;
                }

                var target = algorithms[n.TargetAlgorithm];
                n.Target = target.GetType().Name;
                // Reflection finds public instance fields by exact name; fields of another type
                // than float are reported, not set.
                var field = target.GetType().GetField(n.FieldKey);
                if (field != null && field.FieldType == typeof(float))
                {
                    float time = n.speed * Time.time;
                    // Value is start + curve(speed * Time.time) * curvepower; for example, start
                    // 1, a curve value of 0.5 and curvepower 2 give 2.
                    float value = n.start + n.curve.Evaluate(time) * n.curvepower;
                    field.SetValue(target, value);
                    n.Field = "Exists, Type = " + field.FieldType.Name;
                }
                else
                {
                    n.Field = field == null ? "Field does not exist" : "Not a float field, Type = " + field.FieldType.Name;
                }
            }
        }
    }
}
