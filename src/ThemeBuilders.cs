/*
 * Supplies factory methods that each return a new immutable solid brush for one Br* resource key.
 * There is one set of methods for the light theme and a matching set for the dark theme, plus one
 * method that builds the autocomplete template from App.OtomatikTamamlamaSablonu. Every factory
 * ignores its IServiceProvider argument, so the result depends only on which method is called.
 * Each call creates a new brush object.
 */
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace JalmeTor.KatalogExe;

/// <summary>Tema kaynaklarının fabrikaları: her Br* anahtarı için açık ve koyu temada
/// birer fırça (ResourceDictionary.AddDeferred biçiminde) ve otomatik tamamlama şablonu.</summary>
public static class ThemeBuilders
{
    /// <summary>
    /// The uint is read as packed ARGB, with the highest byte as alpha. Every value in this class
    /// starts with 0xFF, so all the brushes are fully opaque.
    /// </summary>
    private static IBrush Firca(uint renk) => new ImmutableSolidColorBrush(renk);

    /// <summary>
    /// Light set of 20 keys. Some keys share a value; for example, LightMetin and LightBar both use
    /// 0xFF0F172A. Changing one of them means editing only that method, and the other keeps its
    /// value.
    /// </summary>
    public static object? LightAna(IServiceProvider? _) => Firca(0xFF4F46E5);
    public static object? LightAnaKoyu(IServiceProvider? _) => Firca(0xFF4338CA);
    public static object? LightAnaSis(IServiceProvider? _) => Firca(0xFFEEF2FF);
    public static object? LightYuzey(IServiceProvider? _) => Firca(0xFFFFFFFF);
    public static object? LightYuzey2(IServiceProvider? _) => Firca(0xFFF8FAFC);
    public static object? LightYuzey3(IServiceProvider? _) => Firca(0xFFF1F5F9);
    public static object? LightMetin(IServiceProvider? _) => Firca(0xFF0F172A);
    public static object? LightMetin2(IServiceProvider? _) => Firca(0xFF475569);
    public static object? LightMetin3(IServiceProvider? _) => Firca(0xFF94A3B8);
    public static object? LightCizgi(IServiceProvider? _) => Firca(0xFFE2E8F0);
    public static object? LightCizgi2(IServiceProvider? _) => Firca(0xFFCBD5E1);
    public static object? LightHata(IServiceProvider? _) => Firca(0xFFDC2626);
    public static object? LightHataSis(IServiceProvider? _) => Firca(0xFFFEF2F2);
    public static object? LightOk(IServiceProvider? _) => Firca(0xFF16A34A);
    public static object? LightOkSis(IServiceProvider? _) => Firca(0xFFDCFCE7);
    public static object? LightUyari(IServiceProvider? _) => Firca(0xFFD97706);
    public static object? LightBar(IServiceProvider? _) => Firca(0xFF0F172A);
    public static object? LightBarMetin(IServiceProvider? _) => Firca(0xFFF8FAFC);
    public static object? LightBarVurgu(IServiceProvider? _) => Firca(0xFFA5B4FC);
    public static object? LightBarHover(IServiceProvider? _) => Firca(0xFF1E293B);

    /// <summary>
    /// Dark set with the same 20 keys as the light set, one for one. Some dark values reuse light
    /// ones; for example, DarkAnaKoyu has the same value as LightAna, 0xFF4F46E5.
    /// </summary>
    public static object? DarkAna(IServiceProvider? _) => Firca(0xFF6366F1);
    public static object? DarkAnaKoyu(IServiceProvider? _) => Firca(0xFF4F46E5);
    public static object? DarkAnaSis(IServiceProvider? _) => Firca(0xFF1E1B4B);
    public static object? DarkYuzey(IServiceProvider? _) => Firca(0xFF1E293B);
    public static object? DarkYuzey2(IServiceProvider? _) => Firca(0xFF0F172A);
    public static object? DarkYuzey3(IServiceProvider? _) => Firca(0xFF334155);
    public static object? DarkMetin(IServiceProvider? _) => Firca(0xFFF1F5F9);
    public static object? DarkMetin2(IServiceProvider? _) => Firca(0xFFCBD5E1);
    public static object? DarkMetin3(IServiceProvider? _) => Firca(0xFF94A3B8);
    public static object? DarkCizgi(IServiceProvider? _) => Firca(0xFF334155);
    public static object? DarkCizgi2(IServiceProvider? _) => Firca(0xFF475569);
    public static object? DarkHata(IServiceProvider? _) => Firca(0xFFF87171);
    public static object? DarkHataSis(IServiceProvider? _) => Firca(0xFF450A0A);
    public static object? DarkOk(IServiceProvider? _) => Firca(0xFF4ADE80);
    public static object? DarkOkSis(IServiceProvider? _) => Firca(0xFF14532D);
    public static object? DarkUyari(IServiceProvider? _) => Firca(0xFFFBBF24);
    public static object? DarkBar(IServiceProvider? _) => Firca(0xFF020617);
    /// <summary>
    /// DarkBarMetin, DarkBarVurgu and DarkBarHover carry the same values as their light
    /// counterparts. Among the bar brushes, only DarkBar differs from LightBar.
    /// </summary>
    public static object? DarkBarMetin(IServiceProvider? _) => Firca(0xFFF8FAFC);
    public static object? DarkBarVurgu(IServiceProvider? _) => Firca(0xFFA5B4FC);
    public static object? DarkBarHover(IServiceProvider? _) => Firca(0xFF1E293B);

    /// <summary>AutoCompleteBox.giris şablonu: App.OtomatikTamamlamaSablonu'nu kurar.</summary>
    public static object? AutoCompleteBoxTemplate(IServiceProvider? _) => App.OtomatikTamamlamaSablonu.Build(null!);
}
