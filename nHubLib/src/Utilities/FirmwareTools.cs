/*
 * Loads an embedded .bin resource into a byte array, naming it as pathName.shortName.bin. The
 * one-argument overload looks in the calling assembly under FirmwareRepository.Resources, so
 * shortName "Main" resolves to FirmwareRepository.Resources.Main.bin. A missing resource throws
 * MissingManifestResourceException.
 */
using System.Reflection;
using System.Resources;

namespace nHubLib.Utilities;

public class FirmwareTools
{
    public static byte[] LoadResource(string shortName)
    {
        var assembly = Assembly.GetCallingAssembly();
        const string pathName = "FirmwareRepository.Resources";
        return LoadResource(assembly, pathName, shortName);
    }

    public static byte[] LoadResource(Assembly assembly, string pathName, string shortName)
    {
        var resourceName = $"{pathName}.{shortName}.bin";
        using var resourceStream = assembly.GetManifestResourceStream(resourceName);
        if (resourceStream is null)
            throw new MissingManifestResourceException($"Couldn't find resource named {resourceName} in {assembly.FullName}");

        var ans = new byte[resourceStream.Length];
        resourceStream.ReadExactly(ans, 0, ans.Length);
        return ans;
    }
}
