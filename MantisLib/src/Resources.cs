using System.Reflection;
using System.Resources;

namespace MantisLib
{
	/// <summary>
	/// The tracker's texts: DragnetErrorStrings gives a status code's message, by its number.
	/// </summary>
	public sealed class Resources
	{
		public static ResourceManager DragnetErrorStrings = new ResourceManager("MantisLib.StringResources.DragnetErrorStrings", Assembly.GetExecutingAssembly());

		private Resources() {}
	}
}
