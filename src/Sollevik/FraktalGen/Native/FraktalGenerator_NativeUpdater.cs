using System.Collections.Generic;
using UnityEngine;
using Unity.Collections;
using Unity.Jobs;
using Unity.Burst;
using Sollevik.Core.LMS;

namespace Sollevik.FraktalGen.Native
{
  /// <summary>
  /// Special Generator which automatically recalculates the fraktal when changes in child matrix occur or when root matrix or settings changed
  /// </summary>
  public class FraktalGenerator_NativeUpdater : MonoBehaviour
  {
    public bool HideFraktalPattern = true;

    [Tooltip("Changes settings for fastest performance: Turns of collision")]
    public bool SetOptimalSettings = true;

    [Range(0, 30)]
    public int frameSkip = 1;
    int skips;
    FraktalGenerator_Native generator;

    [HideInInspector] public Matrix4x4 rootmat; // Matrices of the Pattern. If these matrices change the pattern was modified and a rebake is called.
    [HideInInspector] public List<Matrix4x4> childmatrices;

    void OnEnable()
    {
      generator = GetComponent<FraktalGenerator_Native>();

      if (generator)
      {
        generator.SetPatternVisibility(!HideFraktalPattern);
        if (SetOptimalSettings)
        {
          if (generator.combiner == null)
          {
            generator.combiner = GetComponent<NativeMeshCombiner>();
          }
          generator.combiner.HasCollision = false;
        }
      }
    }

    public void CheckChange()
    {
      // Looked up again so the check also works when it is called before OnEnable.
      generator = GetComponent<FraktalGenerator_Native>();
      Update();
    }

    void Update()
    {
      // Runs the check every frameSkip + 2 calls. With frameSkip 1, skips goes 1, 0, -1 and the
      // third call checks. CheckChange counts against the same budget.
      if (skips >= 0)
      {
        skips--;
        return;
      }
      skips = frameSkip;
      //Recalculate the Fraktalpattern when changes are incoming to the child. Set to generator.isworking in order to avoid conflicts with running native job updates
      if (gameObject.isStatic)
      {
        // Disables the updater itself, so it stays off even after the object is made non-static.
        enabled = false;
        Debug.LogWarning("Updating fraktals on static objects is forbidden due to static batching!");
        return;
      }
      if (generator && generator.FraktalPattern)
      {
        // Returns before the cached matrices are updated, so changes made during a build are still
        // detected afterwards.
        if (generator.isWorking)
          return;

        int childcount = generator.FraktalPattern.transform.childCount;

        bool changesincoming = false;

        if (childmatrices == null)
        {
          childmatrices = new List<Matrix4x4>();
        }
        // Rebuilt whenever the child count differs, so the list always has one entry per child for
        // the comparison below; a changed child count is itself a change.
        if (childmatrices.Count != childcount)
        {
          changesincoming = true;
          childmatrices.Clear();
          //First time Initialize
          for (int i = 0; i < childcount; i++)
          {
            Transform child = generator.FraktalPattern.transform.GetChild(i);

            childmatrices.Add(Matrix4x4.TRS(child.localPosition, child.localRotation, child.localScale));
          }
        }
        for (int i = 0; i < childcount; i++)
        {
          Transform child = generator.FraktalPattern.transform.GetChild(i);

          Matrix4x4 matrix = Matrix4x4.TRS(child.localPosition, child.localRotation, child.localScale);

          //Used to check if initialization updating is needed, comparison of child settings
          if (childmatrices[i] != matrix)
          {
            changesincoming = true;
            childmatrices[i] = matrix;
          }

        }

        Matrix4x4 rootMatrix = Matrix4x4.TRS(generator.FraktalPattern.transform.localPosition, generator.FraktalPattern.transform.localRotation, generator.FraktalPattern.transform.localScale);
        // An all-zero rootmat never equals a TRS matrix, whose bottom-right entry is 1, so the
        // first check after it is cleared always triggers a build.
        if (rootmat != rootMatrix)
        {
          rootmat = rootMatrix;
          changesincoming = true;
        }

        if (changesincoming)
        {
          // CreateFractal still applies its error and safety checks, and since the cache is
          // already updated, a blocked build is retried only on the next change.
          generator.CreateFractal();
        }
      }
    }
  }
}
