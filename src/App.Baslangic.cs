/*
 * Sets up the Avalonia application: Initialize builds the theme through PopulateTheme, and once
 * the framework is ready, a classic desktop lifetime gets a new GirisWindow as its main window.
 */
using Avalonia.Controls.ApplicationLifetimes;
using JalmeTor.KatalogExe.Views;

namespace JalmeTor.KatalogExe;

public partial class App
{
    /// <summary>Temayı kurar: Fluent + Br* fırçaları + kontrol stilleri.</summary>
    public override void Initialize() => PopulateTheme();

    /// <summary>Masaüstünde giriş penceresiyle başlar.</summary>
    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime masaustu)
            masaustu.MainWindow = new GirisWindow();
        base.OnFrameworkInitializationCompleted();
    }
}
