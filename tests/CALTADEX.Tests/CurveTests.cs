/*
 * Checks curve fitting that maps image grey levels to calibrated values. A synthetic step wedge,
 * whose grey at each step follows a known optical density, is sampled at five points and passed to
 * CurveApplication.Apply, which fits the chosen curve type and returns a lookup table over every
 * grey level together with its R². Other tests drive CCurveFit directly by integer curve code, and
 * cover the log rewrite of greys, BestFit's choice of curve and the mapping between plain and
 * through-origin codes.
 */
using System.Drawing;
using CALTADEX.ImageCalibration;
using CALTADEX.ImageKit;
using CALTADEX.Port.CurveFit;

namespace CALTADEX.Tests;

public class CurveTests
{
    /// <summary>
    /// Centres of the five 10-pixel steps (x = 5, 15, 25, 35, 45 on row 5), so point i reads the
    /// grey of Od5 step i.
    /// </summary>
    static readonly Point[] Points = Enumerable.Range(0, 5).Select(i => new Point(i * 10 + 5, 5)).ToArray();
    static readonly CalibrationMap Od5 = new("OD 5", [0.0, 0.5, 1.0, 1.5, 2.0], "Optical Density", "od");

    // A 50x10 wedge of five 10-pixel steps whose grey follows the OD: grey = N (1 - 10^-od)
    internal static ImageMemoryInteger<ushort> Wedge(bool eightBit = false)
    {
        int max = eightBit ? 255 : 65535;
        var pixels = new ushort[500];
        // i % 50 is the column and / 10 the step, so pixel 123 is column 23, step 2, OD 1.0, and
        // gets 65535 × (1 − 0.1), truncated to 58981; step 0 is 0 and step 4 is 64879.
        for (int i = 0; i < 500; i++) pixels[i] = (ushort)(max * (1 - Math.Pow(10, -Od5.Steps[i % 50 / 10])));
        return new ImageMemoryInteger<ushort>(50, 10, eightBit ? ImageMemoryDepth.EightBit : ImageMemoryDepth.SixteenBit, pixels);
    }

    /// <summary>
    /// Adds every x with its f(x) as a sample pair, fails the test with the fit's error text if
    /// fitting fails, and returns the fitted object for predictions.
    /// </summary>
    static CCurveFit Fit(int code, double[] x, Func<double, double> f)
    {
        var fit = new CCurveFit();
        foreach (var v in x) fit.AddSamplePair(v, f(v), null, false, true);
        Assert.True(fit.Fit(code, out var error), error);
        return fit;
    }

    [Theory]
    [InlineData(CurveType.Linear, false)]
    [InlineData(CurveType.Quadratic, true)]
    [InlineData(CurveType.CubicSpline, false)]
    [InlineData(CurveType.CubicSpline, true)]
    [InlineData(CurveType.FirstOrderLagrange, true)]
    [InlineData(CurveType.LogLinear, false)]
    [InlineData(CurveType.LogLinearTrans, true)]
    [InlineData(CurveType.LogQuadratic, false)]
    public void Apply_builds_the_lut_over_every_grey_level(CurveType type, bool intersectOrigin)
    {
        var app = CurveApplication.Apply(type, intersectOrigin, Od5, Points, Wedge());
        Assert.Equal(65536, app.LUT.Length);
        Assert.InRange(app.R2, 0.7, 1.0 + 1e-9);
        if (intersectOrigin) Assert.Equal(0, app.LUT[0], 9);
        // the curve climbs from the 0 OD step to the 2 OD step
        Assert.InRange(app.LUT[(int)Wedge().GetPixelValueS(Points[4])] - app.LUT[(int)Wedge().GetPixelValueS(Points[0])], 1.5, 2.5);
    }

    [Fact]
    public void Apply_on_an_eight_bit_image_gives_256_entries_and_log_lut_is_exact_for_od()
    {
        var app = CurveApplication.Apply(CurveType.LogLinear, false, Od5, Points, Wedge(true));
        Assert.Equal(256, app.LUT.Length);
        // With grey = 255 (1 − 10^-od), log10((255 − g)/255) is close to −od, so a log-linear fit
        // is near perfect and grey 0 maps to OD 0.
        Assert.Equal(1.0, app.R2, 3);
        Assert.Equal(0, app.LUT[0], 0.05);
        // Each sampled grey goes through the fit's own rewrite, log10((255 - g)/255).
        var greys = Points.Select(p => Wedge(true).GetPixelValueS(p)).ToArray();
        // Rebuilds the fit the LUT came from, with the plain code and 8 bits, so each sampled
        // grey's LUT entry can be checked against the prediction on its rewritten value.
        var fit = CurveApplication.Fitter(greys, Od5.Steps, CurveApplication.throughZero(false, (int)CurveType.LogLinear), 8);
        foreach (var g in greys) Assert.Equal(fit.Prediction(Math.Log10((255 - g) / 255)), app.LUT[(int)g], 9);
    }

