/*
 * Holds the editing state for a list of calibration maps and changes it only through a reducer.
 * Reducer.Apply takes a State and an action record and returns a new State. Selecting a valid
 * index wraps that map in an EditableWedge, whose properties and step list raise change
 * notifications while edited. ConcreteWedge turns the edits back into a CalibrationMap, which
 * ActionApplyEdits stores at an index.
 */
namespace CALTADEX.ImageCalibration.Gen.StepWedgeDefinitionData;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

internal record State (CalibrationMap[] Wedges, int SelectedWedgeIndex, EditableWedge? ActiveWedge)
{
    public bool Editing => ActiveWedge is not null;
    public bool NotEditing => ActiveWedge is null;

    /// <summary>
    /// Pairs each map with its position, rebuilt on every read, so index 2 is the third map.
    /// </summary>
    public IndexedStepWedge[] NumberedWedges =>
        this.Wedges
            .Select((w, i) => new IndexedStepWedge {Index = i, Wedge = w})
            .ToArray();
}

internal record ActionSelectWedge (int Index);
internal record ActionNewWedge;
internal record ActionDeleteWedge (int Index);
internal record ActionApplyEdits (int Index, CalibrationMap Wedge);

internal static class Reducer
{
    /// <summary>
    /// An action of any other type returns the same State unchanged.
    /// </summary>
    public static State Apply (State s, object action) =>
        action switch
        {
            ActionSelectWedge a =>
                s with
                {
                    SelectedWedgeIndex = a.Index,
                    ActiveWedge = a.Index < 0 || a.Index >= s.Wedges.Length ?
                        null :
                        new EditableWedge(s.Wedges[a.Index])
                },
            ActionNewWedge =>
                s with
                {
                    Wedges = s.Wedges
                        .Concat([
                            new CalibrationMap($"Map {s.Wedges.Length + 1}", [0.0, 1.0], "Optical Density", "od")
                        ])
                        .ToArray(),
                    SelectedWedgeIndex = -1,
                    ActiveWedge = null
                },
            ActionDeleteWedge a =>
                s with
                {
                    Wedges = s.Wedges
                        .Where((w, i) => i != a.Index)
                        .ToArray(),
                    SelectedWedgeIndex = -1,
                    ActiveWedge = null
                },
            ActionApplyEdits a =>
                s with
                {
                    Wedges = s.Wedges
                        .Select((w, i) => i == a.Index ? a.Wedge : w)
                        .ToArray(),
                    SelectedWedgeIndex = -1,
                    ActiveWedge = null
                },
            _ => s
        };
}

internal class IndexedStepWedge
{
    public int Index { get; set; }
    public CalibrationMap Wedge { get; set; } = null!;
}

internal class IndexedStep: INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    public int Index { get; set; }

    private double stepValue;
    public double StepValue
    {
        get => this.stepValue;
        set
        {
            this.stepValue = value;
            this.PropertyChanged?.Invoke(this, new (nameof (StepValue)));
        }
    }

    /// <summary>
    /// Index 0 shows "1"; no change event is raised when Index changes.
    /// </summary>
    public string OneBasedIndex => $"{this.Index + 1}";
}

internal class EditableWedge: INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    private string name;
    public string Name
    {
        get => this.name;
        set
        {
            this.name = value;
            this.PropertyChanged?.Invoke(this, new (nameof (Name)));
        }
    }

    private string unitName;
    public string UnitName
    {
        get => this.unitName;
        set
        {
            this.unitName = value;
            this.PropertyChanged?.Invoke(this, new (nameof (UnitName)));
        }
    }

    private string unitSymbol;
    public string UnitSymbol
    {
        get => this.unitSymbol;
        set
        {
            this.unitSymbol = value;
            this.PropertyChanged?.Invoke(this, new (nameof (UnitSymbol)));
        }
    }

    private readonly ObservableCollection<IndexedStep> steps;
    public ObservableCollection<IndexedStep> Steps => this.steps;

    public EditableWedge (CalibrationMap original)
    {
        this.name = original.Name;
        this.unitName = original.UnitName;
        this.unitSymbol = original.UnitSymbol;
        // Copies each step value with its position; the PropertyChanged raised by the initializer
        // has no subscriber yet.
        this.steps = new (original.Steps.Select((s, i) =>  new IndexedStep { Index = i, StepValue = s }));
    }

    /// <summary>
    /// Builds a new map on each read from the current name, units and step values in collection
    /// order.
    /// </summary>
    public CalibrationMap ConcreteWedge => new (
        this.Name,
        this.Steps.Select(s => s.StepValue).ToArray(),
        this.UnitName,
        this.UnitSymbol
        );
}
