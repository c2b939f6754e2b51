using System;
using System.Drawing;
using System.IO;
using System.Linq;
using CALTADEX.ImageKit;
using CALTADEX.StateKit;
using OxyPlot.Axes;
using OxyPlot.Series;

namespace CALTADEX.ImageCalibration.Gen.Tests;

public class GenReducerTests
{
    static readonly CalibrationMap Wedge = new("Wedge", [0.0, 1.0, 2.0], "Optical Density", "od");

    /// <summary>
    /// A state with an image open, a three-step map and one point per step, so each test can see
    /// what its action clears and what it keeps.
    /// </summary>
    static GenState Loaded() => GenState.InitialState() with
    {
        ImagePath = "a.tif",
        Calibration = Calibration.Empty() with { Map = Wedge, WedgeImageFilename = "a.tif", Application = [new(1, 1), new(2, 2), new(3, 3)] }
    };

    [Fact]
    public void SavedCalibrationOpensAgainWithMapPointsAndCurve()
    {
        // an 8-bit wedge of five bands, grey 0, 50, 100, 150 and 200
        var pixels = Enumerable.Range(0, 50 * 10).Select(i => (ushort)(i % 50 / 10 * 50)).ToArray();
        var dir = Directory.CreateTempSubdirectory().FullName;
        var tif = Path.Combine(dir, "wedge.tif");
        ImageIO.write(new ImageMemoryInteger<ushort>(50, 10, ImageMemoryDepth.EightBit, pixels), tif);

        // the window's steps: open the image, choose the map, lay the points, pick the curve
        var store = new Store<GenState, object>(GenState.InitialState(), GenReducer.Reducer, _ => { });
        var map = new CalibrationMap("Five", [0.0, 0.5, 1.0, 1.5, 2.0], "Optical Density", "od");
        store.Dispatch(new GenAction.ImagePath(tif));
        store.Dispatch(new GenAction.UseWedge(map));
        // Each point sits mid-band, at x 5, 15, ..., 45 on row 5, so point i reads grey 50 * i and
        // pairs with step i of the map.
        store.Dispatch(new GenAction.WedgeApplication(Enumerable.Range(0, 5).Select(i => new Point(5 + 10 * i, 5)).ToArray()));
        store.Dispatch(new GenAction.CurveType(CurveType.Linear));

        // saved as the window saves, read as the program reads the file on its command line
        var image = ImageIO.read(tif);
        // The calibration travels as JSON on the image, so the .tlcal holds both the wedge pixels
        // and the points.
        image.JSONElement = store.State.Calibration.ToJSON();
        var cal = Path.Combine(dir, "wedge.tlcal");
        ImageIO.write(image, cal);
        var reopened = ImageIO.read(cal);
        var calibration = Calibration.FromJSON(reopened.JSONElement!)!;

        Assert.Equal(tif, calibration.WedgeImageFilename);
        Assert.Equal("Five", calibration.Map.Name);
        Assert.Equal(map.Steps, calibration.Map.Steps);
        Assert.Equal(store.State.Calibration.Application, calibration.Application);
        var fit = CurveApplication.Apply(calibration.CurveType, calibration.IntersectOrigin, calibration.Map, calibration.Application, reopened);
        // The steps rise 0.5 for every 50 grey levels, so the linear fit is exactly OD = grey /
        // 100: R² is 1 and grey 100 gives 1.0.
        Assert.Equal(1.0, fit.R2, 6);
        Assert.Equal(1.0, fit.LUT[100], 6);
        Directory.Delete(dir, true);
    }

    [Fact]
    public void NewImageClearsPointsAndBecomesTheWedgeImage()
    {
        var s = GenReducer.Reducer(Loaded(), new GenAction.ImagePath("b.tif"));
        Assert.Equal("b.tif", s.ImagePath);
        Assert.Equal("b.tif", s.Calibration.WedgeImageFilename);
        Assert.Empty(s.Calibration.Application);
        // Same, not Equal: the map instance is kept, not rebuilt.
        Assert.Same(Wedge, s.Calibration.Map);
    }

    [Fact]
    public void ChosenWedgeReplacesMapAndClearsPoints()
    {
        var other = new CalibrationMap("Other", [0.0, 3.0], "Optical Density", "od");
        var s = GenReducer.Reducer(Loaded(), new GenAction.UseWedge(other));
        Assert.Same(other, s.Calibration.Map);
        Assert.Empty(s.Calibration.Application);
        Assert.Equal("a.tif", s.Calibration.WedgeImageFilename);
    }

