/*
 * Builds the list of predefined chart palettes on first request by reflecting over the charting
 * library's palette classes, creating each one and converting its colors to ChartColor. Lazy keeps
 * the result, so the scan runs once and later calls return the same list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Media;
using DevExpress.Xpf.Charts;
using lanvaRix.Template;

namespace lanvaRix.Engine
{
	public static class DxPaletteProvider
	{
		private static readonly Lazy<IReadOnlyList<(string Name, IReadOnlyList<ChartColor> Colors)>> _palettes =
			new Lazy<IReadOnlyList<(string, IReadOnlyList<ChartColor>)>>(LoadPalettes);

		public static IReadOnlyList<(string Name, IReadOnlyList<ChartColor> Colors)> GetPredefinedPalettes() => _palettes.Value;

		private static IReadOnlyList<(string, IReadOnlyList<ChartColor>)> LoadPalettes()
		{
			var result = new List<(string, IReadOnlyList<ChartColor>)>();

			var paletteBaseType = typeof(PaletteBase);
			// Only concrete subclasses with a parameterless constructor qualify, CustomPalette and
			// indicator palettes are left out, and sorting by type name fixes the list order.
			var paletteTypes = paletteBaseType.Assembly.GetTypes()
				.Where(t => !t.IsAbstract
					&& paletteBaseType.IsAssignableFrom(t)
					&& t != typeof(CustomPalette)
					&& t.GetConstructor(System.Type.EmptyTypes) is not null
					&& !t.Name.Contains("Indicator"))
				.OrderBy(t => t.Name);

			foreach (var type in paletteTypes)
			{
				try
				{
					var instance = (PaletteBase)System.Activator.CreateInstance(type);
					int count = instance.Count;
					// Palettes with no colors are omitted, and any palette whose construction or
					// color access throws is skipped by the catch below.
					if (count == 0) continue;

					var colors = new ChartColor[count];
					for (int i = 0; i < count; i++)
					{
						Color c = instance[i];
						colors[i] = ChartColor.FromArgb(c.A, c.R, c.G, c.B);
					}

					// The type name serves as the display name when PaletteName is null or empty.
					string name = instance.PaletteName ?? type.Name;
					if (string.IsNullOrEmpty(name)) name = type.Name;

					result.Add((name, colors));
				}
				catch
				{
					// DX-Palette nicht instanziierbar — überspringen.
				}
			}

			return result;
		}
	}
}
