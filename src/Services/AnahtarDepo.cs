/*
 * Stores one API key string in a file under the user's roaming application-data folder. On Windows
 * the key is encrypted with DPAPI for the current user; elsewhere the raw UTF-8 bytes are written.
 * Kaydet creates the folder and overwrites the file, and Oku reverses the same steps. If reading
 * or decrypting fails, Oku deletes the file and returns null, so an unreadable file is discarded
 * rather than tried again. Var only checks that the file exists, not that it can be decrypted.
 */
using System.Security.Cryptography;
using System.Text;

namespace JalmeTor.KatalogExe.Services;

/// <summary>API anahtarini diske guvenli yaz/oku. Windows: DPAPI (current user),
/// diger OS'larda duz (gelistirme). Dosya: %AppData%\EMSHCLOUD-Katalog\key.bin</summary>
public static class AnahtarDepo
{
    static string Dizin => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "JALMETOR-Katalog");
    static string Dosya => Path.Combine(Dizin, "key.bin");

    public static bool Var => File.Exists(Dosya);

    public static void Kaydet(string anahtar)
    {
        Directory.CreateDirectory(Dizin);
        var ham = Encoding.UTF8.GetBytes(anahtar);
        // No optional entropy is passed, so Oku must also pass null for Unprotect to accept the
        // same bytes.
        byte[] sifreli = OperatingSystem.IsWindows()
            ? ProtectedData.Protect(ham, null, DataProtectionScope.CurrentUser)
            : ham;
        File.WriteAllBytes(Dosya, sifreli);
    }

    public static string? Oku()
    {
        // A missing file returns null without entering the delete path.
        if (!Var) return null;
        try
        {
            var sifreli = File.ReadAllBytes(Dosya);
            var ham = OperatingSystem.IsWindows()
                ? ProtectedData.Unprotect(sifreli, null, DataProtectionScope.CurrentUser)
                : sifreli;
            return Encoding.UTF8.GetString(ham);
        }
        catch
        {
            try { File.Delete(Dosya); } catch { }
            return null;
        }
    }

    public static void Sil()
    {
        try { if (Var) File.Delete(Dosya); } catch { }
    }
}
