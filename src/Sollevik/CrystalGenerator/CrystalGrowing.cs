using Sollevik.Core.LMS;
using UnityEngine;
using UnityEngine.Events;

namespace Sollevik.CrystalGenerator
{
    /// <summary>
    /// Class with which CrystalGenerator components are controlled.
    /// Controls Growth and includes optimizer and fuel system.
    /// This script should be attached together with a CrystalGeneration script(i.e. standard CrystalGenerator, CrystalGenerator_Paint...).
    /// </summary>
    public class CrystalGrowing : MonoBehaviour
    {

        [HideInInspector]
        public CrystalGenerator generator;
        [HideInInspector]
        public LargeMeshCombiner combiner;

        public bool isPlaying = false;
        int frame;

        [Header("Growth settings:")]
        [Range(0, 20)]
        public int GrowSpeed_Min = 1;
        [Range(0, 20)]
        public int GrowSpeed_Max = 2;
        [Header("General Settings:")]
        [Range(0, 20), Tooltip("How many fixed frames should be skipped between every growth cycle")]
        public int FrameSkip=0;
        public int GrowFuel = 1000;
        [Header("Dangerous Settings:")]
        [Tooltip("Real time crystal growth uses fuel as control mechanic. If disabled, crystal growth will never stop")]
        public bool IgnoreFuel = false;
        [Tooltip("Changes combiner settings on start for best performance: 16000 pieces, Supress Merge = true")]
        public bool OptimizedSettings = true;

        [Header("Events:")]
        
        public UnityEvent OnUsedUpFuel;
        
        /// <summary>
        /// starts the crystal generation.
        /// </summary>
        public void _Play()
        {
            isPlaying = true;
        }
        /// <summary>
        /// stop the crystal generation
        /// </summary>
        public void _Stop()
        {
            isPlaying = false;
        }
        /// <summary>
        /// Reset the crystal generator and start the crystal generation.
        /// </summary>
        public void _ResetAndPlay()
        {
            _Reset();

            _Play();
        }

        public void _Reset()
        {
            if (generator)
            {
                generator.Reset();
            }

            if (OptimizedSettings)
            {

                _OptimizeForGrowing();


            }
        }

        public void _OptimizeForGrowing()
        {
            if (combiner)
            {
                combiner.MaxVertex = 16000;
                combiner.SupressMerges = true;
            }
        }
        // Use this for initialization
        void Start()
        {
            //get generator
            if (!generator)
            {
                generator = GetComponent<CrystalGenerator>();
            }
            if (!combiner)
            {
                combiner = GetComponent<LargeMeshCombiner>();
            }

            //Reset the generator
            _Reset();

            frame = FrameSkip;

        }

        // FixedUpdate is called once per fixed frame
        void FixedUpdate()
        {

            if (!generator) return;
            if(!IgnoreFuel)
                if(GrowFuel <= 0)
                {
                    return;
                }
                
            if (isPlaying)
            {
                frame -= 1;



                if (frame <= 0)
                {
                    int growspeed = Random.Range(GrowSpeed_Min, GrowSpeed_Max + 1);
                    for (int i = 0; i < growspeed; i++)
                    {
                        generator.CrystalGrowth();
                    }
                    GrowFuel -= growspeed;

                    generator.UpdateFinalMesh();
                    frame = FrameSkip;
                    if(GrowFuel <= 0)
                    {
                        OnUsedUpFuel.Invoke();
                    }
                }
            }
        }

#if UNITY_EDITOR
        private void OnDrawGizmosSelected()
        {
            generator = GetComponent<CrystalGenerator>();
            combiner = GetComponent<LargeMeshCombiner>();

        }
#endif
    }

}
