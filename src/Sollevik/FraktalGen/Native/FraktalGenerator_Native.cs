/*
 * Drives fractal generation from a pattern object whose children's local transforms define how
 * each level branches. CreateFractal checks the pattern and the size limits, then calculateFraktal
 * reuses or reallocates the job's native arrays, fills scale factors and matrices and schedules
 * one job index per kept piece. In edit mode the job completes at once, its buffers go to the
 * NativeMeshCombiner and are disposed; in play mode a coroutine waits a few frames, builds the
 * mesh and keeps the arrays for the next run. CleanMemory and the disable and destroy callbacks
 * free the persistent allocations.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Unity.Collections;
using Unity.Jobs;
using Unity.Burst;
using Sollevik.Core;
using Sollevik.Core.SollevikAttributes;
using Sollevik.Core.LMS;

namespace Sollevik.FraktalGen.Native
{
  [RequireComponent(typeof(NativeMeshCombiner))]
  public class FraktalGenerator_Native : MonoBehaviour
  {
    public enum ScaleEffect { AnimationCurve, MinMax, None }

    [Tooltip("Automatic update when paramters change (must be safe)")] public bool AutoUpdate = true;

    [TitleText("Basic Settings:")]
    [LabelText("Fraktal Pattern"), Tooltip("Pattern used to generate the fraktal")] public MeshFilter FraktalPattern;

    public NativeMeshCombiner combiner;

    /// <summary>
    /// Number of leading levels left out of the output; 0 keeps the root piece and 1 drops it.
    /// </summary>
    [Range(0, 20)] public int Iteration_Cutoff;

    // Fraktal
    [TitleText("Iteration Settings:")]
    [Range(0, 20)] public int Iterations = 3;

    // Appearance

    [TitleText("Scale Settings:")]
    [Tooltip("Applies ScaleFactors array to the calculation which allows scale manipulation of individual crystals. Note: Use ScaleFactors costs performance.")] public bool ApplyScalefactors = false;
    [Tooltip("Use builtin Scale effect. Animation Curve is between [0 and 1]. If None, you can manipulate the ScaleFactors array usign your own scripts.")] public ScaleEffect AppliedScaleEffect;
    [PropertyKey("Scale Settings", false)] public AnimationCurve ScaleCurve = null;
    /// <summary>
    /// Used by the MinMax effect: pieces whose index lies strictly between x and y get scale 1, all
    /// others 0.
    /// </summary>
    public Vector2Int ScaleCutoffMinMax = new Vector2Int(0, 0);

    [HideInInspector] public bool ignoreWarnings;

    [HideInInspector] public string Warnings;
    [HideInInspector] public string Errors;

    int instanceID = 0;

    public FraktalCalculationJob calculator;
    public JobHandle calculatorhandle;

    [System.NonSerialized, HideInInspector] public float[] ScaleFactors;

    /// <summary>
    /// Set while the play-mode coroutine runs; CreateFractal returns early while it is true.
    /// </summary>
    public bool isWorking { get; private set; }
    int passedFrames = 0;
    /// <summary>
    /// The pattern mesh the job's source arrays were copied from; a different mesh forces a
    /// reinitialize.
    /// </summary>
    Mesh lastMesh;

    private void OnDrawGizmosSelected()
    {
    }

    /// <summary>
    /// Calculates the total crystal pieces for display in the input fields (for analysis) as well as for scale effects
    /// </summary>
    public int CalculateTotalPieces(int Iteration)
    {
      // Sums children^i over levels 0 to Iteration, e.g. 3 children and Iteration 2 give 1 + 3 + 9
      // = 13; a negative Iteration gives 0.
      int total = 0;
      for (int i = 0; i <= Iteration; i++)
      {
        total += (int)Mathf.Pow(FraktalPattern.transform.childCount, i);
      }
      return total;
    }

    public int CalculateMaxIterations(int Pieces)
    {
      // Returns one less than the first level count whose total exceeds Pieces, e.g. 3 children
      // and 13 pieces stop at i = 3 (40 pieces) and give 2; below 1 piece this is -1, and 0 if no
      // count under 100 exceeds Pieces.
      for (int i = 0; i < 100; i++)
      {
        if (CalculateTotalPieces(i) > Pieces)
        {
          return i - 1;
        }
      }
      return 0;
    }

    /// <summary>
    /// Called by the CreateFractal button. Errorhandling and Jobinitialization
    /// </summary>
    public void CreateFractal()
    {
      if (isWorking)
        return;
      if (ErrorHandling()) //Errorhandling and Animation reset
        return;
      if (!ignoreWarnings)
      {
        if (GenerationNotSafety()) // Safety Warnings if choosen settings would lead to Crash / to high calculations for most GPUs
          return;
      }
      if (Application.isPlaying)
      {
        if (isWorking)
          return;
        StartCoroutine("RealTimeBuilding");
      }
      else
      {
        // Edit mode finishes the job synchronously and disposes the arrays afterwards, so the next
        // run initializes from scratch.
        calculateFraktal();
        calculatorhandle.Complete();
        combiner.CreateMeshFromNative(ref calculator.verticeArray, ref calculator.triangleArray, ref calculator.uvArray, ref calculator.tangentsArray, ref calculator.normalsArray, 0, false);
        calculator.CleanUp(true);
      }
    }

    private void calculateFraktal()
    {
      MeshFilter pattern = FraktalPattern;
      int Children = FraktalPattern.transform.childCount;
      int Pieces = CalculateTotalPieces(Iterations);
      // Pieces of all levels before Iteration_Cutoff are skipped. For example, 3 children,
      // Iterations 2 and Iteration_Cutoff 1 give Pieces 13, Cutoff 1 and meshCount 12.
      // Iteration_Cutoff 0 gives Cutoff 0, so the root piece is kept. A cutoff above Iterations
      // skips every level and gives meshCount 0.
      int Cutoff = CalculateTotalPieces(Mathf.Min(Iteration_Cutoff - 1, Iterations));
      int meshCount = Pieces - Cutoff;

      //Create or reinitialize jobsystem and arrays (native arrays)
      if (!calculator.meshCount.IsCreated)
      {
        // meshCount doubles as the sign that the job is initialized; after CleanUp it no longer
        // exists and this path runs.
        calculator.Initialize(meshCount, Children, Iterations, pattern.sharedMesh);
      }
      else
      {
        // The output arrays are sized by meshCount and the tables by the children and Iterations, so
        // a change of any of them needs new allocations.
        if (calculator.meshCount[0] != meshCount || calculator.childCount[0] != Children || calculator.iterationTable.Length != Iterations)
        {//Different Amount of meshes - Reinitialize
          calculator.CleanUp(true);
          lastMesh = pattern.sharedMesh;
          calculator.Initialize(meshCount, Children, Iterations, pattern.sharedMesh);
        }
        else
        {
          // Equal sizes still need new source arrays when the pattern mesh differs from lastMesh,
          // when lastMesh is not recorded yet, or when the source arrays were freed.
          if (lastMesh == null || lastMesh != pattern.sharedMesh || !calculator.mesh_verticeArray.IsCreated)
          {
            calculator.CleanUp(true);
            lastMesh = pattern.sharedMesh;
            calculator.Initialize(meshCount, Children, Iterations, pattern.sharedMesh);
          }
        }
      }

      // Must follow any reinitialize, since it reads the job's piece count and copies into
      // scaleArray, whose length must match.
      applyScaleFactors();
      //Reinitialize MeshState Matrix for iterations
      calculator.fraktalChildren[0] = Matrix4x4.TRS(FraktalPattern.transform.localPosition, FraktalPattern.transform.localRotation, FraktalPattern.transform.localScale);
      for (int i = 0; i < Children; i++)
      {
        Transform child = FraktalPattern.transform.GetChild(i);
        calculator.fraktalChildren[i + 1] = Matrix4x4.TRS(child.localPosition, child.localRotation, child.localScale);
      }

      calculator.iterationborder[0] = Pieces;
      calculator.cutoffborder[0] = Cutoff;
      // One job index per kept piece; the second argument is the batch size that spreads pieces
      // over the processors.
      calculatorhandle = calculator.Schedule(meshCount, meshCount / SystemInfo.processorCount);
    }

    private void applyScaleFactors()
    {
      int meshCount = calculator.meshCount[0];

      calculator.UseScaleFactor = 0;
      if (ApplyScalefactors)
      {
        calculator.UseScaleFactor = 1;      
        // CopyFrom needs equal lengths, so the managed array is replaced whenever the piece count
        // changes; a new array starts at zeros.
        if (ScaleFactors == null || ScaleFactors.Length != meshCount)
        {
          ScaleFactors = new float[meshCount];
        }

        switch (AppliedScaleEffect)
        {
          case ScaleEffect.AnimationCurve:
            if (ScaleCurve != null)
            {
              for (int i = 0; i < meshCount; i++)
              {
                // Samples the curve over [0, 1); with 12 pieces, piece 6 samples 0.5.
                ScaleFactors[i] = ScaleCurve.Evaluate((float)i / meshCount);
              }
            }
            break;
          case ScaleEffect.MinMax:
            for (int i = 0; i < meshCount; i++)
            {
              float ScaleFactor = 0f;
              // Bounds are exclusive: with x 2 and y 5 only pieces 3 and 4 get scale 1.
              if (i > ScaleCutoffMinMax.x && i < ScaleCutoffMinMax.y)
              {
                ScaleFactor = 1;
              }
              ScaleFactors[i] = ScaleFactor;
            }
            break;
          // Keeps the values other scripts wrote into ScaleFactors; they are still copied to the
          // job below.
          case ScaleEffect.None:
            break;
        }

        calculator.scaleArray.CopyFrom(ScaleFactors);
      }
    }

    /// <summary>
    /// Coroutine to develop the Crystal over time (Play only)
    /// </summary>
    public IEnumerator RealTimeBuilding()
    {
      isWorking = true;

      calculateFraktal();

      // Waits at most five frames; after that Complete blocks until the job is done.
      while (!calculatorhandle.IsCompleted && passedFrames < 5)
      {
        passedFrames++;
        yield return null;
      }
      passedFrames = 0;
      calculatorhandle.Complete();
      // The arrays stay allocated so the next run can reuse them when sizes and mesh are
      // unchanged.
      combiner.CreateMeshFromNative(ref calculator.verticeArray, ref calculator.triangleArray, ref calculator.uvArray, ref calculator.tangentsArray, ref calculator.normalsArray, 0, false);

      isWorking = false;
    }

    /// <summary>
    /// Sets the Visibility of the Pattern- helpful for preview purposes. Recursively sets the visibility on all pattern clones
    /// </summary>
    public void SetPatternVisibility(bool State)
    {
      if (FraktalPattern)
      {
        FraktalPattern.GetComponent<MeshRenderer>().enabled = State;

        MeshRenderer[] renderers = FraktalPattern.GetComponentsInChildren<MeshRenderer>();

        foreach (var item in renderers)
        {
          item.enabled = State;
        }
      }
    }

    public void CleanMemory()
    {
      StopAllCoroutines();
      lastMesh = null;
      // The job must finish before CleanUp, because disposing arrays a scheduled job still uses is
      // not allowed.
      calculatorhandle.Complete();
      isWorking = false;
      calculator.CleanUp(true);
      if (combiner)
      {
        combiner.ClearMemory();
      }
    }

    public void Reset(bool ShowPattern = true)
    {
      CleanMemory();

      // A missing pattern stops here after memory is freed, leaving the combiner and the pattern
      // untouched.
      if (ErrorHandling()) //Errorhandling and Animation reset
        return;
      combiner.Reset();
      FraktalPattern.gameObject.SetActive(ShowPattern);
    }

    #region Errorhandling
    /// <summary>
    /// Errorhandling. Changes ErrorString for displaying in GUI and throws Debug.warnings for quickbuttons
    /// </summary>
    public bool ErrorHandling()
    {
      // Each check returns at the first failure, so Errors holds at most one message.
      if (!combiner)
        combiner = GetComponent<NativeMeshCombiner>();
      Errors = "";
      if (FraktalPattern == null)
      {
        Errors += "- Impossible to create Fractal. No Pattern assigned\n\n";
        return true;
      }
      if (FraktalPattern.GetComponent<MeshFilter>() == null)
      {
        Errors += "- Impossible to create Fractal. Pattern has no Mesh Filter\n\n";
        return true;
      }
      if (FraktalPattern.GetComponent<MeshFilter>().sharedMesh == null)
      {
        Errors += "- Impossible to create Fractal. Mesh Filter of Pattern has no Mesh\n\n";
        return true;
      }
      return false;
    }

    public bool GenerationNotSafety()
    {
      bool GenerationBlocked = false;
      Warnings = "";
      // Unlike ErrorHandling, both checks run and may both add a warning; a true result blocks
      // generation unless ignoreWarnings is set.
      if (CalculateTotalPieces(Iterations) > 100000)
      {
        Warnings += "- This fractal would freeze Unity. No Computer can handle this\n\n";
        GenerationBlocked = true;
      }
      if (FraktalPattern)
      {
        var pattern = FraktalPattern.GetComponent<MeshFilter>();
        if (pattern && pattern.sharedMesh)
        {
          if (pattern.sharedMesh.vertexCount > 300)
          {
            Warnings += "- Shape with to high vertex count slows down generation. Use low poly shapes\n\n";
            GenerationBlocked = true;
          }
        }
      }
      return GenerationBlocked;
    }
    #endregion
    #region BuiltinFunctions
    /// <summary>
    /// Both callbacks free the persistent native allocations, which are not released on their own.
    /// </summary>
    private void OnDestroy()
    {
      Reset(true);
    }

    private void OnDisable()
    {
      CleanMemory();
    }
    public void OnDuplicate()
    {
    }   
    #endregion
  }
}
