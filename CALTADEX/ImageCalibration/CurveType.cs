namespace CALTADEX.ImageCalibration;

/// <summary>
/// The free curve types. Each value is the fit code CCurveFit.Fit takes. The through-origin
/// codes are not listed here: throughZero maps 2 to 9, 3 to 10, 5 to 13, 6 to 16, 7 to 11, 8 to 12
/// and 14 to 15, and isThroughZero tells those apart. Codes 6, 7 and 8 (and their through-origin
/// codes 16, 11 and 12) are fitted on the pairs rewritten into log10((N - x)/N).
/// </summary>
public enum CurveType
{
    Linear = 2,
    Quadratic = 3,
    CubicSpline = 5,
    LogLinear = 6,
    LogLinearTrans = 7,
    LogQuadratic = 8,
    FirstOrderLagrange = 14,
}
