/*
 * Builds a grey-level lookup table from a wedge calibration. Apply reads pixel values at the
 * application points, pairs them with the wedge's step values, and fits a curve through Fitter.
 * Fitter loads the pairs into a CCurveFit, lets SetupCurveFitterCurveType rewrite them for certain
 * fit codes, then fits. throughZero translates a curve code between its plain and through-origin
 * partner. BestFit uses it to compare four candidate fits by R² and returns the winner as a plain
 * curve type.
 */
using CALTADEX.ImageKit;
using CALTADEX.Port.CurveFit;
using CALTADEX.Port;
using System.Drawing;
using CALTADEX.Port.CurveData;


namespace CALTADEX.ImageCalibration;

public static class CurveTypeDescription
{
    public static string CurveTypeLongName(CurveType curveType)
    {
        // Values outside the listed cases fall back to "Unknown Curve Type".
        return curveType switch
        {
            CurveType.Linear => "Linear",
            CurveType.Quadratic => "Quadratic",
            CurveType.CubicSpline => "Cubic Spline",
            CurveType.FirstOrderLagrange => "First Order Lagrange",
            CurveType.LogLinear => "Log Linear",
            CurveType.LogQuadratic => "Log Quadratic Transmittance",
            CurveType.LogLinearTrans => "Log Linear Transmittance",
            _ => "Unknown Curve Type",
        };
    }
}

public record CurveApplication(double[] LUT, double R2)
{

    /// <summary>
    /// Pairs x and y by index up to x.Length, so y must have at least as many entries. The same fit
    /// code drives both the pair rewrite and Fit.
    /// </summary>
    public static CCurveFit Fitter(double[] x, double[] y, int fit, int bpp)
    {
        CCurveFit curveFitter = new CCurveFit();
        for (int i=0; i < x.Length; i++)
        {
            curveFitter.AddSamplePair(x[i], y[i], null, false, true);
        }
        SetupCurveFitterCurveType(curveFitter, fit, bpp);
        curveFitter.Fit(fit, out _);
        return curveFitter;
    }

    private static void SetupCurveFitterCurveType(CCurveFit curveFitter, int curveTypeUsed, int bitsPerPixel) {
		// With bitsPerPixel = 8 this is 255; Apply derives its own maximum the same way.
		int nMaxGreyValue = (int)Math.Pow(2.0, bitsPerPixel) - 1;

		// Only these six codes get their pairs rewritten; every other code is fitted on the pairs
		// exactly as they were added.
		switch(curveTypeUsed) {
			case 8:
			case 12:
			case 6:
			case 16:
			case 7:
			case 11: {
				double[] x = new double[curveFitter.GetPairCount()];
				double[] y = new double[curveFitter.GetPairCount()];

				for(int x1 = 0; x1 < curveFitter.GetPairCount(); x1++) { 
					curveFitter.GetPairValue(x1, out double xval, out double yval);
					// x and y are reversed!!
                    // y values for LUT 
					if(xval >= nMaxGreyValue) {
						x[x1] = nMaxGreyValue - 1; //ex. for 12bit camera exp. max greyvalue possible is 4095 value.
					} else {
						x[x1] = xval;
					}
					// x values for LUT
					y[x1] = yval;
				}

                // Pair i is written from source pair count-1-i, which reverses the order, and each
                // x becomes log10((M - x)/M). With M = 255, x = 0 gives 0 and the clamped x = 254
                // gives log10(1/255), about -2.41.
                for (int x1 = 0; x1 < curveFitter.GetPairCount(); x1++)
                {
                    var yval = y[curveFitter.GetPairCount() - x1 - 1];
                    var xval = Math.Log10((nMaxGreyValue - x[curveFitter.GetPairCount() - x1 - 1]) / nMaxGreyValue);
					curveFitter.SetPairValue(x1, xval, yval);
                }
            }
            break;
        }
    }