    [Fact]
    public void NewWedgeListResetsCalibrationButKeepsImage()
    {
        // Curve type and origin are set away from the values the reset brings back, so the
        // assertions below can tell a reset from no change.
        var before = Loaded() with { Calibration = Loaded().Calibration with { CurveType = CurveType.Linear, IntersectOrigin = true } };
        var s = GenReducer.Reducer(before, new GenAction.AvailableWedges([Wedge]));
        Assert.Equal([Wedge], s.AvailableWedges);
        Assert.Equal("a.tif", s.Calibration.WedgeImageFilename);
        Assert.Equal("[None]", s.Calibration.Map.Name);
        Assert.Empty(s.Calibration.Application);
        Assert.Equal(CurveType.Quadratic, s.Calibration.CurveType);
        Assert.False(s.Calibration.IntersectOrigin);
    }

    [Fact]
    public void SettingActionsChangeOnlyTheirValue()
    {
        var s0 = Loaded();
        Point[] points = [new(5, 5), new(6, 6), new(7, 7)];
        var moved = GenReducer.Reducer(s0, new GenAction.WedgeApplication(points));
        // The point array is stored as given, not copied, so a later change to it by the caller
        // shows in the state.
        Assert.Same(points, moved.Calibration.Application);
        Assert.Same(Wedge, moved.Calibration.Map);
        Assert.Equal("table", GenReducer.Reducer(s0, new GenAction.Sidebar("table")).Sidebar);
        Assert.Equal(CurveType.CubicSpline, GenReducer.Reducer(s0, new GenAction.CurveType(CurveType.CubicSpline)).Calibration.CurveType);
        Assert.True(GenReducer.Reducer(s0, new GenAction.IntersectOrigin(true)).Calibration.IntersectOrigin);
        Assert.Same(GenState.spectrumLo, GenReducer.Reducer(s0, new GenAction.ColorScheme(GenState.spectrumLo)).ColorScheme);
        // An action the reducer does not know returns the very same state object.
        Assert.Same(s0, GenReducer.Reducer(s0, "unknown action"));
    }

    [Fact]
    public void StateFlagsFollowTheirValues()
    {
        var s = GenState.InitialState();
        Assert.True(s.NotReadOnly);
        Assert.False(s.GxP);
        Assert.True(s.NotGxP);
        Assert.True(s.IsFalseColor);
        // GxP follows GxPMetadata being set, whiteZero is not a false-colour scheme, and ImageFile
        // is only the file name of ImagePath.
        var t = s with { ReadOnly = true, GxPMetadata = new GxPMetadata(), ColorScheme = colorSpectrum_t.whiteZero, ImagePath = Path.Combine("dir", "w.tif") };
        Assert.False(t.NotReadOnly);
        Assert.True(t.GxP);
        Assert.False(t.NotGxP);
        Assert.False(t.IsFalseColor);
        Assert.Equal("w.tif", t.ImageFile);
    }
}

public class CurvePlotTests
{
    static readonly Calibration Cal = Calibration.Empty() with { Map = new("W", [1.0, 3.0], "Optical Density", "od") };

    [Fact]
    public void ChartHoldsCurveAndSamplesOnPaddedAxes()
    {
        var lut = Enumerable.Range(0, 256).Select(i => i / 50.0).ToArray();
        // Steps run from 1 to 3 and the value axis is padded to 0..4. No curve point lies above
        // 3.96, 99 percent of that top, though the LUT reaches 5.1 at grey 255.
        var model = CurvePlot.Build(Cal, lut, 256, [10, 200]);

        var curve = Assert.IsType<FunctionSeries>(model.Series[0]);
        Assert.Equal(0.0, curve.Points[0].Y);
        Assert.Equal(lut[128], curve.Points.First(p => p.X >= 128).Y, 6);
        Assert.Equal(4.0 * 0.99, curve.Points.Max(p => p.Y), 6);
        var samples = Assert.IsType<ScatterSeries>(model.Series[1]);
        // Sample i pairs grey i of the list with step i of the map.
        Assert.Equal([(10.0, 1.0), (200.0, 3.0)], samples.Points.Select(p => (p.X, p.Y)));

        var value = Assert.IsType<LinearAxis>(model.Axes[0]);
        Assert.Equal((AxisPosition.Right, "Optical Density (od)", 0.0, 4.0), (value.Position, value.Title, value.AbsoluteMinimum, value.AbsoluteMaximum));
        var grey = Assert.IsType<LinearAxis>(model.Axes[1]);
        Assert.Equal((AxisPosition.Bottom, "Pixel Intensity", 0.0, 256.0), (grey.Position, grey.Title, grey.AbsoluteMinimum, grey.AbsoluteMaximum));
    }

