/*
 * Holds two UI preferences and persists them as JSON in ayar.json, in the same folder as the key
 * file. Yukle returns defaults, both false, when the file is missing, unreadable, invalid or
 * deserializes to null. Kaydet creates the folder and overwrites the file, ignoring any failure.
 */
using System.Text.Json;

namespace JalmeTor.KatalogExe.Services;

public sealed class Ayar
{
    public bool Karanlik { get; set; }
    public bool UstteTut { get; set; }

    static string Dizin => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "JALMETOR-Katalog");
    static string Dosya => Path.Combine(Dizin, "ayar.json");

    public static Ayar Yukle()
    {
        try
        {
            if (File.Exists(Dosya))
            {
                var a = JsonSerializer.Deserialize<Ayar>(File.ReadAllText(Dosya));
                if (a is not null) return a;
            }
        }
        catch { }
        return new Ayar();
    }

    public void Kaydet()
    {
        try
        {
            Directory.CreateDirectory(Dizin);
            File.WriteAllText(Dosya, JsonSerializer.Serialize(this));
        }
        catch { }
    }
}
