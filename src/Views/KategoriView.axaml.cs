/*
 * Loads the category list once the view appears, fetching it from the API and showing each entry's
 * name; any failure shows one error line instead.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Interactivity;
using JalmeTor.KatalogExe.Services;

namespace JalmeTor.KatalogExe.Views;

public class ParcaOzet
{
    public long Id { get; set; }
    public string Marka    { get; set; } = "";
    public string ParcaNo  { get; set; } = "";
    public string Ad       { get; set; } = "";
    /// <summary>
    /// Left-aligns Marka in 18 and ParcaNo in 20 characters so rows line up.
    /// </summary>
    public override string ToString() => $"{Marka,-18} {ParcaNo,-20} {Ad}";
}

public partial class KategoriView : UserControl
{
    public KategoriView()
    {
        InitializeComponent();
        Loaded += async (_, __) =>
        {
            try
            {
                var resp = await ApiClient.Instance.GetAsync("/v1/tr-kategori");
                var kok = resp.GetProperty("sonuc");

                var list = new List<string>();
                foreach (var k in kok.EnumerateArray())
                {
                    // A missing or null ad becomes an empty row, so each array entry still gets
                    // one row.
                    var ad = k.TryGetProperty("ad", out var a) ? a.GetString() ?? "" : "";
                    list.Add(ad);
                }
                LsKategori.ItemsSource = list;
            }
            catch (Exception ex)
            {
                LsKategori.ItemsSource = new[] { "Hata: " + ex.Message };
            }
        };
    }
}
