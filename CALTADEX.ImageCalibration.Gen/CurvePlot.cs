/*
 * Builds an OxyPlot chart of a calibration. The lookup table is drawn as a line over pixel
 * intensity and each step's sampled intensity as a scatter point, with intensity on the bottom
 * axis and calibrated value on the right.
 */
using System;
using System.Linq;
using System.Windows;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;

namespace CALTADEX.ImageCalibration.Gen {
    class CurvePlot {

        public static PlotModel Build(Calibration calibration, double[] lut, int greyIntensityMaxValue, double[] sampledSteps) {

            PlotModel model = new PlotModel();
            // Steps must be non-empty, or Min throws.
            double axisStepMin = calibration.Map.Steps.Min(), axisStepMax = calibration.Map.Steps.Max();
            double axisStepRange = axisStepMax - axisStepMin;
            // Pads the value axis by half the step span on each side; for example, steps 10..50
            // give a span of 40 and an axis of -10..70.
            double axisMin = axisStepMin - axisStepRange * 0.5, axisMax = axisStepMax + axisStepRange * 0.5;

            if (lut != null) {
                var lutMax = greyIntensityMaxValue - 1;
                // x is clamped to 0..lutMax before indexing. The LUT output is held just inside
                // the axis limits. The line is sampled at 100 intervals, for example every 655.36
                // for a maximum of 65536.
                model.Series.Add(new FunctionSeries((double x) => 
                    Math.Min(axisMax * 0.99, Math.Max(axisMin * 1.01, lut[x < 0 ? 0 : (x > lutMax ? lutMax : (int)x)])), 
                        0, greyIntensityMaxValue - 1, (double)greyIntensityMaxValue / 100));
            }

            var scatterSeries = new ScatterSeries { SeriesGroupName = "Samples" };
            // sampledSteps needs at least as many entries as Steps.
            for (int i = 0; i < calibration.Map.Steps.Length; ++i) {
                scatterSeries.Points.Add(new ScatterPoint(sampledSteps[i], calibration.Map.Steps[i]));
            }
            model.Series.Add(scatterSeries);

            model.Axes.Add(new LinearAxis {
                Position = AxisPosition.Right,
                Title = $"{calibration.Map.UnitName} ({calibration.Map.UnitSymbol})",
                AbsoluteMinimum = axisMin,
                AbsoluteMaximum = axisMax
            });

            model.Axes.Add(new LinearAxis {
                Position = AxisPosition.Bottom,
                Title = "Pixel Intensity",
                AbsoluteMinimum = 0,
                AbsoluteMaximum = greyIntensityMaxValue
            });

            return model;
        }
    }
}
