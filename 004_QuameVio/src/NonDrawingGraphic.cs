using UnityEngine.UI;

public class NonDrawingGraphic : Graphic
{
    /// <summary>
    /// Empty overrides keep Unity UI from scheduling material or mesh rebuilds, so this Graphic
    /// never draws anything.
    /// </summary>
    public override void SetMaterialDirty() { }
    public override void SetVerticesDirty() { }

    /// Probably not necessary since the chain of calls `Rebuild()`->`UpdateGeometry()`->`DoMeshGeneration()`->`OnPopulateMesh()` won't happen; so here really just as a fail-safe.
    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
    }
}
