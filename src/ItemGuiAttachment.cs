/*
 * Renders an item through a camera into the texture shown by a RawImage, once on enable and again
 * 0.2 seconds later, and frees both textures on destroy.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemGuiAttachment : MonoBehaviour
{
    public Camera itemcamera;
    public RawImage itemtexture;

    void OnDestroy()
    {
        if (itemcamera)
        {
            var finaltex = itemcamera.targetTexture;
            itemcamera.enabled = false;
            itemcamera.targetTexture = null;
            DestroyImmediate(finaltex);
        }
        if (itemtexture)
        {
            var tex = itemtexture.texture as RenderTexture;
            itemtexture.texture = null;
            DestroyImmediate(tex);
        }
    }

    private void OnEnable()
    {
        // Invoke finds the method by its name string, so renaming RenderItem silently stops the
        // delayed render.
        Invoke("RenderItem", 0.2f);
        RenderItem();
    }

    public void RenderItem()
    {
        if (itemcamera)
        {
            itemcamera.Render();
        }
    }
}
