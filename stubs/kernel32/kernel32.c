/*
 * Stand-in for Windows' kernel32.dll on Linux, where it does not exist: only
 * GetPrivateProfileStringW, which V2/IniReader.cs calls to read Revit.ini. Mono maps
 * kernel32.dll to the process's own symbols, so this library works once it is preloaded
 * (LD_PRELOAD) into the test host; tests/ZallaVo.Installer.Tests.csproj builds it with gcc.
 * The strings are UTF-16, as CharSet.Unicode marshals them.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

typedef uint16_t zeichen;

static size_t Laenge(const zeichen *text)
{
    size_t n = 0;
    while (text[n]) n++;
    return n;
}

static zeichen Klein(zeichen c)
{
    return (c >= 'A' && c <= 'Z') ? (zeichen)(c + 32) : c;
}

/* Compares text[0..n) with the terminated name, case-insensitively. */
static int Gleich(const zeichen *text, size_t n, const zeichen *name)
{
    size_t i;
    for (i = 0; i < n; i++)
    {
        if (!name[i] || Klein(text[i]) != Klein(name[i])) return 0;
    }
    return name[n] == 0;
}

static int Leer(zeichen c)
{
    return c == ' ' || c == '\t' || c == '\r';
}

static void Trimmen(const zeichen **text, size_t *n)
{
    while (*n && Leer(**text)) { (*text)++; (*n)--; }
    while (*n && Leer((*text)[*n - 1])) (*n)--;
}

/* The file name as UTF-8, for fopen. */
static char *DateinameUtf8(const zeichen *name)
{
    size_t n = Laenge(name), i, j = 0;
    char *ergebnis = malloc(n * 3 + 1);
    if (!ergebnis) return NULL;
    for (i = 0; i < n; i++)
    {
        uint32_t c = name[i];
        if (c >= 0xD800 && c < 0xDC00 && name[i + 1] >= 0xDC00 && name[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (name[++i] - 0xDC00);
        if (c < 0x80) ergebnis[j++] = (char)c;
        else if (c < 0x800) { ergebnis[j++] = (char)(0xC0 | c >> 6); ergebnis[j++] = (char)(0x80 | (c & 0x3F)); }
        else if (c < 0x10000) { ergebnis[j++] = (char)(0xE0 | c >> 12); ergebnis[j++] = (char)(0x80 | (c >> 6 & 0x3F)); ergebnis[j++] = (char)(0x80 | (c & 0x3F)); }
        else { ergebnis[j++] = (char)(0xF0 | c >> 18); ergebnis[j++] = (char)(0x80 | (c >> 12 & 0x3F)); ergebnis[j++] = (char)(0x80 | (c >> 6 & 0x3F)); ergebnis[j++] = (char)(0x80 | (c & 0x3F)); }
    }
    ergebnis[j] = 0;
    return ergebnis;
}

/* Reads the file as UTF-16LE after an FF FE mark, else as 8-bit text; NULL if it is missing. */
static zeichen *DateiLesen(const zeichen *name, size_t *anzahl)
{
    char *pfad = DateinameUtf8(name);
    FILE *datei = pfad ? fopen(pfad, "rb") : NULL;
    unsigned char *bytes;
    zeichen *text;
    long groesse;
    size_t i;

    free(pfad);
    if (!datei) return NULL;
    fseek(datei, 0, SEEK_END);
    groesse = ftell(datei);
    fseek(datei, 0, SEEK_SET);
    bytes = malloc(groesse > 0 ? (size_t)groesse : 1);
    text = malloc((groesse > 0 ? (size_t)groesse : 1) * sizeof(zeichen));
    if (!bytes || !text || fread(bytes, 1, (size_t)groesse, datei) != (size_t)groesse)
    {
        fclose(datei);
        free(bytes);
        free(text);
        return NULL;
    }
    fclose(datei);

    if (groesse >= 2 && bytes[0] == 0xFF && bytes[1] == 0xFE)
    {
        *anzahl = (size_t)(groesse - 2) / 2;
        for (i = 0; i < *anzahl; i++) text[i] = (zeichen)(bytes[2 + 2 * i] | bytes[3 + 2 * i] << 8);
    }
    else
    {
        *anzahl = (size_t)groesse;
        for (i = 0; i < *anzahl; i++) text[i] = bytes[i];
    }
    free(bytes);
    return text;
}

/* Finds key=value in [section]; returns the value's start and length, or NULL. */
static const zeichen *WertSuchen(const zeichen *text, size_t anzahl, const zeichen *section,
                                 const zeichen *key, size_t *laenge)
{
    size_t anfang = 0, ende, i;
    int inSection = 0;

    while (anfang < anzahl)
    {
        const zeichen *zeile = text + anfang;
        size_t n;
        for (ende = anfang; ende < anzahl && text[ende] != '\n'; ende++);
        n = ende - anfang;
        anfang = ende + 1;
        Trimmen(&zeile, &n);

        if (n && zeile[0] == '[')
        {
            const zeichen *name = zeile + 1;
            size_t nameLaenge = 0;
            while (nameLaenge + 1 < n && name[nameLaenge] != ']') nameLaenge++;
            Trimmen(&name, &nameLaenge);
            inSection = Gleich(name, nameLaenge, section);
            continue;
        }
        if (!inSection) continue;

        for (i = 0; i < n && zeile[i] != '='; i++);
        if (i < n)
        {
            const zeichen *name = zeile, *wert = zeile + i + 1;
            size_t nameLaenge = i, wertLaenge = n - i - 1;
            Trimmen(&name, &nameLaenge);
            if (Gleich(name, nameLaenge, key))
            {
                Trimmen(&wert, &wertLaenge);
                *laenge = wertLaenge;
                return wert;
            }
        }
    }
    return NULL;
}

uint32_t GetPrivateProfileStringW(const zeichen *lpAppName, const zeichen *lpKeyName,
                                  const zeichen *lpDefault, zeichen *lpReturnedString,
                                  uint32_t nSize, const zeichen *lpFileName)
{
    static const zeichen leer[1] = { 0 };
    size_t anzahl = 0, laenge = 0, i;
    zeichen *text = lpFileName ? DateiLesen(lpFileName, &anzahl) : NULL;
    const zeichen *wert = NULL;

    if (text && lpAppName && lpKeyName)
        wert = WertSuchen(text, anzahl, lpAppName, lpKeyName, &laenge);
    if (!wert)
    {
        wert = lpDefault ? lpDefault : leer;
        laenge = Laenge(wert);
    }

    if (nSize == 0 || !lpReturnedString)
    {
        free(text);
        return 0;
    }
    if (laenge > nSize - 1) laenge = nSize - 1;
    for (i = 0; i < laenge; i++) lpReturnedString[i] = wert[i];
    lpReturnedString[laenge] = 0;
    free(text);
    return (uint32_t)laenge;
}
