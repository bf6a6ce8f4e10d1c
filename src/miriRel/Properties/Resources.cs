using System.Linq;
using System.Reflection;

namespace miriRel.Properties
{
    internal static class Resources
    {
        /// <summary>
        /// The date the binary was built, written into the assembly metadata by miriRel.csproj.
        /// </summary>
        internal static string BuildDate
        {
            get
            {
                return typeof(Resources).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
                    .FirstOrDefault(a => a.Key == "BuildDate")?.Value;
            }
        }
    }
}
