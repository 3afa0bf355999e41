/*
 * Command-line demo that takes an ini path and a key string, writes three values into section app,
 * reads them back together with a missing view.colour that falls back to blue, then prints every
 * section and pair. Exit codes: 2 for a wrong argument count, 1 when the first write reports the
 * file unavailable, 0 otherwise.
 */
using System;
using com.honeywell.usp.Fog.IniConfig;

if (args.Length != 2)
{
    Console.WriteLine("usage: dotnet run --project example -- <file.ini> <key>");
    return 2;
}
string file = args[0], entropy = args[1];
// Only this first write is checked; its false result is treated as the file being unopenable, so
// nothing after it runs.
if (!IniUtil.SetKey(entropy, file, "app", "name", "example"))
{
    Console.WriteLine($"{file} is unavailable: edited outside this library, or sealed with another key");
    return 1;
}
Console.WriteLine("SetKey app.name = example: True");
Console.WriteLine($"SetKey app.runs = 3: {IniUtil.SetKey(entropy, file, "app", "runs", 3)}");
Console.WriteLine($"SetKey app.enabled = True: {IniUtil.SetKey(entropy, file, "app", "enabled", true)}");
int runs = 0;
bool enabled = false;
string colour = null;
Console.WriteLine($"GetKey app.runs: {IniUtil.GetKey(entropy, file, "app", "runs", ref runs, 0)}, {runs}");
Console.WriteLine($"GetKey app.enabled: {IniUtil.GetKey(entropy, file, "app", "enabled", ref enabled, false)}, {enabled}");
Console.WriteLine($"GetKey view.colour (default blue): {IniUtil.GetKey(entropy, file, "view", "colour", ref colour, "blue")}, {colour}");
IniUtil.GetSections(entropy, file, out var sections);
foreach (var section in sections)
{
    Console.WriteLine($"[{section.Key}]");
    foreach (var pair in section.Value)
    {
        Console.WriteLine($"{pair.Key}={pair.Value}");
    }
}
return 0;
