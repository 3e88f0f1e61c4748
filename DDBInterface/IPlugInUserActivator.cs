/*
 * Declares two StartPlugin entry points, one taking an object array of parameters and one taking
 * none.
 */
namespace DDBInterface
{
	public interface IPlugInUserActivator
	{
      void StartPlugin(object[] parameters);

      void StartPlugin();
	}
}
