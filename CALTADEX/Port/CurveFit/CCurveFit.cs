using CALTADEX.Port.CurveData;

namespace CALTADEX.Port.CurveFit;

/// <summary>
/// Fits a curve through sample pairs by fit code:
/// 2 least-squares line, 9 line through the origin (y = b x);
/// 3 least-squares parabola, 10 parabola through the origin (y = b x + c x²);
/// 5 natural cubic spline through the pairs, 13 the same with (0, 0) as a knot;
/// 14 first-order Lagrange (straight pieces between the pairs), 15 the same with (0, 0) as a knot;
/// 6 and 7 line, 16 and 11 line through the origin, 8 parabola, 12 parabola through the origin:
/// the log codes fit the pairs as they stand, which the caller has rewritten into log space.
/// Interpolating fits continue past the end knots along their end slopes.
/// R² = 1 - SSres/SStot over the pairs.
/// </summary>
public class CCurveFit
{
    public ushort m_usFitType;

    private readonly CArray<CCurvePt> m_pairs = new();
    private bool m_fitted;
    // least-squares fits: coefficients of u^m_firstPower, u^(m_firstPower+1), ... with u = x / m_scale
    private double[] m_coef = [];
    private int m_firstPower;
    private double m_scale = 1;
    // interpolating fits: knots sorted by x, and the spline's second derivatives (null for Lagrange)
    private CCurvePt[] m_knots = [];
    private double[]? m_m;

    /// <summary>
    /// sorted inserts the pair in x order, otherwise it is appended. Without allowDuplicates a
    /// pair with the same x is overwritten.
    /// </summary>
    public void AddSamplePair(double x, double y, string? label, bool sorted, bool allowDuplicates)
    {
        if (!allowDuplicates)
        {
            for (int i = 0; i < m_pairs.GetCount(); i++)
            {
                if (m_pairs[i].x == x)
                {
                    m_pairs[i] = new CCurvePt(x, y, label);
                    return;
                }
            }
        }
        var pt = new CCurvePt(x, y, label);
        if (sorted)
        {
            int i = 0;
            while (i < m_pairs.GetCount() && m_pairs[i].x <= x) i++;
            m_pairs.InsertAt(i, pt);
        }
        else
        {
            m_pairs.Add(pt);
        }
    }

    public int GetPairCount() => m_pairs.GetCount();

    public void GetPairValue(int i, out double x, out double y)
    {
        x = m_pairs[i].x;
        y = m_pairs[i].y;
    }

    public void SetPairValue(int i, double x, double y)
    {
        m_pairs[i].x = x;
        m_pairs[i].y = y;
    }

    /// <summary>
    /// Returns false, with the reason in error, for an unknown code, too few pairs or a singular
    /// system; Prediction then gives NaN.
    /// </summary>
    public bool Fit(int fitType, out string? error)
    {
        m_usFitType = (ushort)fitType;
        m_coef = [];
        m_knots = [];
        m_m = null;
        error = fitType switch
        {
            2 or 6 or 7 => LeastSquares(0, 1),
            9 or 16 or 11 => LeastSquares(1, 1),
            3 or 8 => LeastSquares(0, 2),
            10 or 12 => LeastSquares(1, 2),
            5 or 13 => Interpolate(fitType == 13, true),
            14 or 15 => Interpolate(fitType == 15, false),
            _ => $"Unknown fit type {fitType}",
        };
        m_fitted = error == null;
        return m_fitted;
    }

    public double Prediction(double x)
    {
        if (!m_fitted)
        {
            return double.NaN;
        }
        if (m_knots.Length == 0)
        {
            double u = x / m_scale, sum = 0;
            for (int j = 0; j < m_coef.Length; j++)
            {
                sum += m_coef[j] * Math.Pow(u, m_firstPower + j);
            }
            return sum;
        }
        int n = m_knots.Length;
        int i = 0;
        while (i < n - 2 && x > m_knots[i + 1].x) i++;
        CCurvePt p0 = m_knots[i], p1 = m_knots[i + 1];
        double h = p1.x - p0.x;
        if (m_m == null)
        {
            return p0.y + (p1.y - p0.y) * (x - p0.x) / h;
        }
        if (x < p0.x)
        {
            return p0.y + (x - p0.x) * ((p1.y - p0.y) / h - h * (2 * m_m[i] + m_m[i + 1]) / 6);
        }
        if (x > p1.x)
        {
            return p1.y + (x - p1.x) * ((p1.y - p0.y) / h + h * (2 * m_m[i + 1] + m_m[i]) / 6);
        }
        double a = (p1.x - x) / h, b = (x - p0.x) / h;
        return a * p0.y + b * p1.y + ((a * a * a - a) * m_m[i] + (b * b * b - b) * m_m[i + 1]) * h * h / 6;
    }

