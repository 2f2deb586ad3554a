/*
 * Builds modal confirmation and information dialogs entirely in code, each owned by and centered
 * on the caller's window. OnayAsync records the clicked button in a local flag, closes the window,
 * and returns that flag after ShowDialog completes. BilgiAsync shows a single OK button and simply
 * awaits closure. Each call creates a fresh window, so nothing is shared between calls.
 */
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

namespace JalmeTor.KatalogExe.Views;

/// <summary>Beyaz zeminli onay/bilgi pencereleri için statik yardımcı sınıf.</summary>
public static class MesajKutu
{
    /// <summary>Başlık + mesaj + İptal/Devam pencere; <c>true</c>=Devam yolu.</summary>
    public static async Task<bool> OnayAsync(Window sahip, string baslik, string mesaj)
    {
        // BorderOnly drops the title bar and its close button, leaving the two buttons as the
        // intended way out; height follows the content.
        var pencere = new Window { Title = baslik, Width = 420, SizeToContent = SizeToContent.Height, CanResize = false,
            WindowStartupLocation = WindowStartupLocation.CenterOwner, Background = new SolidColorBrush(Color.Parse("#FFFFFF")), SystemDecorations = SystemDecorations.BorderOnly };
        // Starts false so any close that bypasses both buttons counts as cancel.
        bool sonuc = false;
        var icerik = new StackPanel { Margin = new Avalonia.Thickness(24), Spacing = 16 };
        icerik.Children.Add(new TextBlock { Text = baslik, FontSize = 16, FontWeight = Avalonia.Media.FontWeight.SemiBold, Foreground = new SolidColorBrush(Color.Parse("#0F172A")) });
        icerik.Children.Add(new TextBlock { Text = mesaj, TextWrapping = Avalonia.Media.TextWrapping.Wrap, FontSize = 13, Foreground = new SolidColorBrush(Color.Parse("#475569"))});
        var iptal = new Button { Content = "İptal", Padding = new Avalonia.Thickness(14, 8) }; iptal.Classes.Add("ikincil");
        var devam = new Button { Content = "Devam Et", Padding = new Avalonia.Thickness(14, 8) }; devam.Classes.Add("ana");
        // Each handler sets the flag before Close, because the awaited ShowDialog resumes after
        // closing and reads it then.
        iptal.Click += (_, _) => { sonuc = false; pencere.Close(); };
        devam.Click += (_, _) => { sonuc = true; pencere.Close(); };
        var butonSatiri = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Spacing = 10 };
        butonSatiri.Children.Add(iptal); butonSatiri.Children.Add(devam);
        icerik.Children.Add(butonSatiri);
        pencere.Content = icerik;
        await pencere.ShowDialog(sahip);
        return sonuc;
    }

    /// <summary>Tek "Tamam" düğmeli bilgi penceresi.</summary>
    public static async Task BilgiAsync(Window sahip, string baslik, string mesaj)
    {
        // Unlike the confirmation window, this keeps normal decorations, so it can also be closed
        // from the title bar.
        var pencere = new Window { Title = baslik, Width = 420, SizeToContent = SizeToContent.Height, CanResize = false,
            WindowStartupLocation = WindowStartupLocation.CenterOwner, Background = new SolidColorBrush(Color.Parse("#FFFFFF")) };
        var icerik = new StackPanel { Margin = new Avalonia.Thickness(24), Spacing = 16 };
        icerik.Children.Add(new TextBlock { Text = baslik, FontSize = 16, FontWeight = Avalonia.Media.FontWeight.SemiBold });
        icerik.Children.Add(new TextBlock { Text = mesaj, TextWrapping = Avalonia.Media.TextWrapping.Wrap, FontSize = 13 });
        var tamam = new Button { Content = "Tamam", Padding = new Avalonia.Thickness(14, 8), HorizontalAlignment = HorizontalAlignment.Right }; tamam.Classes.Add("ana");
        tamam.Click += (_, _) => pencere.Close();
        icerik.Children.Add(tamam);
        pencere.Content = icerik;
        // Completes once the window closes by either route.
        await pencere.ShowDialog(sahip);
    }
}
