namespace CALTADEX.Port.CurveData;

/// <summary>
/// One sample pair of a curve fit. Copies go through copy() (see Alloc.memcpypts).
/// </summary>
public class CCurvePt
{
    public double x;
    public double y;
    public string? label;

    public CCurvePt() { }

    public CCurvePt(double x, double y, string? label = null)
    {
        this.x = x;
        this.y = y;
        this.label = label;
    }

    public void copy(CCurvePt src)
    {
        x = src.x;
        y = src.y;
        label = src.label;
    }
}
