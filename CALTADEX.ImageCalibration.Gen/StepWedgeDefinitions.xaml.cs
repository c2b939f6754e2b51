/*
 * Runs a dialog for editing the list of step wedge definitions through a local store. Button
 * handlers dispatch actions to StepWedgeDefinitionData's reducer, and every new state becomes the
 * window's DataContext. Step count changes bypass the store and mutate the active wedge's step
 * collection in place, so bindings see them through that collection rather than through a new
 * state. Callers read the result from Wedges.
 */
namespace CALTADEX.ImageCalibration.Gen
{
	using System;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using CALTADEX.StateKit;
	using State = CALTADEX.ImageCalibration.Gen.StepWedgeDefinitionData.State;
	using Reducer = CALTADEX.ImageCalibration.Gen.StepWedgeDefinitionData.Reducer;
	using IndexedStep = CALTADEX.ImageCalibration.Gen.StepWedgeDefinitionData.IndexedStep;
	using ActionSelectWedge = CALTADEX.ImageCalibration.Gen.StepWedgeDefinitionData.ActionSelectWedge;
	using ActionNewWedge = CALTADEX.ImageCalibration.Gen.StepWedgeDefinitionData.ActionNewWedge;
	using ActionDeleteWedge = CALTADEX.ImageCalibration.Gen.StepWedgeDefinitionData.ActionDeleteWedge;
	using ActionApplyEdits = CALTADEX.ImageCalibration.Gen.StepWedgeDefinitionData.ActionApplyEdits;

	public partial class StepWedgeDefinitions : Window
	{
		private readonly Store<State, object> store;

		public StepWedgeDefinitions(CalibrationMap[] wedges)
		{
			// A null array is treated as empty; the first wedge is selected when any exist, else
			// -1 means no selection, e.g. three wedges start at 0 and none at -1.
			State initialState = new State(wedges ?? [], (wedges?.Length ?? 0) != 0 ? 0 : -1, null);

			store = new Store<State, object>(
				initialState,
				Reducer.Apply,
				newState => this.DataContext = newState);

			this.DataContext = store.State;

			InitializeComponent();
		}

		public CalibrationMap[] Wedges => store.State.Wedges;

		private void OnSelectWedge(object sender, RoutedEventArgs e)
		{
			// The button's Tag must hold the wedge's index as a boxed int; any other Tag type
			// throws InvalidCastException.
			int index	= (int)((Button)sender).Tag;
			store.Dispatch(new ActionSelectWedge(index));
		}

		private void OnNewWedge(object sender, RoutedEventArgs e)
		{
			store.Dispatch(new ActionNewWedge());
		}

		private void OnDeleteWedge(object sender, RoutedEventArgs e)
		{
			int index = (int)((Button)sender).Tag;
			store.Dispatch(new ActionDeleteWedge(index));
		}

		private void OnIncrementNoSteps(object sender, RoutedEventArgs e)
		{
			// Appends a step whose index and value both equal the old count, e.g. with 4 steps the
			// new one gets Index 4 and StepValue 4; an active wedge is required.
			store.State.ActiveWedge!.Steps.Add(new IndexedStep() { Index = store.State.ActiveWedge.Steps.Count,
				StepValue = store.State.ActiveWedge.Steps.Count });
		}

		private void OnDecrementNoSteps(object sender, RoutedEventArgs e)
		{
			// Removes the last step and does nothing once none remain.
			if (store.State.ActiveWedge!.Steps.Count > 0)
			{
				store.State.ActiveWedge.Steps.RemoveAt(store.State.ActiveWedge.Steps.Count - 1);
			}
		}

		private void OnApplyWedgeEdits(object sender, RoutedEventArgs e)
		{
			var currentState	= store.State;
			// Commits the active wedge's concrete form back into the slot at the selected index.
			store.Dispatch(new ActionApplyEdits(currentState.SelectedWedgeIndex, currentState.ActiveWedge!.ConcreteWedge));
		}

		private void OnDiscardWedgeEdits(object sender, RoutedEventArgs e)
		{
			// Discarding is dispatched as a selection of -1, the same no-selection value the
			// constructor uses for an empty list.
			store.Dispatch(new ActionSelectWedge(-1));
		}
	}
}
