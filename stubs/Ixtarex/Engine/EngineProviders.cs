// Stand-in for the Ixtarex engine's provider interfaces (performance options, properties, loading screens, raycasting) (native engine library absent).
using System;
using System.Collections.Generic;
using Ixtarex.Engine.UI.Flash.Display;

namespace Ixtarex.Engine
{
	public interface IPerformanceOptionApplier
	{
		bool ApplyPerformanceOption(string option, object value);
	}

	public interface IPerformanceOptionProvider
	{
		IReadOnlyDictionary<string, object> Options { get; }
	}

	public interface IPropertyProvider
	{
		event EventHandler PropertyProviderChanged;
		IEnumerable<string> GetPropertyNames();
		bool HasProperty(string name);
		bool ProvidesAllUnknownProperties();
		Type GetPropertyType(string name);
		object GetPropertyValue(string name);
		void SetPropertyValue(string name, object value);
	}

	public interface ILoadingScreenProvider
	{
	}

	public interface IRaycaster
	{
		void SetStage(Stage stage);
		DisplayObject Raycast(DisplayObject root, Line3 line, SelectionFlags flags);
	}
}
