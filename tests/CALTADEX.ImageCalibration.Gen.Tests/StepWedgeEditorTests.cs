/*
 * Tests drive a reducer over a step-wedge editor state. Each test builds a fresh state with Two(),
 * applies actions through Reducer.Apply and checks the returned wedges, SelectedWedgeIndex and
 * ActiveWedge. Selecting a map in range gives a copy to edit, and the stored list is untouched
 * until ActionApplyEdits writes the copy back. New, delete and apply all end with the index at -1
 * and no active wedge.
 */
using System.Linq;
using CALTADEX.ImageCalibration.Gen.StepWedgeDefinitionData;

namespace CALTADEX.ImageCalibration.Gen.Tests;

public class StepWedgeEditorTests
{
    /// <summary>
    /// A new state is built on every call, so no test can see maps that another test changed: "Map
    /// 1" has steps 0 and 1, and "B" has steps 0, 0.5 and 1.
    /// </summary>
    static State Two() => new([new("Map 1", [0.0, 1.0], "Optical Density", "od"), new("B", [0.0, 0.5, 1.0], "Optical Density", "od")], 0, null);

    [Fact]
    public void SelectedMapIsEditedAsACopyUntilApplied()
    {
        // Selecting index 1 puts the state into editing, with ActiveWedge holding a copy of map
        // "B".
        var s = Reducer.Apply(Two(), new ActionSelectWedge(1));
        var edit = s.ActiveWedge!;
        Assert.True(s.Editing);
        Assert.Equal("B", edit.Name);
        // as the editor does: change a value, add a step, rename
        edit.Steps[2].StepValue = 2.0;
        edit.Steps.Add(new IndexedStep { Index = 3, StepValue = 3.0 });
        edit.Name = "C";
        // The stored map keeps its three original steps, which shows that the step edit, the added
        // step and the rename all went to the copy.
        Assert.Equal([0.0, 0.5, 1.0], s.Wedges[1].Steps);

        // Only slot 1 is replaced: step 2 went from 1.0 to 2.0 and the added 3.0 is appended,
        // giving 0, 0.5, 2, 3. Map 0 stays the same instance.
        var applied = Reducer.Apply(s, new ActionApplyEdits(1, edit.ConcreteWedge));
        Assert.Equal("C", applied.Wedges[1].Name);
        Assert.Equal([0.0, 0.5, 2.0, 3.0], applied.Wedges[1].Steps);
        Assert.Same(s.Wedges[0], applied.Wedges[0]);
        Assert.Null(applied.ActiveWedge);
        Assert.Equal(-1, applied.SelectedWedgeIndex);
    }

    [Theory]
    [InlineData(-1)]
    [InlineData(2)]
    public void SelectingOutOfRangeEditsNothing(int index)
    {
        // Both -1 and 2 (one past the two maps) fall outside the list, so the index is kept as
        // given but no wedge becomes active.
        var s = Reducer.Apply(Two(), new ActionSelectWedge(index));
        Assert.Equal(index, s.SelectedWedgeIndex);
        Assert.Null(s.ActiveWedge);
        Assert.True(s.NotEditing);
    }

    [Fact]
    public void NewMapIsNamedAfterTheCount()
    {
        // With two maps the new one is named "Map 3", and the selection of map 0 made just before
        // is dropped.
        var s = Reducer.Apply(Reducer.Apply(Two(), new ActionSelectWedge(0)), new ActionNewWedge());
        var added = s.Wedges[2];
        Assert.Equal(("Map 3", "Optical Density", "od"), (added.Name, added.UnitName, added.UnitSymbol));
        Assert.Equal([0.0, 1.0], added.Steps);
        Assert.Equal(-1, s.SelectedWedgeIndex);
        Assert.Null(s.ActiveWedge);
    }

    [Theory]
    [InlineData(0, new[] { "B" })]
    [InlineData(5, new[] { "Map 1", "B" })]
    public void DeleteRemovesOnlyAnExistingMap(int index, string[] left)
    {
        // Index 0 removes "Map 1", while index 5 is past the end and leaves both maps; in both
        // cases the selection is reset to -1.
        var s = Reducer.Apply(Two(), new ActionDeleteWedge(index));
        Assert.Equal(left, s.Wedges.Select(w => w.Name));
        Assert.Equal(-1, s.SelectedWedgeIndex);
    }

    [Fact]
    public void DeletingWhileEditingEndsTheEdit()
    {
        // Deleting a different map (index 0) while map 1 is being edited still ends the edit, and
        // "B" remains as the only map.
        var s = Reducer.Apply(Reducer.Apply(Two(), new ActionSelectWedge(1)), new ActionDeleteWedge(0));
        Assert.Equal(["B"], s.Wedges.Select(w => w.Name));
        Assert.Null(s.ActiveWedge);
        Assert.True(s.NotEditing);
    }
}
