using UnityEngine;

/// <summary>
/// One paintable material slot of a model: the renderer, the material found there and its index
/// in the renderer's materials.
/// </summary>
public class RenderInfo {
    public Renderer ren;
    public Material mat;
    public int index;

    public RenderInfo() {
        ren = null;
        mat = null;
        index = 0;
    }
}
