namespace JalmeTor.KatalogExe.Views;

/// <summary>Marka filtresi öğesi (Id + görünen ad).</summary>
public sealed class MarkaFiltre
{
    public long Id { get; set; }
    public string Ad { get; set; } = "";
    public int Adet { get; set; }
    /// <summary>
    /// Id 0 shows only the name; Ad "A" with Adet 3 shows "A (3)".
    /// </summary>
    public override string ToString() => Id != 0 ? $"{Ad} ({Adet})" : Ad;
}
