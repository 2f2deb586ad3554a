using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Headless;
using Xunit;

[assembly: Avalonia.Headless.AvaloniaTestApplication(typeof(JalmeTor.KatalogExe.Tests.TestUygulamasi))]
// ApiClient.Instance ve KATALOG_API süreç genelinde tek: testler sırayla koşar.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JalmeTor.KatalogExe.Tests;

/// <summary>Başsız uygulama: programın kendi App'i (tema dahil), Skia ile çizer.</summary>
public static class TestUygulamasi
{
    /// <summary>
    /// UseHeadlessDrawing = false makes Skia really draw, so rendered output exists rather than
    /// headless stubs.
    /// </summary>
    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<App>()
        .UseSkia()
        .WithInterFont()
        .UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });

    /// <summary>Ayar ve anahtar dosyaları (ApplicationData) testlere ait geçici bir klasöre yazılır.</summary>
    [ModuleInitializer]
    internal static void AyarKlasoru() =>
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory("katalog-test-").FullName);
}
