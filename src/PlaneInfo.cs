/// <summary>
/// One floor of a multi-plane model, as read from a height element of the model's XML. All values
/// stay text, parsed where they are used.
/// </summary>
public class PlaneInfo {
    //floor height above the model's base
    public string planeHeight;
    //offset of the floor's viewpoint from the model's base; null when the XML has no x or z
    public string planeX;
    public string planeZ;
    //text shown to the user for this floor; null when absent
    public string hint;

    public PlaneInfo() {
        planeHeight = null;
        planeX = null;
        planeZ = null;
        hint = null;
    }
}
