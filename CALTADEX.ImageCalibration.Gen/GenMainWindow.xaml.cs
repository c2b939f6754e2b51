/*
 * A WPF window for building an image calibration from a step wedge image: the user opens an image,
 * places one sample point per wedge step on it, picks a curve type and saves the result. All state
 * lives in a `Store` driven by `GenReducer`, and `UpdateWithState` is passed to it as the change
 * callback. That callback rebuilds a `DerivedContext` holding the image, samples, fitted curve,
 * LUT and plot, and sets it as the `DataContext`; it reuses the decoded image when the path has
 * not changed. Mouse handlers map screen positions to image pixels through
 * `WedgeApplicationRenderer` and dispatch new sample points. Completed edits push the resulting
 * state onto `undoList`, and Undo and Redo swap whole states back into the store.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using OxyPlot;
using CALTADEX.ImageKit;
using CALTADEX.UIKit;
using CALTADEX.StateKit;

namespace CALTADEX.ImageCalibration.Gen;

public partial class GenMainWindow : Window {
  readonly Store<GenState, object> store;
  readonly WedgeApplicationRenderer renderedDisplay;
  /// <summary>
  /// Holds states pushed after completed edits. It is cleared whenever the image or the wedge list
  /// is replaced, and once at the end of construction.
  /// </summary>
  readonly UndoList<GenState> undoList = new();

  public GenMainWindow() : this(GenState.InitialState()) { }
  public GenMainWindow(GenState initialState) {
    StepWedgeRegistry wedgeRegistry = StepWedgeRegistry.Read();
    initialState ??= GenState.InitialState();
    var calibration = initialState.Calibration;
    // A `DefaultWedge` of -1 means the registry has no default, so the "[None]" map is only
    // replaced when a valid default index exists.
    if (initialState.Calibration.Map.Name == "[None]" && wedgeRegistry.DefaultWedge > -1) {
      // The with expression makes a new record, so the caller's calibration stays untouched.
      calibration = initialState.Calibration with { Map = wedgeRegistry.StepWedges[wedgeRegistry.DefaultWedge] };
    }
    initialState = initialState with {
      AvailableWedges = wedgeRegistry.StepWedges,
      Calibration = calibration
    };

    store = new Store<GenState, object>(initialState, GenReducer.Reducer, UpdateWithState);
    // Called directly so that a `DataContext` exists before `InitializeComponent`. At this point
    // `curveTypeCombo` is still null, which `AttachCurveCombo` and `DetachCurveCombo` tolerate.
    UpdateWithState(store.State);

    // Read once from the initial state, so a later change to `ReadOnly` in the store does not
    // update this resource.
    Resources.Add("HiddenWhenReadonly", initialState.ReadOnly ? Visibility.Collapsed : Visibility.Visible);

    renderedDisplay = new WedgeApplicationRenderer();
    var imageBrush = new VisualBrush { Visual = renderedDisplay.Image };
    // Each time the resource is evaluated, it redraws the renderer at the container's current size
    // with the current map and sample points. It then returns the same `VisualBrush` that wraps
    // the renderer's image.
    Resources.Add("display", StatelessResource.Make((_, _) => {
      renderedDisplay.Draw(DerivedDataContext.DisplayImage, (int)dragContainer.ActualWidth, (int)dragContainer.ActualHeight, store.State.Calibration.Map, store.State.Calibration.Application, false);
      return imageBrush;
    }));

    // Uses the captured `initialState` for the GxP checks. Cancel keeps the window open, Yes
    // writes calibration.tlcal into the working folder, and No closes without saving.
    Closing += (_, e) => {
      // Prompt user to save data if dealing with GxP data
      if (initialState.GxPMetadata?.WorkingFolder.FullName is { } workingFolder && initialState.GxP) {
        var result = MessageBox.Show("Save Calibration File", "Generate Calibration", MessageBoxButton.YesNoCancel);
        if (result == MessageBoxResult.Cancel) { e.Cancel = true; }
        else if (result == MessageBoxResult.Yes) {
          var filepath = Path.Combine(workingFolder, "calibration.tlcal");
          SaveCalFile(filepath);
        }
      }
    };

    InitializeComponent();
    AttachCurveCombo();
    // Clearing here means nothing done during construction is undoable.
    undoList.Clear();
  }

  void AttachCurveCombo() {
    if (curveTypeCombo != null) {
      curveTypeCombo.SelectionChanged += OnChangeCurveType;
    }
  }

  void DetachCurveCombo() {
    if (curveTypeCombo != null) {
      curveTypeCombo.SelectionChanged -= OnChangeCurveType;
    }
  }

  /// <summary>
  /// Everything the XAML binds to, rebuilt on every state change; the previous instance serves as a
  /// cache for the image and display bitmap.
  /// </summary>
  record DerivedContext(
    GenState State,
    ImageMemory? ImageMemory,
    BitmapSource? DisplayImage,
    Brush FalseColorGradient,
    MappedValue[] Samples,
    string Rsquared,
    Func<int, double> LUT,
    int LUTLength,
    PlotModel? PlotModel);

  DerivedContext? DerivedDataContext => DataContext as DerivedContext;
  record MappedValue(int Index, double Sample, double Step);

  void UpdateWithState(GenState state) {
    // Rebinding the combo to the new `DataContext` can change its selection. Detaching first stops
    // that change from dispatching a `CurveType` action back into the store.
    DetachCurveCombo();

    // apply false color
    var prev = DataContext as DerivedContext;

    // The image is only re-read on the first call or when the path changes; a null path gives a
    // null `mem`.
    var computeImage = prev == null || prev.State.ImagePath != state.ImagePath;
    var mem = computeImage ? state.ImagePath == null ? null : CALTADEX.ImageKit.ImageIO.read(state.ImagePath) : prev?.ImageMemory;

    // The display bitmap is rebuilt when the image or the colour scheme changed, with auto-levels
    // taken from the image histogram.
    var displayImage = computeImage || (prev.State.ColorScheme != state.ColorScheme) ? mem == null ? null :
      ImageMemoryRenderer.bitmapSource(new imageComponent_t[] { new imageComponent_t() {
              imageMemory = mem,
              range = HistogramAnalysis.autoLevels(mem),
              colorSpectrum = state.ColorScheme
            } }) : prev.DisplayImage;

    var samples = state.Calibration.Application.Select(x => mem == null ? 0 : mem.GetPixelValueS(x.X, x.Y)).ToArray();
    // 256 for 8-bit images, 65536 for other depths, and 0 with no image; it becomes `LUTLength`
    // and the plot's value range.
    var MAX = mem == null ? 0 : mem.Depth == ImageMemoryDepth.EightBit ? 0x100 : 0x10000;

    // At least two sample points are needed before a curve is fitted.
    var curve = samples.Length < 2 ? null : CurveApplication.Apply(state.Calibration.CurveType, state.Calibration.IntersectOrigin, state.Calibration.Map, state.Calibration.Application, mem);
    var LUT = curve?.LUT;
    // Pairs sample i with map step i under a 1-based index, so the map must have at least as many
    // steps as there are sample points.
    var mappedValues = (samples ?? []).Select((_, i) => new MappedValue(i + 1, samples?[i] ?? 0, state.Calibration.Map.Steps[i])).ToArray();

    // A plot is built only when every step has a sample point and a curve exists.
    var plotModel = state.Calibration.Map.Steps.Length > 0 && state.Calibration.Application.Length == state.Calibration.Map.Steps.Length && curve != null
      ? CurvePlot.Build(state.Calibration, LUT, MAX, samples)
      : null;

    var falseColorStops = new LinearGradientBrush { StartPoint = new Point(0, 0), EndPoint = new Point(1, 0) };

    foreach (var notch in state.ColorScheme.notches) {
      falseColorStops.GradientStops.Add(new GradientStop(System.Windows.Media.Color.FromRgb(notch.c.r, notch.c.g, notch.c.b), notch.p));
    }

    DataContext = new DerivedContext(
      state,
      mem,
      displayImage,
      falseColorStops,
      mappedValues,
      curve == null ? prev?.Rsquared ?? "N/A" : curve.R2.ToString("F4"),
      curve == null ? _ => 0 : i => BoundsCheck(LUT![i]),
      MAX,
      plotModel);

    AttachCurveCombo();
  }

  /// <summary>
  /// Clamps NaN and negatives to 0, so -3.2 gives 0 and 12.5 stays 12.5.
  /// </summary>
  static double BoundsCheck(double v) => double.IsNaN(v) ? 0 : Math.Max(0, v);

  void OnOpenStepWedgeImage(object sender, RoutedEventArgs e) {
    var dialog = new Microsoft.Win32.OpenFileDialog { Title = "Choose Step Wedge Image", RestoreDirectory = true, Filter = "Supported Images|*.tif;*.gel|All Files|*.*" };
    if (dialog.ShowDialog() == true) {
      store.Dispatch(new GenAction.ImagePath(dialog.FileName));
      undoList.Clear();
    }
  }

  /// <summary>
  /// Uses the renderer's current layout, so the result can fall outside the image.
  /// </summary>
  System.Drawing.Point DomainPoint(MouseEventArgs e)
    => renderedDisplay.ToImage(e.GetPosition(dragContainer).X, e.GetPosition(dragContainer).Y);

  /// <summary>
  /// Clamps to the pixel grid: with width 640, x = 700 becomes 639 and x = -5 becomes 0. This needs
  /// an image to be loaded.
  /// </summary>
  System.Drawing.Point ClipPointToImageSpaceBounds(System.Drawing.Point pt) {
    pt.X = Math.Max(0, Math.Min(pt.X, DerivedDataContext.ImageMemory.Width - 1));
    pt.Y = Math.Max(0, Math.Min(pt.Y, DerivedDataContext.ImageMemory.Height - 1));
    return pt;
  }

  void OnBeginInteraction(object sender, MouseButtonEventArgs e) {
    // Bail if interactions aren't allowed.
    if (store.State.ReadOnly || DerivedDataContext.ImageMemory == null) return;
    var screenPt = e.GetPosition(dragContainer);
    var mouseDownPt = ClipPointToImageSpaceBounds(DomainPoint(e));
    if (DerivedDataContext?.ImageMemory == null) return;
    if (DerivedDataContext is {} _ && DerivedDataContext.State.Calibration.Map.Steps.Length > 0) {
      // A sample point is hit when its screen position is within 10 pixels in both axes; the first
      // match wins.
      var hitStep = DerivedDataContext?.State.Calibration.Application == null ? -1 : Array.FindIndex(DerivedDataContext.State.Calibration.Application, (i) => {
        var pt = renderedDisplay.ToScreen(i.X, i.Y);
        return Math.Abs(pt.X - screenPt.X) < 10 && Math.Abs(pt.Y - screenPt.Y) < 10;
      });
      if (hitStep > -1) {
        var application = DerivedDataContext.State.Calibration.Application;
        // Dragging a hit point moves only that point. The state reached on release is pushed for
        // undo.
        Drag(moveArgs => {
          var currentPt = ClipPointToImageSpaceBounds(DomainPoint(moveArgs));
          var newApplication = application.Select((a, i) => i == hitStep ? currentPt : a).ToArray();
          store.Dispatch(new GenAction.WedgeApplication(newApplication));
        }, _ => undoList.Push(store.State));
      } else {
        // Fill linear space along path of drag
        Drag(moveArgs => {
          var mouseUpPt = ClipPointToImageSpaceBounds(DomainPoint(moveArgs));
          var steps = DerivedDataContext.State.Calibration.Map.Steps.Length;
          var dx = (double)(mouseUpPt.X - mouseDownPt.X) / (steps - 1);
          var dy = (double)(mouseUpPt.Y - mouseDownPt.Y) / (steps - 1);
          var newApplication = Enumerable.Range(0, steps).Select((i) => new System.Drawing.Point((int)Math.Round(mouseDownPt.X + dx * i), (int)Math.Round(mouseDownPt.Y + dy * i))).ToArray();
          store.Dispatch(new GenAction.WedgeApplication(newApplication));
        }, _ => undoList.Push(store.State));
      }
    }
  }

  /// <summary>
  /// Set while a drag is active, so a second `Drag` call during it adds no extra handlers and is
  /// ignored.
  /// </summary>
  bool _dragging = false;

  /// <summary>
  /// Capturing the mouse keeps move events arriving outside the container. On left-button release
  /// the handlers are removed, then `release` runs, then the flag is reset.
  /// </summary>
  void Drag(Action<MouseEventArgs> move, Action<MouseEventArgs>? release = null) {
    void OnDragMove(object _, MouseEventArgs e) => move(e);
    void OnDragRelease(object _, MouseButtonEventArgs e) {
      dragContainer.ReleaseMouseCapture();
      dragContainer.MouseMove -= OnDragMove;
      dragContainer.MouseLeftButtonUp -= OnDragRelease;
      release?.Invoke(e);
      _dragging = false;
    }
    if (_dragging == false) {
      _dragging = true;
      dragContainer.CaptureMouse();
      dragContainer.MouseMove += OnDragMove;
      dragContainer.MouseLeftButtonUp += OnDragRelease;
    }
  }

  void OnShowChart(object sender, RoutedEventArgs e) {
    // The state pushed is the one after the dispatch, so sidebar switches are undo steps too.
    store.Dispatch(new GenAction.Sidebar("chart"));
    undoList.Push(store.State);
  }

  void OnShowTable(object sender, RoutedEventArgs e) {
    store.Dispatch(new GenAction.Sidebar("table"));
    undoList.Push(store.State);
  }

  void OnChangeCurveType(object sender, SelectionChangedEventArgs e) {
    // The combo's items are `CurveType` values.
    store.Dispatch(new GenAction.CurveType((CurveType)e.AddedItems[0]!));
    undoList.Push(store.State);
  }

  void OnOpenMoreMenu(object sender, RoutedEventArgs e) {
    // The menu is rebuilt on every open. It has the editor entry, a disabled heading, then one
    // entry per available wedge.
    List<Control> mapMenu = [
      ClickableMenuItem(new MenuItem { Header = "Edit Calibration Maps" },
        () => {
          var editor = new StepWedgeDefinitions(store.State.AvailableWedges);
          editor.ShowDialog();
          store.Dispatch(new GenAction.AvailableWedges(editor.Wedges));
          // Index -1 saves the edited list with no default wedge.
          StepWedgeRegistry.Write(editor.Wedges, -1);
          undoList.Clear();
        }),
      new Separator(),
      new MenuItem { IsEnabled = false, Header = "Active Calibration Map" },
      ];
    // An empty wedge list shows a disabled placeholder instead.
    if (store.State.AvailableWedges.Length < 1) mapMenu.Add(new MenuItem { IsEnabled = false, Header = "[Placeholder Map]" });
    else {
      var wedges = store.State.AvailableWedges;
      for (int i = 0; i < wedges.Length; i++) {
        CalibrationMap wedge = wedges[i];
        // The `for` variable is shared by all closures, so this per-iteration copy gives each
        // entry its own index.
        var index = i;
        mapMenu.Add(ClickableMenuItem(new MenuItem { Header = wedge.Name }, () => {
          store.Dispatch(new GenAction.UseWedge(wedge));
          undoList.Push(store.State);
          // Stores the whole list again with this wedge as the default, which a later constructor
          // picks up for maps named "[None]".
          StepWedgeRegistry.Write(wedges, index);
        }));
      }
    }
    var mapMenuContext = new ContextMenu { ItemsSource = mapMenu };
    mapMenuContext.IsOpen = true;
  }

  static MenuItem ClickableMenuItem(MenuItem item, Action click) {
    item.Click += (_, _) => { click(); };
    return item;
  }

  void OnSaveCalFile(object sender, RoutedEventArgs e) {
    var dialog = new Microsoft.Win32.SaveFileDialog {
      Title = "Save Calibration File",
      Filter = "Calibration Files|*.tlcal",
      RestoreDirectory = true,
      OverwritePrompt = true
    };
    if (dialog.ShowDialog() == true) {
      SaveCalFile(dialog.FileName);
    }
  }

  void SaveCalFile(string filename) {
    // The calibration is stored as JSON inside the image file itself; no separate data file is
    // written. With no image open there is nothing to write to.
    if (DerivedDataContext?.ImageMemory == null) return;
    DerivedDataContext.ImageMemory.JSONElement = store.State.Calibration.ToJSON();
    ImageIO.write(DerivedDataContext.ImageMemory, filename);
  }

  void OnMouseHoverImage(object sender, MouseEventArgs e) {
    if (DerivedDataContext.ImageMemory != null) {
      var mousePt = DomainPoint(e);
      // The pixel value is read before the bounds test; outside the image, the text shows N/A
      // instead of that value.
      var value = DerivedDataContext.ImageMemory.GetPixelValueS(mousePt);
      hoverInfo.Text = mousePt.X < 0 || mousePt.X >= DerivedDataContext.ImageMemory.Width || mousePt.Y < 0 || mousePt.Y >= DerivedDataContext.ImageMemory.Height
      ? $"{mousePt.X}, {mousePt.Y} = N/A"
      : $"{mousePt.X}, {mousePt.Y} = {value}";
    }
  }

  void OnMouseLeaveImage(object sender, MouseEventArgs e) {
    hoverInfo.Text = "";
  }


  void CanUndoExecute(object sender, CanExecuteRoutedEventArgs e) {
    e.CanExecute = undoList.CanUndo;
  }

  void CanRedoExecute(object sender, CanExecuteRoutedEventArgs e) {
    e.CanExecute = undoList.CanRedo;
  }

  /// <summary>
  /// Undo and Redo replace the whole store state rather than dispatching an action.
  /// </summary>
  void UndoExecute(object sender, ExecutedRoutedEventArgs e) {
    store.ReplaceState(undoList.Undo());
  }

  void RedoExecute(object sender, ExecutedRoutedEventArgs e) {
    store.ReplaceState(undoList.Redo());
  }

  void onIntersectOrigin(object sender, RoutedEventArgs e) {
    // Unlike sidebar and curve changes, these two dispatches push nothing onto the undo list.
    store.Dispatch(new GenAction.IntersectOrigin(true));
  }

  void onDontIntersectOrigin(object sender, RoutedEventArgs e) {
    store.Dispatch(new GenAction.IntersectOrigin(false));
  }

  async void onAutoFit(object sender, RoutedEventArgs e) {
    var context = DataContext as DerivedContext;
    var state = store.State;
    var mem = context?.ImageMemory;
    if (mem == null) return;
    // The bit depth passed is `BytesPerPixel` × 8, so 2 bytes give 16. The best-fit type is
    // dispatched like a manual combo choice, but without an undo push.
    var curveType = await CurveApplication.BestFit(state.Calibration.Application.Select(x => mem.GetPixelValueS(x.X, x.Y)).ToArray(), state.Calibration.Map.Steps,
      state.Calibration.IntersectOrigin, mem.BytesPerPixel * 8);
    store.Dispatch(new GenAction.CurveType(curveType));
  }

  void onFalseColor(object sender, RoutedEventArgs e) {
    // Switches between the false-colour spectrum and greyscale; `UpdateWithState` then rebuilds
    // the display bitmap because the scheme changed.
    store.Dispatch(new GenAction.ColorScheme(GenState.spectrumLo));
  }

  void onGreyColor(object sender, RoutedEventArgs e) {
    store.Dispatch(new GenAction.ColorScheme(colorSpectrum_t.whiteZero));
  }
}
