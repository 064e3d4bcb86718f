/*
 * Checks how FirmwareLibraryFinder.FindLibrary turns the firmware repository assemblies in the
 * application base directory into a library. Several repositories become one
 * CombinedFirmwareLibrary, and a lone one is returned unwrapped. The second test points the base
 * directory elsewhere through AppContext data and then restores it, which is why the class runs
 * outside parallel collections.
 */
using nHubLib.Firmware;
using Xunit;

namespace HubSet.Tests;

/// <summary>FindLibrary searches AppContext.BaseDirectory, which one test points elsewhere: these run alone.</summary>
[CollectionDefinition(nameof(FirmwareLibraryFinderTests), DisableParallelization = true)]
[Collection(nameof(FirmwareLibraryFinderTests))]
public class FirmwareLibraryFinderTests
{
    [Fact]
    public void TheRepositoriesBesideTheProgramMakeOneCombinedLibrary()
    {
        var library = Assert.IsType<CombinedFirmwareLibrary>(FirmwareLibraryFinder.FindLibrary());

        Assert.Equal(["AISFirmwareLibrary", "StandardFirmwareLibrary", "WaspFirmwareLibrary"],
            library.Libraries.Select(lib => lib.GetType().Name).Order());
        // 34 entries in all: the 6, 11 and 17 that FirmwareRepositoryTests counts for each
        // library.
        Assert.Equal(6 + 11 + 17, library.Entries.Count());
        Assert.Contains(library.Entries, e => e.Tag == "AISGATE1");
        Assert.Contains(library.Entries, e => e.Tag == "NELSCAN");
        Assert.Contains(library.Entries, e => e.Tag == "IEC_HUB");
        var aisFirst = new CombinedFirmwareLibrary(library.Libraries.OrderBy(lib => lib.GetType().Name));
        Assert.Equal("AISFirmwareLibrary", aisFirst.Libraries[0].GetType().Name);
        Assert.IsType<HubSetCapabilities>(aisFirst.GetCapabilities());
    }

    [Fact]
    public void OneRepositoryIsTheLibraryItself()
    {
        var folder = Directory.CreateTempSubdirectory("hubset-firmware-").FullName;
        File.Copy(Path.Combine(AppContext.BaseDirectory, "firmware.Wasp.dll"), Path.Combine(folder, "firmware.Wasp.dll"));
        // A file that is not an assembly sits in the folder; it must neither stop the search nor
        // add a library.
        File.WriteAllText(Path.Combine(folder, "readme.txt"), "not a library");
        var previous = AppContext.BaseDirectory;
        try
        {
            // AppContext.BaseDirectory reads this key, so FindLibrary now searches only the
            // temporary folder. The trailing separator keeps the usual form of a base directory.
            AppContext.SetData("APP_CONTEXT_BASE_DIRECTORY", folder + Path.DirectorySeparatorChar);

            var library = FirmwareLibraryFinder.FindLibrary();

            // With one repository found, the finder returns that library itself rather than a
            // CombinedFirmwareLibrary holding one member.
            Assert.Equal("FirmwareRepository.WaspFirmwareLibrary", library.GetType().FullName);
            Assert.Equal(11, library.Entries.Count());
        }
        finally
        {
            // Restores the real base directory even when an assertion fails, so later tests search
            // the normal location.
            AppContext.SetData("APP_CONTEXT_BASE_DIRECTORY", previous);
        }
    }
}
