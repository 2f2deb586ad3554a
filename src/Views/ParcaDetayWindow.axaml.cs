using System;
using Avalonia.Controls;

namespace JalmeTor.KatalogExe.Views;

/// <summary>
/// Parça Detayı — tam ekran pencere.
/// Gövde <see cref="ParcaDetayGov"/> içinde yüklenir.
/// </summary>
public partial class ParcaDetayWindow : Window
{
    private readonly long _id;

    /// <summary>
    /// Passing 0 means the Opened handler never loads a body, because only ids above zero are
    /// loaded.
    /// </summary>
    public ParcaDetayWindow() : this(0) { }

    public ParcaDetayWindow(long id)
    {
        _id = id;
        InitializeComponent();
        Opened += async (_, _) =>
        {
            // Ekran koruma — parça detayı + kullanıcı sızdırma izi
            Services.EkranKoruma.Uygula(this);
            var anahtar = Services.ApiClient.Instance?.ApiKey ?? "??????";
            // The watermark shows at most the first six characters of the key in upper case. If
            // there is no client, the "??????" placeholder is used instead.
            Watermark.Ekle(this, anahtar[..Math.Min(6, anahtar.Length)].ToUpper());
            // Panel her zaman geniş masaüstünde açılır.
            Avalonia.Threading.Dispatcher.UIThread.Post(() =>
            {
                try { WindowState = WindowState.Maximized; } catch { }
            }, Avalonia.Threading.DispatcherPriority.Loaded);
            if (_id > 0) await Govde.Yukle(_id);
        };
        KeyDown += (_, e) => { if (e.Key == Avalonia.Input.Key.Escape) Close(); };
    }
}
