/*
 * Covers core pieces next to the image reader: calibration JSON round trips and older JSON, the
 * CList and CArray containers, the Alloc.memcpy guard for curve points, ImageIO keeping
 * calibration JSON in a .tlcal file, auto-levels, a reducer store and an undo list. Each test
 * builds its own objects, and the only file used is a temp path deleted in finally.
 */
using System.Drawing;
using System.Text.Json;
using CALTADEX.ImageCalibration;
using CALTADEX.ImageKit;
using CALTADEX.Port;
using CALTADEX.Port.CurveData;
using CALTADEX.StateKit;

namespace CALTADEX.Tests;

public class CoreTests
{
    [Fact]
    public void Calibration_round_trips_through_json()
    {
        var cal = Calibration.Empty() with
        {
            Map = new CalibrationMap("Wedge", [0.1, 0.9], "Optical Density", "od"),
            CurveType = CurveType.LogLinearTrans,
            IntersectOrigin = true,
            Application = [new Point(3, 4), new Point(5, 6)],
        };
        var back = Calibration.FromJSON(cal.ToJSON())!;
        // The JSON written by ToJSON carries the GxP2022 schema, even though the value was built
        // from Calibration.Empty().
        Assert.Equal(Calibration.SchemaVersion.GxP2022, back.Schema);
        Assert.Equal(cal.Map.Steps, back.Map.Steps);
        Assert.Equal(cal.Application, back.Application);
        // The steps and points were already compared by content above, so the whole-record
        // comparison takes the read objects for those two members and checks every other field.
        Assert.Equal(cal with { Map = back.Map, Application = back.Application }, back);
    }

    [Fact]
    public void Calibration_without_schema_reads_as_v1_and_null_or_bad_text_as_written()
    {
        // This JSON has no schema member, and its CurveType is stored as the number 5.
        var json = "{\"WedgeImageFilename\":\"w.tif\",\"Map\":{\"Name\":\"m\",\"Steps\":[1],\"UnitName\":\"u\",\"UnitSymbol\":\"s\"},"
            + "\"CurveType\":5,\"IntersectOrigin\":false,\"Application\":[{\"X\":1,\"Y\":2}]}";
        var cal = Calibration.FromJSON(json)!;
        Assert.Equal(Calibration.SchemaVersion.V1, cal.Schema);
        Assert.Equal(CurveType.CubicSpline, cal.CurveType);
        Assert.Equal(new Point(1, 2), cal.Application[0]);
        // A null string and the JSON literal "null" both give null, while malformed text throws a
        // JsonException or a subtype of it.
        Assert.Null(Calibration.FromJSON(null!));
        Assert.Null(Calibration.FromJSON("null"));
        Assert.ThrowsAny<JsonException>(() => Calibration.FromJSON("{not json"));
    }

    [Fact]
    public void CList_inserts_and_removes_at_head_and_tail_and_enumerates()
    {
        var list = new CList<int>();
        list.Add(2);
        list.AddHead(1);
        list.AddTail(4);
        // The list is 1, 2, 4 at this point, so inserting before the tail places 3 between 2 and
        // 4; the next line's insert before the head makes 0 the first item.
        list.InsertBefore(list.GetTailPosition()!, 3);
        list.InsertBefore(list.GetHeadPosition()!, 0);
        Assert.Equal([0, 1, 2, 3, 4], list.ToList());
        list.RemoveHead();
        list.RemoveTail();
        Assert.Equal([1, 2, 3], list.ToList());
        Assert.Equal(1, list.GetHead());
        Assert.Equal(3, list.GetTail());
        // A position is a node exposing v and next, and the tail's next is null.
        Assert.Equal(3, list.GetTailPosition()!.v);
        Assert.Null(list.GetTailPosition()!.next);
        list.RemoveAll();
        Assert.True(list.IsEmpty());
        Assert.Empty(list);
    }

    [Fact]
    public void CArray_SetSize_grows_with_defaults_and_shrinks()
    {
        var a = new CArray<string>();
        a.Add("a");
        a.Add("b");
        // Growing from 2 to 4 keeps "a" and "b" and fills the new slots with null. SetSize(1) then
        // truncates, so the upper bound is size - 1 = 0.
        a.SetSize(4);
        Assert.Equal(4, a.GetSize());
        Assert.Equal("b", a[1]);
        Assert.Null(a[3]);
        a.SetSize(1);
        Assert.Equal(0, a.GetUpperBound());
        Assert.Equal("a", a.GetAt(0));
    }

