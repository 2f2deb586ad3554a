/*
 * Plain data row for the part list, whose four text properties start as empty strings.
 */
namespace JalmeTor.KatalogExe.Views;

/// <summary>Parça listesi satırı.</summary>
public sealed class ParcaRow
{
    public long Id { get; set; }
    public string Marka { get; set; } = "";
    public string ParcaNo { get; set; } = "";
    public string Ad { get; set; } = "";
    public string UrunTipi { get; set; } = "";
}
