// The start: does the part of the game and its loader for the mods in this program's output folder,
// its Mods folder. Usage: dotnet run --project example -- SEED RPM [SAVED_COMPASS_ID ...]
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using TLDLoader;
using UnityEngine;
using Tachometer = MITATEC.MITATEC.Tachometer;

// Load empties the engine's scene and builds the item database that a mod's dbLoad extends, so it
// has to run before any mod is loaded; args[0] must parse as an int.
mainscript.Load(int.Parse(args[0]));
foreach (var dll in Directory.GetFiles(ModLoader.ModsFolder, "*.dll"))
    foreach (var type in Assembly.LoadFrom(dll).GetTypes().Where(t => t.IsSubclassOf(typeof(Mod)) && !t.IsAbstract))
        {
        // Every concrete subclass of Mod in every dll is made with its parameterless constructor;
        // a dll without one adds nothing.
        var mod = (Mod)Activator.CreateInstance(type);
        Console.WriteLine($"loaded {mod.ID}: {mod.Name} {mod.Version} by {mod.Author}");
        // The assets folder is made before dbLoad, since LoadAssets.LoadTexture reads the faces
        // from it.
        if (mod.UseAssetsFolder) Directory.CreateDirectory(ModLoader.GetModAssetsFolder(mod));
        if (mod.LoadInDB) mod.dbLoad();
        }
// Each argument after the rpm stands for a compass read back from a save: a copy of the compass
// template that FStart registers under that id.
foreach (var id in args.Skip(2))
    GameObject.Instantiate(itemdatabase.d.gww2compass, new Vector3(), new Quaternion()).GetComponent<tosaveitemscript>().FStart(int.Parse(id));
// First throws if no mod added an item named "Tachometer".
GameObject.Instantiate(itemdatabase.d.items.First(i => i.name == "Tachometer"), new Vector3(), new Quaternion());
// This one frame runs Start on the copies just made; the tests expect it to give tach-id compasses
// their face and to turn the catalogue copy into a compass.
Engine.RunFrame();

var compasses = GameObject.FindObjectsOfType<compassscript>();
foreach (var compass in compasses)
    {
    var tachometer = compass.GetComponent<Tachometer>();
    Console.Write($"compass {compass.GetComponent<tosaveitemscript>().idInSave}: ");
    if (tachometer == null) { Console.WriteLine("a compass"); continue; }
    var needle = tachometer.meter.mutatok[0].mutato;
    var bars = tachometer.meter.szamlapok.Sum(d => d.forgo.szamok.Count(m => m.r.transform.Find("Custom Redline") != null));
    Console.WriteLine($"a tachometer, face {tachometer.meter.R.material?.mainTexture?.name ?? "none"}, needles {needle.minAngle} to {needle.maxAngle} degrees in {needle.OffM.color}, red bars on {bars} marks");
    }

// The tachometer spawned from the catalogue is the compass made last.
var spawned = compasses.Last();
var meter = spawned.GetComponent<Tachometer>().meter;
var car = new GameObject("car").AddComponent<carscript>();
car.Engine = new enginescript { rpm = float.Parse(args[1]) };
spawned.transform.SetParent(car.transform);
// Lamps 0 with ignition off, then lamps 1 with it on; the tests expect the needles to read the rpm
// both times and the face and needles to light only the second time.
foreach (var lamps in new[] { 0, 1 })
    {
    car.lampak = lamps;
    car.ignition = lamps != 0;
    Engine.RunFrame();
    var needle = meter.mutatok[0];
    Console.WriteLine($"in the car, lamps {car.lampak}, ignition {car.ignition}: needles at {needle.value}, " +
        $"face {(meter.R.material != null && meter.R.material == meter.OnM ? "lit" : "unlit")}, needles {(needle.mutato.R.material == needle.mutato.OnM ? "lit" : "unlit")}");
    }
