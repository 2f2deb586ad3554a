/*
 * Window that delegates login to its view model, tries an automatic login with a stored key once
 * shown, and opens a registration page.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using System.Diagnostics;

namespace JalmeTor.KatalogExe.Views;

public partial class GirisWindow : Window
{
    private readonly GirisVM _vm;

    public GirisWindow()
    {
        InitializeComponent();
        _vm = new GirisVM(this);
        DataContext = _vm;

        // Kaydedilmiş anahtar varsa otomatik giriş dene
        Opened += async (_, _) =>
        {
            if (!string.IsNullOrWhiteSpace(_vm.Anahtar))
            {
                // Waits 200 ms after opening before the automatic attempt.
                await System.Threading.Tasks.Task.Delay(200);
                await _vm.GirisAsync();
            }
        };
    }

    private async void GirisTikla(object? sender, RoutedEventArgs e)
    {
        // Disabling blocks repeat clicks during the awaited login; finally re-enables it even if
        // login throws.
        if (sender is Button btn) btn.IsEnabled = false;
        try { await _vm.GirisAsync(); }
        finally { if (sender is Button b) b.IsEnabled = true; }
    }

    private void KayitTikla(object? sender, RoutedEventArgs e)
    {
        // UseShellExecute opens the address in the default browser; launch failures are ignored.
        try { Process.Start(new ProcessStartInfo("https://katalog.jalmetor.com/yonetim/kayit") { UseShellExecute = true }); }
        catch { }
    }
}