    public double GetRSquared()
    {
        int n = m_pairs.GetCount();
        double mean = 0, ssRes = 0, ssTot = 0;
        for (int i = 0; i < n; i++) mean += m_pairs[i].y / n;
        for (int i = 0; i < n; i++)
        {
            double r = m_pairs[i].y - Prediction(m_pairs[i].x);
            ssRes += r * r;
            ssTot += (m_pairs[i].y - mean) * (m_pairs[i].y - mean);
        }
        return 1 - ssRes / ssTot;
    }

    // Solves the normal equations for the powers firstPower..lastPower of x scaled into [-1, 1].
    private string? LeastSquares(int firstPower, int lastPower)
    {
        int n = m_pairs.GetCount(), k = lastPower - firstPower + 1;
        if (n < k)
        {
            return $"Need at least {k} pairs";
        }
        m_firstPower = firstPower;
        m_scale = 0;
        for (int i = 0; i < n; i++) m_scale = Math.Max(m_scale, Math.Abs(m_pairs[i].x));
        if (m_scale == 0) m_scale = 1;

        var a = new double[k, k + 1];
        for (int p = 0; p < n; p++)
        {
            double u = m_pairs[p].x / m_scale;
            for (int r = 0; r < k; r++)
            {
                double pr = Math.Pow(u, firstPower + r);
                for (int c = 0; c < k; c++) a[r, c] += pr * Math.Pow(u, firstPower + c);
                a[r, k] += pr * m_pairs[p].y;
            }
        }
        // Gaussian elimination with partial pivoting
        for (int c = 0; c < k; c++)
        {
            int piv = c;
            for (int r = c + 1; r < k; r++) if (Math.Abs(a[r, c]) > Math.Abs(a[piv, c])) piv = r;
            if (Math.Abs(a[piv, c]) < 1e-12)
            {
                return "Singular system";
            }
            for (int j = 0; j <= k; j++) (a[c, j], a[piv, j]) = (a[piv, j], a[c, j]);
            for (int r = 0; r < k; r++)
            {
                if (r == c) continue;
                double f = a[r, c] / a[c, c];
                for (int j = c; j <= k; j++) a[r, j] -= f * a[c, j];
            }
        }
        m_coef = Enumerable.Range(0, k).Select(r => a[r, k] / a[r, r]).ToArray();
        return null;
    }

    // Knots are copies of the pairs, sorted by x, equal x merged to their mean y. A through-origin
    // fit puts its knot at (0, 0) in place of any pair at x = 0.
    private string? Interpolate(bool throughOrigin, bool spline)
    {
        int count = m_pairs.GetCount();
        var pts = new CCurvePt[count];
        Alloc.memcpypts(pts, m_pairs.ToArray(), count);
        IEnumerable<CCurvePt> knots = pts;
        if (throughOrigin)
        {
            knots = knots.Where(p => p.x != 0).Append(new CCurvePt(0, 0));
        }
        m_knots = knots.GroupBy(p => p.x).Select(g => new CCurvePt(g.Key, g.Average(p => p.y))).OrderBy(p => p.x).ToArray();
        int n = m_knots.Length;
        if (n < 2)
        {
            m_knots = [];
            return "Need at least 2 distinct x values";
        }
        if (spline)
        {
            // natural spline: second derivative 0 at both ends, tridiagonal system by the Thomas algorithm
            m_m = new double[n];
            var c = new double[n];
            var d = new double[n];
            for (int i = 1; i < n - 1; i++)
            {
                double h0 = m_knots[i].x - m_knots[i - 1].x, h1 = m_knots[i + 1].x - m_knots[i].x;
                double rhs = 6 * ((m_knots[i + 1].y - m_knots[i].y) / h1 - (m_knots[i].y - m_knots[i - 1].y) / h0);
                double diag = 2 * (h0 + h1) - h0 * c[i - 1];
                c[i] = h1 / diag;
                d[i] = (rhs - h0 * d[i - 1]) / diag;
            }
            for (int i = n - 2; i > 0; i--)
            {
                m_m[i] = d[i] - c[i] * m_m[i + 1];
            }
        }
        return null;
    }
}
