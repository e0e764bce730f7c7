using System;

namespace TORLAFEN.API.Layers
{
	/// <summary>
	/// Sets the load priority of a class that is loaded as a layer.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
	public sealed class LayerPriorityAttribute : Attribute
	{

		/// <summary>
		/// Initializes the <see cref="LayerPriorityAttribute"/>.
		/// </summary>
		/// <param name="priority">Determines in what order the layers are loaded. The higher the number, the later the layer is loaded, and the later you can access this layer from other layers's constructors.</param>
		public LayerPriorityAttribute(int priority)
		{
			// Stored as given; any int is accepted, so equal priorities are not ordered relative
			// to each other by this attribute.
			Priority = priority;
		}

		/// <summary>
		/// Determines in what order the layers are loaded. The higher the number, the later the layer is loaded, and the later you can access this layer from other layers's constructors.
		/// </summary>
		public readonly int Priority;

	}

}