    [Fact]
    public void Memcpy_refuses_curve_points()
    {
        var pts = Alloc.array<CCurvePt>(2);
        // Both memcpy overloads throw for CCurvePt arrays, though with different exception types.
        Assert.Throws<Exception>(() => Alloc.memcpy(pts, pts, 1));
        Assert.Throws<NotSupportedException>(() => Alloc.memcpy(pts, 0, pts, 1, 1));
    }

    [Fact]
    public void ImageIO_keeps_the_calibration_in_a_tlcal()
    {
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".tlcal");
        try
        {
            var mem = CurveTests.Wedge();
            var cal = Calibration.Empty() with { Map = new CalibrationMap("Wedge", [0, 1, 2, 3, 4], "OD", "od"), CurveType = CurveType.FirstOrderLagrange };
            mem.JSONElement = cal.ToJSON();
            ImageIO.write(mem, path);
            var back = (ImageMemoryInteger<ushort>)ImageIO.read(path);
            Assert.Equal((50, 10, ImageMemoryDepth.SixteenBit), (back.Width, back.Height, back.Depth));
            Assert.Equal(mem.Pixels, back.Pixels);
            var restored = Calibration.FromJSON(back.JSONElement!)!;
            Assert.Equal("Wedge", restored.Map.Name);
            Assert.Equal(CurveType.FirstOrderLagrange, restored.CurveType);
            // Clearing JSONElement and writing to the same path must leave no JSON in the
            // rewritten file.
            back.JSONElement = null;
            ImageIO.write(back, path);
            Assert.Null(ImageIO.read(path).JSONElement);
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void AutoLevels_cuts_half_a_percent_from_each_end()
    {
        // 1000 pixels: 0..999 spread over grey 1000..1999, so 5 are cut at each end
        var pixels = Enumerable.Range(1000, 1000).Select(v => (ushort)v).ToArray();
        var range = HistogramAnalysis.autoLevels(new ImageMemoryInteger<ushort>(100, 10, ImageMemoryDepth.SixteenBit, pixels));
        // Cutting 5 samples from each end of 1000..1999 gives 1005 and 1994.
        Assert.Equal(new range_t(1005, 1994), range);
        // When every pixel is 7, the range comes out as 7..8 rather than an empty 7..7.
        var flat = new ImageMemoryInteger<byte>(2, 2, ImageMemoryDepth.EightBit, [7, 7, 7, 7]);
        Assert.Equal(new range_t(7, 8), HistogramAnalysis.autoLevels(flat));
    }

    [Fact]
    public void Store_reduces_then_notifies_and_replaces()
    {
        var seen = new List<int>();
        // The state starts at 1, the reducer adds each action and the listener records each new
        // state. Dispatch(2) records 3, and ReplaceState(10) notifies as well.
        var store = new Store<int, int>(1, (s, a) => s + a, seen.Add);
        store.Dispatch(2);
        store.ReplaceState(10);
        Assert.Equal(10, store.State);
        Assert.Equal([3, 10], seen);
    }

    [Fact]
    public void UndoList_steps_back_and_forth_and_a_push_drops_redo()
    {
        var undo = new UndoList<string>();
        undo.Push("a");
        // The first push is only the starting entry, so there is nothing yet to undo.
        Assert.False(undo.CanUndo);
        undo.Push("b");
        undo.Push("c");
        Assert.Equal("b", undo.Undo());
        Assert.Equal("a", undo.Undo());
        Assert.False(undo.CanUndo);
        Assert.Equal("b", undo.Redo());
        // Pushing "d" after redoing to "b" discards "c", so no redo remains and Undo returns to
        // "b".
        undo.Push("d");
        Assert.False(undo.CanRedo);
        Assert.Equal("b", undo.Undo());
        undo.Clear();
        Assert.False(undo.CanUndo || undo.CanRedo);
        // Once the list has been cleared, Undo throws instead of returning a value.
        Assert.Throws<InvalidOperationException>(() => undo.Undo());
    }
}
