namespace JalmeTor.KatalogExe.Views;

/// <summary>Araç markası (/v1/arac-marka satırı).</summary>
public sealed class MarkaItem
{
    public long Id { get; set; }
    public string Ad { get; set; } = "";
    /// <summary>
    /// Returning the name lets lists and combo boxes show the item without a data template.
    /// </summary>
    public override string ToString() => Ad;
}

/// <summary>Markanın bir serisi (/v1/arac-seri satırı).</summary>
public sealed class SeriItem
{
    public string Ad { get; set; } = "";
    public override string ToString() => Ad;
}

/// <summary>Serinin bir modeli (/v1/arac-model satırı).</summary>
public sealed class ModelItem
{
    public long Id { get; set; }
    public string Ad { get; set; } = "";
    public override string ToString() => Ad;
}

/// <summary>Modelin motor varyantı: araç tipi + ktype (/v1/arac-motor satırı).</summary>
public sealed class AracItem
{
    public string Tip { get; set; } = "";
    public long Ktype { get; set; }
    public string Ad { get; set; } = "";
    public override string ToString() => Ad;
}
