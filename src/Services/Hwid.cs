/*
 * Derives a machine identifier as the lowercase hex SHA-256 of a text built from hardware and host
 * values, cached for the process lifetime. On Windows the text combines the first non-blank CPU
 * ProcessorId and system product UUID read through WMI with the machine name. On other systems it
 * uses the machine name and the OS version string. A WMI failure yields an empty part rather than
 * an exception, so the hash then depends only on the remaining parts.
 */
using System.Management;
using System.Security.Cryptography;
using System.Text;

namespace JalmeTor.KatalogExe.Services;

/// <summary>CPU ProcessorId + sistem UUID + Host adi -> SHA256 -> HWID hex.</summary>
public static class Hwid
{
    static string? _cache;

    public static string Hesapla()
    {
        if (_cache is not null) return _cache;

        string ham;
        if (OperatingSystem.IsWindows())
        {
            var cpu = WmiOku("Win32_Processor", "ProcessorId");
            var mb = WmiOku("Win32_ComputerSystemProduct", "UUID");
            ham = $"CPU={cpu}|UUID={mb}|HOST={Environment.MachineName}";
        }
        else
        {
            ham = "DEV|" + Environment.MachineName + "|" + Environment.OSVersion;
        }
        var bytes = System.Text.Encoding.UTF8.GetBytes(ham);
        var hash = System.Security.Cryptography.SHA256.HashData(bytes);
        // The 32 hash bytes become 64 lowercase hex characters.
        _cache = Convert.ToHexString(hash).ToLowerInvariant();
        return _cache;
    }

    public static string? PcAdi()
    {
        try { return Environment.MachineName; } catch { return null; }
    }

    public static string? WindowsSurum()
    {
        try { return Environment.OSVersion.ToString(); } catch { return null; }
    }

    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    static string WmiOku(string className, string field)
    {
        try
        {
            using var searcher = new ManagementObjectSearcher($"SELECT {field} FROM {className}");
            foreach (var obj in searcher.Get())
            {
                // Returns the first instance whose value is non-blank, trimmed; an empty or failed
                // query gives an empty string.
                var v = obj[field]?.ToString()?.Trim();
                if (!string.IsNullOrWhiteSpace(v)) return v;
            }
        }
        catch { }
        return "";
    }
}
