/*
 * Empty public class with only a parameterless constructor.
 */
namespace VizTree
{
	public class Placeholder
	{
		public Placeholder()
		{
		}
	}
}
