// Katalog sunucusunun stand-in'i: katalog.jalmetor.com yerine bu makinede, loopback'te çalışır.
KatalogSunucu.Sunucu.Olustur(args).Run();
