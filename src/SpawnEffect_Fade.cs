/*
 * Fades the children's SpriteRenderers in or out by moving alpha FadeSpeed per fixed update.
 * Children are switched on before fading in and off only after fading out.
 */
using System.Collections;
using UnityEngine;

public class SpawnEffect_Fade : SpawnEffect
{
    [Range(0.001f, 1)] public float FadeSpeed = 0.01f;

    public SpriteRenderer[] renderers;

    protected override void InitEffect()
    {
        // Passing true includes renderers on inactive children, which are usually hidden before a
        // spawn.
        renderers = GetComponentsInChildren<SpriteRenderer>(true);
    }

    protected override IEnumerator Spawneffect()
    {
        for (var i = 0; i < renderers.Length; i++)
        {
            var t = renderers[i].color;
            t.a = 0f;
            renderers[i].color = t;
        }

        // Children are shown only after alpha is set to 0, so they appear from fully transparent.
        setactive();
        while (true)
        {
            for (var i = 0; i < renderers.Length; i++)
            {
                var t = renderers[i].color;
                t.a += FadeSpeed;
                renderers[i].color = t;
            }

            // Only the first renderer's alpha ends the loop. At FadeSpeed 0.01, going from 0 to 1
            // takes about 100 steps. An empty array stops after one pass.
            if (renderers.Length == 0 || renderers[0].color.a >= 1) break;
            yield return new WaitForFixedUpdate();
        }
    }

    protected override IEnumerator DeSpawneffect()
    {
        for (var i = 0; i < renderers.Length; i++)
        {
            var t = renderers[i].color;
            t.a = 1f;
            renderers[i].color = t;
        }

        while (true)
        {
            for (var i = 0; i < renderers.Length; i++)
            {
                var t = renderers[i].color;
                t.a -= FadeSpeed;
                renderers[i].color = t;
            }

            if (renderers.Length == 0 || renderers[0].color.a <= 0) break;
            yield return new WaitForFixedUpdate();
        }

        setinactive();
    }
}