    [Theory]
    [InlineData(2, 0.0, 1.0)]    // y = 2x + 1
    [InlineData(9, 0.0, 0.0)]    // y = 2x
    [InlineData(3, 3.0, 1.0)]    // y = 3x² + 2x + 1
    [InlineData(10, 3.0, 0.0)]   // y = 3x² + 2x
    public void Least_squares_fits_recover_exact_polynomials(int code, double a2, double a0)
    {
        double f(double x) => a2 * x * x + 2 * x + a0;
        // Five uneven x values including negatives; 5 is not among them, so code 3 must produce
        // 3·25 + 10 + 1 = 86 from its coefficients.
        var fit = Fit(code, [-2, -1, 0.5, 3, 7], f);
        Assert.Equal(f(5), fit.Prediction(5), 9);
        Assert.Equal(1.0, fit.GetRSquared(), 12);
    }

    [Theory]
    [InlineData(5)]
    [InlineData(13)]
    [InlineData(14)]
    [InlineData(15)]
    public void Interpolating_fits_pass_through_their_points(int code)
    {
        double[] x = [1, 2, 4, 7];
        var fit = Fit(code, x, v => v * v % 5);
        foreach (var v in x) Assert.Equal(v * v % 5, fit.Prediction(v), 9);
        if (code is 13 or 15) Assert.Equal(0, fit.Prediction(0), 12);
        if (code == 14) Assert.Equal(2.5, fit.Prediction(1.5), 12);   // halfway between 1 and 4
        Assert.Equal(1.0, fit.GetRSquared(), 12);
    }

    [Fact]
    public void Natural_spline_matches_a_known_value()
    {
        // knots (0,0) (1,1) (2,0): M1 = -3, so at 0.5: 0.5 + (0.125 - 0.5) * -3 / 6 = 0.6875
        var fit = Fit(5, [0, 1, 2], v => v == 1 ? 1 : 0);
        // Natural end conditions fix M0 = M2 = 0; with unit spacing 4·M1 = 6·(0 − 2·1 + 0), so M1
        // = −3.
        Assert.Equal(0.6875, fit.Prediction(0.5), 12);
    }

    [Fact]
    public void R_squared_of_a_poor_fit_is_zero_and_a_failed_fit_predicts_nothing()
    {
        // The samples (−1,1), (0,0), (1,1) give a flat best line at y = 2/3 that explains none of
        // the variation, so R² is 0.
        var fit = Fit(2, [-1, 0, 1], v => Math.Abs(v));
        Assert.Equal(0.0, fit.GetRSquared(), 12);
        fit = Fit(2, [1, 2], v => v);
        // The failed Fit also discards the earlier successful line, which is why Prediction then
        // returns NaN.
        Assert.False(fit.Fit(3, out var error));   // a parabola needs three pairs
        Assert.NotNull(error);
        Assert.True(double.IsNaN(fit.Prediction(1)));
    }

    [Fact]
    public void Log_rewrite_clamps_the_maximum_grey_and_reverses_the_pairs()
    {
        // Grey 255 would give log10(0), so it is clamped to log10(1/255), as for grey 254; grey 0
        // gives log10(1) = 0. The pairs come back in reverse input order.
        var fit = CurveApplication.Fitter([0, 255], [0, 2], 6, 8);
        fit.GetPairValue(0, out var x0, out var y0);
        fit.GetPairValue(1, out var x1, out var y1);
        Assert.Equal(Math.Log10(1.0 / 255), x0, 12);
        Assert.Equal(2, y0);
        Assert.Equal(0, x1);
        Assert.Equal(0, y1);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task BestFit_picks_the_best_candidate_as_its_free_type(bool intersectOrigin)
    {
        double[] x = [0, 10000, 20000, 30000, 40000, 50000, 60000];
        // The y values 0, 1, 4, …, 36 lie exactly on y = x²/1e8, a parabola through the origin, so
        // Quadratic wins under either origin setting.
        Assert.Equal(CurveType.Quadratic, await CurveApplication.BestFit(x, x.Select(v => v * v / 1e8).ToArray(), intersectOrigin, 16));
    }

    [Fact]
    public async Task BestFit_falls_back_to_cubic_spline_below_0_8()
    {
        double[] x = [100, 200, 300, 400, 500, 600, 700, 800];
        // Alternating 0 and 1 values leave every candidate below R² 0.8.
        Assert.Equal(CurveType.CubicSpline, await CurveApplication.BestFit(x, [0, 1, 0, 1, 0, 1, 0, 1], false, 16));
    }

    [Fact]
    public void ThroughZero_round_trips_every_curve_type_and_names_it()
    {
        foreach (var t in Enum.GetValues<CurveType>())
        {
            int origin = CurveApplication.throughZero(true, (int)t);
            Assert.NotEqual((int)t, origin);
            Assert.True(CurveApplication.isThroughZero(origin));
            Assert.False(CurveApplication.isThroughZero((int)t));
            Assert.Equal((int)t, CurveApplication.throughZero(false, origin));
            Assert.Equal((int)t, CurveApplication.throughZero(false, (int)t));
            Assert.NotEqual("Unknown Curve Type", CurveTypeDescription.CurveTypeLongName(t));
        }
        // Casting 9 to CurveType gives a value that CurveTypeLongName does not name.
        Assert.Equal("Unknown Curve Type", CurveTypeDescription.CurveTypeLongName((CurveType)9));
    }
}
