/// <summary>
/// Tile types, in the order of EditorPlane's sprites; Simple is the default tile.
/// </summary>
public enum PlaneType
{
    Simple,
    Chain,
    Blocked,
    DirectionalHorizontal,
    DirectionalVertical,
    Twin,
    TapOnly
}
