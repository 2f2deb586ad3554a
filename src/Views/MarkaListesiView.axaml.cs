/*
 * Fetches a brand list from the API once, on first load, and turns each JSON record into an entry
 * in a master list shown in the list box, with totals for all brands and TR-selling brands. Typing
 * in the filter box restarts a 180 ms timer, and when it fires the list shows brands whose names
 * contain the text. On failure, the error message is shown inside the list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using JalmeTor.KatalogExe.Services;

namespace JalmeTor.KatalogExe.Views;

public partial class MarkaListesiView : UserControl
{
    private bool _yuklendi;
    private readonly List<MarkaKayit> _hepsi = new();

    public MarkaListesiView()
    {
        InitializeComponent();
        // The flag is set before the await, so a repeated Loaded event never starts a second
        // fetch.
        Loaded += async (_, _) => { if (_yuklendi) return; _yuklendi = true; await YukleAsync(); };
        TxFiltre.TextChanged += (_, _) => FiltreleDebounce();
    }

    /// <summary>
    /// Falls back to gray when the resource is missing for the current theme variant or is not a
    /// brush.
    /// </summary>
    private Avalonia.Media.IBrush Al(string anahtar)
    { if (Avalonia.Application.Current is { } a && a.TryFindResource(anahtar, ActualThemeVariant, out var rn) && rn is Avalonia.Media.IBrush br) return br; return Avalonia.Media.Brushes.Gray; }

    private async System.Threading.Tasks.Task YukleAsync()
    {
        try
        {
            _hepsi.Clear();
            var el = await ApiClient.Instance.GetAsync("/v1/marka-liste");
            var dizi = el.GetProperty("sonuc");
            int trSayisi = 0;
            foreach (var r in dizi.EnumerateArray())
            {
                // A missing or non-numeric id or count becomes 0.
                long id = r.TryGetProperty("id", out var x) && x.ValueKind == JsonValueKind.Number ? x.GetInt64() : 0;
                string ad = r.TryGetProperty("ad", out var y) ? (y.GetString() ?? "") : "";
                bool trSatis = false;
                // tr_satis may arrive as a number, boolean or string; only a nonzero number, true
                // or "1" counts, so "0" gives false.
                if (r.TryGetProperty("tr_satis", out var z))
                    trSatis = z.ValueKind switch { JsonValueKind.Number => z.GetInt32() != 0, JsonValueKind.True => true, JsonValueKind.False => false, JsonValueKind.String => z.GetString() == "1", _ => false };
                long sayi = r.TryGetProperty("parca_sayisi", out var w) && w.ValueKind == JsonValueKind.Number ? w.GetInt64() : 0;
                if (trSatis) trSayisi++;
                _hepsi.Add(new MarkaKayit { Id = id, Ad = ad, TrSatis = trSatis, ParcaSayisi = sayi });
            }
            TxToplam.Text = $"{_hepsi.Count:N0} marka · {trSayisi:N0} TR'de";
            LsMarkalar.ItemsSource = _hepsi;
        }
        catch (System.Exception ex)
        {
            TxToplam.Text = "Hata";
            // The error is shown as a single item in the list itself.
            LsMarkalar.ItemsSource = new[] { new TextBlock { Text = ex.Message, Foreground = Al("BrHata"), Margin = new Avalonia.Thickness(14) } };
        }
    }

    System.Threading.CancellationTokenSource? _filtreCts;
    void FiltreleDebounce()
    {
        // Cancelling the old token makes its already-scheduled callback return without filtering,
        // so only the last keystroke within 180 ms filters.
        _filtreCts?.Cancel();
        _filtreCts = new System.Threading.CancellationTokenSource();
        var tok = _filtreCts.Token;
        DispatcherTimer.RunOnce(() => { if (tok.IsCancellationRequested) return; Filtrele(); }, System.TimeSpan.FromMilliseconds(180));
    }

    void Filtrele()
    {
        // Both sides are upper-cased invariantly, so "bmw" matches "BMW"; blank text restores the
        // full list.
        string s = (TxFiltre.Text ?? "").Trim().ToUpperInvariant();
        if (s == "") { LsMarkalar.ItemsSource = _hepsi; return; }
        LsMarkalar.ItemsSource = _hepsi.Where(h => h.Ad.ToUpperInvariant().Contains(s)).ToList();
    }
}
