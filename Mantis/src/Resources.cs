/*
 * Exposes two shared ResourceManagers, one for the assembly's page strings and one for its help
 * strings, each created once when the class is first used.
 */
using System.Resources;
using System.Reflection;

namespace Mantis
{
    public class Resources
    {      
        public static ResourceManager PageStrings = new ResourceManager("Mantis.StringResources.PageStrings", Assembly.GetExecutingAssembly());
        public static ResourceManager HelpStrings = new ResourceManager("Mantis.StringResources.HelpStrings", Assembly.GetExecutingAssembly());
    }
}
