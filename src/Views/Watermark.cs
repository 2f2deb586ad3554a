/*
 * Overlays a faint, click-through text stamp in the bottom-right corner of a window. It wraps the
 * existing content in a Grid so the stamp draws on top without changing the layout. The stamp
 * shows a fixed title, the given key prefix and the local time to the minute, refreshed by a
 * one-minute timer that stops when the window closes. A window whose content is not a Control is
 * left unchanged.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;

namespace JalmeTor.KatalogExe.Views;

public static class Watermark
{
    public static void Ekle(Window w, string anahtarOnek)
    {
        if (w.Content is not Control icerik) return;
        var kok = new Grid();
        // Content is reassigned before icerik is added to the grid, so the control is detached
        // from the window first and never has two parents.
        w.Content = kok;
        kok.Children.Add(icerik);

        var tx = new TextBlock
        {
            Text = $"JALMETOR KATALOG · {anahtarOnek} · {DateTime.Now:yyyy-MM-dd HH:mm}",
            FontSize = 11,
            FontWeight = FontWeight.Normal,
            Foreground = new SolidColorBrush(Color.Parse("#777"), 0.35),
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Bottom,
            Margin = new Avalonia.Thickness(0, 0, 12, 6),
            IsHitTestVisible = false
        };
        kok.Children.Add(tx);

        // The interval counts from when Ekle runs, so the shown time can lag the clock by up to a
        // minute.
        var zaman = new DispatcherTimer { Interval = TimeSpan.FromMinutes(1) };
        zaman.Tick += (_, _) => tx.Text = $"JALMETOR KATALOG · {anahtarOnek} · {DateTime.Now:yyyy-MM-dd HH:mm}";
        zaman.Start();
        w.Closed += (_, _) => zaman.Stop();
    }
}
