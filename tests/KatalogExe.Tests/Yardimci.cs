using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Xunit;

namespace JalmeTor.KatalogExe.Tests;

/// <summary>Başsız pencerelerde bekleme, tıklama ve metin arama.</summary>
public static class Yardimci
{
    /// <summary>Görünümü geniş bir pencerede gösterir.</summary>
    public static Window Pencere(Control icerik)
    {
        // The large size gives lists room to lay out before cards are looked up and clicked.
        var pencere = new Window { Content = icerik, Width = 1400, Height = 900 };
        pencere.Show();
        return pencere;
    }

    /// <summary>Koşul sağlanana dek arayüz işlerini koşturur (en çok 10 sn).</summary>
    public static async Task Bekle(Func<bool> kosul, string neyi = "koşul")
    {
        var son = DateTime.UtcNow.AddSeconds(10);
        while (true)
        {
            // Pending UI work runs here on each pass, so the condition sees the UI updates.
            Dispatcher.UIThread.RunJobs();
            if (kosul()) return;
            // After 10 s the test fails, naming what was awaited.
            Assert.True(DateTime.UtcNow < son, "Beklenen olmadı: " + neyi);
            await Task.Delay(20);
        }
    }

    /// <summary>Görsel ağaçtaki bütün TextBlock metinleri.</summary>
    public static List<string> Metinler(Visual kok) =>
        Yerlesik(kok).GetVisualDescendants().OfType<TextBlock>().Where(t => t.IsEffectivelyVisible)
            .Select(t => t.Text ?? "").ToList();

    /// <summary>Bekleyen arayüz işlerini ve yerleşimi tamamlar (şablonlar kurulur).</summary>
    public static Visual Yerlesik(Visual kok)
    {
        Dispatcher.UIThread.RunJobs();
        // Layout is brought up to date so templates and item rows exist before the tree is
        // searched.
        TopLevel.GetTopLevel(kok)?.UpdateLayout();
        return kok;
    }

    /// <summary>
    /// Matches whole texts exactly, not substrings.
    /// </summary>
    public static bool MetinVar(Visual kok, string metin) => Metinler(kok).Contains(metin);

    /// <summary>İçeriği verilen metin olan görünür düğme.</summary>
    public static Button Dugme(Visual kok, string icerik) =>
        Yerlesik(kok).GetVisualDescendants().OfType<Button>().First(b => b.IsEffectivelyVisible && Equals(b.Content, icerik));

    /// <summary>
    /// Raises Click directly, with no pointer input.
    /// </summary>
    public static void Bas(Button dugme) => dugme.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

    /// <summary>Metni taşıyan kartı (TextBlock'un en yakın Border'ı) farenin sol tuşuyla tıklar.</summary>
    public static void Tikla(Visual kok, string metin, int kez = 1)
    {
        // If several visible texts match, the first in tree order is clicked.
        var hedef = Yerlesik(kok).GetVisualDescendants().OfType<TextBlock>().First(t => t.IsEffectivelyVisible && t.Text == metin);
        Tikla(hedef, kez);
    }

    public static void Tikla(Control hedef, int kez = 1)
    {
        var pencere = TopLevel.GetTopLevel(hedef)!;
        pencere.UpdateLayout();
        hedef.BringIntoView();
        // Layout runs again so bounds reflect the scroll; the click x is min(width/2, 12): 200
        // wide gives 12, 10 wide gives 5.
        pencere.UpdateLayout();
        // Metnin başına yakın tıklanır: arka planı olmayan satırlarda isabet metnin kendisidir.
        var nokta = hedef.TranslatePoint(new Point(Math.Min(hedef.Bounds.Width / 2, 12), hedef.Bounds.Height / 2), pencere)!.Value;
        // Presses repeated at the same point with no pause in between; kez: 2 makes a double
        // click.
        for (int i = 0; i < kez; i++)
        {
            pencere.MouseDown(nokta, MouseButton.Left);
            pencere.MouseUp(nokta, MouseButton.Left);
        }
        Dispatcher.UIThread.RunJobs();
    }

    /// <summary>Tetiklenen işin açtığı T penceresini bekler.</summary>
    public static async Task<T> Acilan<T>(Action tetik) where T : Window
    {
        T? acilan = null;
        // The handler is registered before the trigger, so a window that loads during tetik is not
        // missed; the using removes it.
        using (Control.LoadedEvent.AddClassHandler<T>((w, _) => acilan = w))
        {
            tetik();
            await Bekle(() => acilan is not null, typeof(T).Name + " açılması");
        }
        return acilan!;
    }
}
