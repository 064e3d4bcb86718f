/*
 * Finds firmware libraries at runtime by loading each DLL in the application base directory that
 * matches *firmware*.dll. From each one it instantiates an exported, concrete type that implements
 * IFirmwareLibrary. With no libraries it returns an empty library, with one it returns that
 * library, and with more it returns a combined library.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace nHubLib.Firmware;

public static class FirmwareLibraryFinder
{
    /// <summary>
    /// Find the FirmwareLibrary firmware library.
    /// </summary>
// Disable all RequiresUnreferencedCode warnings from here
#pragma warning disable IL2026
    [RequiresUnreferencedCode("Loads firmware DLLs at runtime")]
    public static IFirmwareLibrary FindLibrary() {
        var assemblies = Directory.GetFiles(AppContext.BaseDirectory, "*firmware*.dll");

        List<IFirmwareLibrary> libraries = [];

        foreach (var assembly in assemblies)
        {
            if (TryLoadLibrary(assembly, out var lib))
                libraries.Add(lib);
        }

        return libraries.Count switch {
            0 => new EmptyFirmwareLibrary(),
            1 => libraries.First(),
            _ => new CombinedFirmwareLibrary(libraries),
        };
    }
    
    [RequiresUnreferencedCode("Loads firmware DLLs at runtime")]
    private static bool TryLoadLibrary(string fileName, [NotNullWhen(true)] out IFirmwareLibrary? instance)
    {
        try
        {
            var assembly = Assembly.LoadFile(fileName);
                
            // Only the first matching exported, non-abstract type is used, and other
            // implementations in the same assembly are ignored.
            var type = assembly.ExportedTypes.FirstOrDefault(tp => tp.IsAssignableTo(typeof(IFirmwareLibrary)) && !tp.IsAbstract);
            if (type is not null)
            {
                instance = (IFirmwareLibrary?)Activator.CreateInstance(type);
                return instance is not null;
            }
        }
        catch (Exception e)
        {
            // A failure to load or construct any file stops the whole search instead of skipping
            // that file.
            throw new InvalidOperationException($"Failed to load firmware library:\r\n{fileName}\r\n{e}");
        }

        instance = null;
        return false;
    }
#pragma warning restore IL2026
}
