/*
 * Entry point: runs Velopack's startup handling, then a silent update step, then starts the
 * Avalonia desktop app.
 */
using System;
using Avalonia;
using JalmeTor.KatalogExe.Services;
using Velopack;

namespace JalmeTor.KatalogExe;

internal class Program
{
    [STAThread]
    public static void Main(string[] args)
    {
        // Velopack's hooks run before any update or UI work.
        VelopackApp.Build().Run();
        Guncelleyici.OnceSessizGuncelle();
        BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
    }

    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .WithInterFont()
            .LogToTrace();
}
