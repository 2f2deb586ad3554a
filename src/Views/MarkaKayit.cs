/*
 * Holds one brand's list-row summary; ParcaSayisiMetin shows the part count with group separators
 * plus "parça".
 */
namespace JalmeTor.KatalogExe.Views;

/// <summary>Bir markanın liste satırı özeti.</summary>
public sealed class MarkaKayit
{
    public long Id { get; set; }
    public string Ad { get; set; } = "";
    public bool TrSatis { get; set; }
    public long ParcaSayisi { get; set; }
    public string ParcaSayisiMetin => $"{ParcaSayisi:N0} parça";
}