    [Fact]
    public void WithoutCurveOnlySamplesAreDrawn()
        => Assert.IsType<ScatterSeries>(Assert.Single(CurvePlot.Build(Cal, null!, 256, [10, 200]).Series));
}

public class GxPMetadataTests
{
    /// <summary>
    /// The fewest arguments that give metadata are folder, revision and approval. The .tlcal name
    /// before them is skipped.
    /// </summary>
    static string[] Args(params string[] more) =>
        ["file.tlcal", "--cfr-folder", "work", "--cfr-revision", "3", "--cfr-approved", "1", .. more];

    [Fact]
    public void MetadataComesFromTheCfrArguments()
    {
        var m = GxPMetadata.FromArgs(Args("--cfr-project-name", "P", "--cfr-approveUser", "ann", "--cfr-analysisUser", "bob"))!;
        Assert.Equal("work", m.WorkingFolder.Name);
        // User comes out equal to the analysis user.
        Assert.Equal(("P", 3, true, "ann", "bob", "bob"), (m.ProjectName, m.Revision, m.Approved, m.ApproveUser, m.AnalysisUser, m.User));
        Assert.False(GxPMetadata.FromArgs(["--cfr-folder", "w", "--cfr-revision", "3", "--cfr-approved", "0"])!.Approved);
    }

    [Theory]
    [InlineData("638000000000000000", 638000000000000000L)]
    [InlineData("0", null)]
    [InlineData("soon", null)]
    public void DatesArriveAsTicks(string ticks, long? expected)
        => Assert.Equal(expected, GxPMetadata.FromArgs(Args("--cfr-analysisDate", ticks))!.AnalysisDate?.Ticks);

    /// <summary>
    /// The last case gives approval date ticks one past DateTime.MaxValue.Ticks, which no DateTime
    /// can hold.
    /// </summary>
    [Theory]
    [InlineData("--cfr-revision", "3", "--cfr-approved", "1")]
    [InlineData("--cfr-folder", "w", "--cfr-revision", "x", "--cfr-approved", "1")]
    [InlineData("--cfr-folder", "w", "--cfr-revision", "3", "--cfr-approved", "yes")]
    [InlineData("--cfr-folder", "w", "--cfr-revision", "3", "--cfr-approved")]
    [InlineData("--cfr-folder", "w", "--cfr-revision", "3", "--cfr-approved", "1", "--cfr-approvalDate", "3155378976000000000")]
    public void MissingFolderOrBadValuesGiveNone(params string[] args) => Assert.Null(GxPMetadata.FromArgs(args));
}

/// <summary>
/// The registry lives in the application data folder, which .NET takes from XDG_CONFIG_HOME on
/// Linux: each test points it at a new folder.
/// </summary>
public class StepWedgeRegistryTests : IDisposable
{
    readonly string dir = Directory.CreateTempSubdirectory().FullName;
    /// <summary>
    /// Kept so Dispose can put back whatever was set before the test.
    /// </summary>
    readonly string saved = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

    public StepWedgeRegistryTests() => Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", saved);
        Directory.Delete(dir, true);
    }

    [Fact]
    public void MissingFileGivesNoWedgesAndNoDefault()
    {
        var registry = StepWedgeRegistry.Read();
        Assert.Empty(registry.StepWedges);
        // -1 marks no default wedge.
        Assert.Equal(-1, registry.DefaultWedge);
    }

    [Fact]
    public void WedgesRoundTripAndAShorterRewriteReplacesTheFile()
    {
        // Long names make this file larger than the one written below it.
        CalibrationMap[] wedges = [.. Enumerable.Range(1, 3).Select(i => new CalibrationMap($"Long wedge name {i}", [0.0, 0.5, i], "Optical Density", "od"))];
        StepWedgeRegistry.Write(wedges, 2);
        var registry = StepWedgeRegistry.Read();
        Assert.Equal(2, registry.DefaultWedge);
        Assert.Equal(wedges.Select(w => (w.Name, w.UnitName, w.UnitSymbol)), registry.StepWedges.Select(w => (w.Name, w.UnitName, w.UnitSymbol)));
        Assert.Equal([0.0, 0.5, 3.0], registry.StepWedges[2].Steps);

        // This file is shorter than the first, so the read below shows whether the rewrite
        // replaced the old file rather than writing over its start.
        StepWedgeRegistry.Write([new CalibrationMap("A", [1.0], "u", "u")], -1);
        registry = StepWedgeRegistry.Read();
        Assert.Equal("A", Assert.Single(registry.StepWedges).Name);
        Assert.Equal(-1, registry.DefaultWedge);
    }
}