    public static CurveApplication Apply(
        CurveType curveType,
        bool intersectOrigin,
        CalibrationMap wedge,
        Point[] application,
        ImageMemory sourceMemory
    )
    {
        // One sample per application point, in order, so the points must line up index by index
        // with wedge.Steps.
        double[] samples = application.Select(pt => sourceMemory.GetPixelValueS(pt)).ToArray();

		int bitsPerPixel = sourceMemory.BytesPerPixel * 8;

		int nCountLookupPoints = (int)Math.Pow(2.0, bitsPerPixel);

		CCurveFit fitter = Fitter(samples, wedge.Steps, throughZero(intersectOrigin, (int)curveType), bitsPerPixel);

        // The table length follows Depth (256 or 65536), while nCountLookupPoints sets the grey
        // maximum used in the log rewrite below.
        int MAXGREYLEVEL = sourceMemory.Depth == ImageMemoryDepth.EightBit ? 256 : 65536;
        // The table index is the grey level. Log curve types put each index through the fit's own
        // rewrite, log10((M - x)/M) with M = N - 1 and x clamped to M - 1, so x = 0 maps to 0.
        int nMaxGreyValue = nCountLookupPoints - 1;
        var values = curveType == CurveType.LogLinearTrans || curveType == CurveType.LogLinear || curveType == CurveType.LogQuadratic
            ? Enumerable.Range(0, MAXGREYLEVEL).Select(x => fitter.Prediction(Math.Log10((double)(nMaxGreyValue - Math.Min(x, nMaxGreyValue - 1)) / nMaxGreyValue))).ToArray()
            : Enumerable.Range(0, MAXGREYLEVEL).Select(x => fitter.Prediction(x)).ToArray();

		return new CurveApplication(
			values,
			fitter.GetRSquared());
    }

    /// <summary>
    /// True exactly for the codes that the intersectOrigin branch of throughZero produces.
    /// </summary>
    public static bool isThroughZero(int fitType) => 
        fitType == 11
	    || fitType == 16
	    || fitType == 10
		|| fitType == 9
	    || fitType == 13
		|| fitType == 15
		|| fitType == 12;

    // Helper function
    public static int throughZero(bool intersectOrigin, int fitType) {
        // Through-origin codes map back to their plain partners, and the other branch maps the
        // other way. Any code not listed passes through unchanged, so each pair round-trips.
        if (!intersectOrigin)
        {
            return fitType switch
            {
                10 => 3,
                9 => 2,
                13 => 5,
                15 => 14,
                11 => 7,
                12 => 8,
                16 => 6,
                _ => fitType,
            };
        }
        else
        {
            return fitType switch
            {
                3 => 10,
                6 => 16,
                2 => 9,
                5 => 13,
                7 => 11,
                14 => 15,
                8 => 12,
                _ => fitType,
            };
        }
    }

    public static async Task<CurveType> BestFit(double[] x, double[] y, bool intersectOrigin, int bpp)
    {
        // Fits the four candidates in parallel. OrderByDescending is stable, so on equal R² the
        // earlier entry, Quadratic, wins.
        var best = (await Task.WhenAll(new[]
        {
            throughZero(intersectOrigin, (int)CurveType.Quadratic),
            throughZero(intersectOrigin, (int)CurveType.Linear),
            throughZero(intersectOrigin, (int)CurveType.LogLinear),
            throughZero(intersectOrigin, (int)CurveType.LogQuadratic),
        }.Select(ct => Task.Run(() =>
        {
            return Fitter(x, y, ct, bpp);
        })))).OrderByDescending(f => f.GetRSquared()).First();
        // If even the best candidate has an R² below 0.8, a cubic spline is chosen instead of any
        // of the four.
        if (best.GetRSquared() < 0.8)
        {
            return CurveType.CubicSpline;
        }
        // m_usFitType may be a through-origin code. throughZero(false, …) maps it back to its
        // plain code, so the returned CurveType never carries the origin flag.
        return (CurveType)throughZero(false, best.m_usFitType);
    }
}
