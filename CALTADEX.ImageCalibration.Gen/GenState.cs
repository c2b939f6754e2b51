/*
 * Holds the immutable state of the calibration generator, together with the WPF converters its
 * views bind through. GenState bundles the calibration being built, the display options and the
 * optional GxP metadata, and GenReducer produces each new instance. The computed properties give
 * bindings ready-made booleans and the image file name. Three preset false-colour spectra are
 * shared statics, and the medium one is chosen at start.
 */
namespace CALTADEX.ImageCalibration.Gen
{
	using System;
	using System.Windows;
	using System.Windows.Data;
	using CALTADEX.ImageCalibration;
	using CALTADEX.ImageKit;
	using System.Diagnostics.CodeAnalysis;

	public record GenState(Calibration Calibration, bool ReadOnly,
		colorSpectrum_t ColorScheme, string Sidebar, GxPMetadata? GxPMetadata,
		CalibrationMap[] AvailableWedges, string? ImagePath)
	{
		/// <summary>
		/// Each spectrum maps a position p from 0 to 1 to a colour, running black, red through
		/// violet, then white; the presets differ only in where the inner notches sit. Lo packs red
		/// to yellow below 0.18, giving more colour change at the low end of the range.
		/// </summary>
		public static readonly colorSpectrum_t	spectrumLo	= new()
		{
			notches = [
				new()
				{
					p = 0.0, c = Coloris.black
				},
				new()
				{
					p = 0.06, c = Coloris.red
				},
				new()
				{
					p = 0.1, c = Coloris.orange
				},
				new()
				{
					p = 0.18, c = Coloris.yellow
				},
				new()
				{
					p = 0.3, c = Coloris.green
				},
				new()
				{
					p = 0.5, c = Coloris.blue
				},
				new()
				{
					p = 0.8, c = Coloris.indigo
				},
				new()
				{
					p = 0.95, c = Coloris.violet
				},
				new()
				{
					p = 1.0, c = Coloris.white
				}
				]
		};

		/// <summary>
		/// Med spreads the inner notches roughly evenly, about 0.15 apart, between 0.1 and 0.85.
		/// </summary>
		public static readonly colorSpectrum_t	spectrumMed	= new()
		{
			notches = [
				new()
				{
					p = 0.0, c = Coloris.black
				},
				new()
				{
					p = 0.1, c = Coloris.red
				},
				new()
				{
					p = 0.25, c = Coloris.orange
				},
				new()
				{
					p =  0.4, c = Coloris.yellow
				},
				new()
				{
					p = 0.55, c = Coloris.green
				},
				new()
				{
					p = 0.7, c = Coloris.blue
				},
				new()
				{
					p = 0.85, c = Coloris.indigo
				},
				new()
				{
					p = 0.99, c = Coloris.violet
				},
				new()
				{
					p = 1.0, c = Coloris.white
				}
				]
		};

		/// <summary>
		/// Hi crowds blue to violet between 0.82 and 0.94, giving more colour change near the top
		/// of the range.
		/// </summary>
		public static readonly colorSpectrum_t	spectrumHi	= new()
		{
			notches = [
				new()
				{
					p = 0.0, c = Coloris.black
				},
				new()
				{
					p = 0.05, c = Coloris.red
				},
				new()
				{
					p = 0.2, c = Coloris.orange
				},
				new()
				{
					p =  0.5, c = Coloris.yellow
				},
				new()
				{
					p = 0.7, c = Coloris.green
				},
				new()
				{
					p = 0.82, c = Coloris.blue
				},
				new()
				{
					p = 0.9, c = Coloris.indigo
				},
				new()
				{
					p = 0.94, c = Coloris.violet
				},
				new()
				{
					p = 1.0, c = Coloris.white
				}
				]
		};

		public static GenState InitialState()
		{
			// Starts writable, with no GxP metadata, no wedges and no image, showing the sidebar
			// named chart with the medium spectrum.
			return new GenState(Calibration.Empty(), false, spectrumMed, string.Intern(@"chart"), null, [], null);
		}

		public bool NotReadOnly => !ReadOnly;
		/// <summary>
		/// These attributes tell nullable analysis that GxPMetadata is non-null whenever GxP is
		/// true or NotGxP is false, so callers can use it without a separate null check.
		/// </summary>
		[MemberNotNullWhen(true, nameof(GxPMetadata))]
		public bool GxP => this.GxPMetadata != null;
		[MemberNotNullWhen(false, nameof(GxPMetadata))]
		public bool NotGxP => !GxP;
		/// <summary>
		/// Path.GetFileName passes null through, so this is null until an image path is set; the
		/// null-forgiving operator only silences the compiler.
		/// </summary>
		public string ImageFile => System.IO.Path.GetFileName(ImagePath!);
		/// <summary>
		/// Any scheme other than colorSpectrum_t.whiteZero counts as false colour.
		/// </summary>
		public bool IsFalseColor => this.ColorScheme != colorSpectrum_t.whiteZero;
	}

	/// <summary>
	/// Wraps a delegate as a multi-binding converter, so a conversion can be supplied as a lambda
	/// through Make; only one-way conversion is supported and ConvertBack throws.
	/// </summary>
	public class StatelessResource : IMultiValueConverter
	{
		public static StatelessResource Make(Func<object?[], object?, object?> fn)
		{
			return new StatelessResource() { PerformConversion = fn };
		}

		public object? Convert(object?[] values, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
		{
			return this.PerformConversion(values, parameter);
		}

		public object?[] ConvertBack(object? value, Type[] targetTypes, object? parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Must be set, normally through Make, before Convert runs; an instance made with the plain
		/// constructor holds null here and Convert would throw.
		/// </summary>
		public Func<object?[], object?, object?> PerformConversion { get; set; } = null!;
	}

	public class VisibleIfEqual : IValueConverter
	{
		public static VisibleIfEqual New
		{
			get => new VisibleIfEqual();
		}

		/// <summary>
		/// Shows the element only when the bound value Equals the converter parameter, e.g. Sidebar
		/// "chart" with parameter "chart" gives Visible; a null value always collapses.
		/// </summary>
		public object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
		{
			if (value != null)
			{
				return value.Equals(parameter) ? Visibility.Visible : Visibility.Collapsed;
			}
			else
			{
				return Visibility.Collapsed;
			}
		}

		public object? ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
