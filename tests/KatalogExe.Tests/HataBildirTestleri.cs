/*
 * Drives the bug-report dialog opened from the main window. A subject that is too short is
 * rejected before anything is sent, and a valid report reaches the server's BildirimDizini as one
 * JSON file and one PNG screenshot.
 */
using System.Text.Json;
using Avalonia.Headless.XUnit;
using JalmeTor.KatalogExe.Views;
using Xunit;
using static JalmeTor.KatalogExe.Tests.Yardimci;

namespace JalmeTor.KatalogExe.Tests;

public class HataBildirTestleri
{
    [AvaloniaFact]
    public async Task Hata_bildirimi_konuyu_denetler_ve_ekran_goruntusuyle_stand_ine_ulasir()
    {
        await using var s = await StandIn.Baslat();
        var ana = new AnaWindow();
        ana.Show();
        var dlg = await Acilan<HataBildirWindow>(() => Bas(Dugme(ana, "⚠  Hata Bildir")));
        bool kapandi = false;
        dlg.Closed += (_, _) => kapandi = true;

        dlg.TxKonu.Text = "ab";
        dlg.TxAciklama.Text = "Görseller sekmesi boş kalıyor.";
        Bas(Dugme(dlg, "Gönder"));
        // With a two-character subject the status text is set at once and no file is written.
        Assert.Equal("Konu girin.", dlg.TxDurum.Text);
        Assert.Empty(Directory.GetFiles(s.BildirimDizini));

        dlg.TxKonu.Text = "Parça detayı açılmıyor";
        Bas(Dugme(dlg, "Gönder"));
        // The dialog closing marks the end of sending, so the files are checked only after that.
        await Bekle(() => kapandi, "bildirim gönderilip pencerenin kapanması");
        var rapor = Assert.Single(Directory.GetFiles(s.BildirimDizini, "*.json"));
        using var json = JsonDocument.Parse(File.ReadAllText(rapor));
        Assert.Equal("Parça detayı açılmıyor", json.RootElement.GetProperty("konu").GetString());
        var ekran = Assert.Single(Directory.GetFiles(s.BildirimDizini, "*.png"));
        Assert.Equal([0x89, (byte)'P', (byte)'N', (byte)'G'], File.ReadAllBytes(ekran)[..4]);
        ana.Close();
    }
}
