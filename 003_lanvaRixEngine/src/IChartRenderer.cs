using System;
using System.IO;
using System.Text.Json;
using System.Windows;
using lanvaRix.Data;
using lanvaRix.Template;

namespace lanvaRix.Engine
{
	/// <summary>
	/// Abstraktion für Engines, die ein WPF-Diagramm hosten, rendern und als PNG exportieren.
	/// </summary>
	public interface IChartRenderer
	{
		string DisplayName { get; }

		FrameworkElement CreateChartControl();

		void Render(FrameworkElement chartControl, ChartTemplate template, ChartDataContainer data, bool strictDataMatching = false);
		void ExportToPng(FrameworkElement chartControl, string filePath, int width, int height);
		event EventHandler<Exception> RenderFailed;
		/// <summary>
		/// Deserialises both inputs and then delegates to the typed overload. The template is read
		/// with ChartTemplateSerializer, so saved template files load.
		/// </summary>
		public void Render(FrameworkElement chartControl, string templateJson, string dataJson, bool strictDataMatching = false)
		{
			var template = ChartTemplateSerializer.Deserialize(templateJson)
				?? throw new ArgumentException("Invalid template JSON.", nameof(templateJson));

			var data = ChartDataSerializer.Deserialize(dataJson);

			Render(chartControl, template, data, strictDataMatching);
		}

		/// <summary>
		/// The streams are only read here and never disposed; the caller keeps ownership.
		/// </summary>
		public void Render(FrameworkElement chartControl, Stream templateStream, Stream dataStream, bool strictDataMatching = false)
		{
			var template = ChartTemplateSerializer.Deserialize(templateStream)
				?? throw new ArgumentException("Invalid template stream.", nameof(templateStream));

			var data = ChartDataSerializer.Deserialize(dataStream);

			Render(chartControl, template, data, strictDataMatching);
		}

		/// <summary>
		/// Throws by default, so renderers that support extraction must supply their own.
		/// </summary>
		public ChartContainerFile ExtractContainerFile(FrameworkElement chartControl)
			=> throw new NotSupportedException($"Renderer '{DisplayName}' unterstützt keine ContainerFile-Extraktion.");
	}
}
