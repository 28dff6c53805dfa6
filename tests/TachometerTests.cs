// The mod's jobs (../shared/JOBS.md), each driven as the example drives it, then the rules they rest on.
using System;
using System.IO;
using System.Linq;
using TLDLoader;
using UnityEngine;
using Xunit;
using Tachometer = MITATEC.MITATEC.Tachometer;

// The game and the mod keep static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Stands for a behaviour of another gauge mod; OtherGaugeModsGiveWayOnATachometer expects a
/// tachometer to disable it and remove it.
/// </summary>
public class FuelGauge : MonoBehaviour { }

public class TachometerTests
    {
    /// <summary>
    /// The ids under 500 that IsTach accepts, in order. Tests pick ids by index up to tachIds[9],
    /// so at least ten are needed; at about one in seven there are around 70.
    /// </summary>
    static readonly int[] tachIds = Enumerable.Range(0, 500).Where(Tachometer.IsTach).ToArray();

    // Sets the game up and loads the mod with the shipped faces, or from a Mods folder holding the named files.
    static MITATEC.MITATEC Load(int seed = 7, string[] files = null)
        {
        mainscript.Load(seed);
        var mod = new MITATEC.MITATEC();
        // Null files means the output folder with the shipped faces; otherwise a fresh temporary
        // folder, so that only the named files exist.
        ModLoader.ModsFolder = files == null ? AppContext.BaseDirectory : Directory.CreateTempSubdirectory().FullName;
        var assets = Directory.CreateDirectory(ModLoader.GetModAssetsFolder(mod)).FullName; // as the loader does
        // Empty files are enough, because the stub LoadTexture only reads the bytes and names the
        // texture after the file.
        foreach (var file in files ?? new string[0]) File.WriteAllBytes(Path.Combine(assets, file), new byte[0]);
        mod.dbLoad();
        return mod;
        }

    static GameObject Saved(int id)
        {
        var compass = GameObject.Instantiate(itemdatabase.d.gww2compass, new Vector3(), new Quaternion());
        // Registers the copy in toSaveStuff under the given id, as a compass read back from a save
        // would be.
        compass.GetComponent<tosaveitemscript>().FStart(id);
        return compass;
        }

    // A catalogue copy of the "Tachometer" item and a frame; returns the compass made last.
    static GameObject Spawn()
        {
        // items.Last() is the catalogue item that dbLoad appends, as the first test checks by its
        // name.
        GameObject.Instantiate(itemdatabase.d.items.Last(), new Vector3(), new Quaternion());
        Engine.RunFrame();
        // New objects are appended to the scene list that FindObjectsOfType walks, so Last is the
        // newest active compass.
        return GameObject.FindObjectsOfType<compassscript>().Last().gameObject;
        }

    static meterscript Meter(GameObject compass) => compass.GetComponent<Tachometer>().meter;

    [Fact]
    public void LoadingTheModTakesTheDdsFilesAndAddsTheCatalogueItem()
        {
        var mod = Load(files: new[] { "a.dds", "B.DDS", "cdds", "d.txt", "e.dds.bak" });
        Assert.Equal("MITATEC", mod.ID);
        Assert.True(mod.UseAssetsFolder && mod.LoadInDB && !mod.LoadInMenu);
        // Names ending in dds in any case, with or without a dot, are taken, so cdds is in and
        // d.txt and e.dds.bak are out; ordinal order puts B.DDS before a.dds.
        Assert.Equal(new[] { "B.DDS", "a.dds", "cdds" }, MITATEC.MITATEC.textures.Select(t => t.name).OrderBy(n => n, StringComparer.Ordinal));
        var item = itemdatabase.d.items.Last();
        Assert.Equal("Tachometer", item.name);
        // The catalogue item sits under an inactive object, and its compass is turned 180 degrees
        // about y with its collider off.
        Assert.False(item.transform.parent.gameObject.activeSelf);
        Assert.Equal(180f, item.GetComponentInChildren<compassscript>(true).transform.localRotation.eulerAngles.y);
        Assert.False(item.GetComponentInChildren<Collider>(true).enabled);
        Assert.Contains(item.GetComponents<MonoBehaviour>(), b => b.GetType().Name == "TachSpawner");
        // A second dbLoad must not add a second Tachometer to the template.
        mod.dbLoad();
        Assert.Single(itemdatabase.d.gww2compass.GetComponents<Tachometer>());
        }

    [Fact]
    public void ACatalogueCopySpawnsOneCompassUnderTheFirstFreeTachIdAndRemovesItself()
        {
        Load();
        Saved(tachIds[0]);
        // tachIds[0], [1] and [2] are held by a live object, a far save entry and a near one, so
        // the first free tach id is tachIds[3].
        savedatascript.d.data.farStuff[tachIds[1]] = "compass";
        savedatascript.d.data.nearStuff[tachIds[2]] = "compass";
        // The template was taken out of the scene, so this frame runs only the saved copy, and
        // exactly one compass is found.
        Engine.RunFrame(); // the template in the item database never runs
        Assert.Single(GameObject.FindObjectsOfType<compassscript>());
        var compass = Spawn();
        Assert.Equal(2, GameObject.FindObjectsOfType<compassscript>().Length);
        Assert.Equal(tachIds[3], compass.GetComponent<tosaveitemscript>().idInSave);
        Assert.DoesNotContain(GameObject.FindObjectsOfType<MonoBehaviour>(), b => b.GetType().Name == "TachSpawner");
        }

    [Fact]
    public void ACompassUnderATachIdGetsATachometerFace()
        {
        Load();
        var compass = Saved(tachIds[0]);
        Engine.RunFrame();
        var meter = Meter(compass);
        // A tach-id compass hides its own renderer and compass script and draws a TachometerFace
        // child instead. Its off material is alpha-blended in render queue 3000, and ON_Material
        // adds emission, using the face texture as the emission map.
        Assert.False(compass.GetComponent<MeshRenderer>().enabled);
        Assert.False(compass.GetComponent<compassscript>().enabled);
        Assert.Same(meter.R, compass.transform.Find("TachometerFace").GetComponent<MeshRenderer>());
        Assert.Same(meter.OffM, meter.R.material);
        Assert.Contains(meter.OffM.mainTexture, MITATEC.MITATEC.textures);
        Assert.Equal(3000, meter.OffM.renderQueue);
        Assert.Contains("_ALPHABLEND_ON", meter.OffM.keywords);
        Assert.DoesNotContain("_EMISSION", meter.OffM.keywords);
        Assert.Equal("ON_Material", meter.OnM.name);
        Assert.Contains("_EMISSION", meter.OnM.keywords);
        Assert.Same(meter.OffM.mainTexture, meter.OnM.values["_EmissionMap"]);
        }

    [Fact]
    public void TheSameWorldAndIdGiveTheSameFaceAndMarksOnEveryLoad()
        {
        string Look()
            {
            // Each call reloads the game with the same seed, so both calls must pick the same face
            // and give the same string: x for each mark with a redline child, - for each mark
            // without one.
            Load(seed: 12345);
            var compass = Saved(tachIds[5]);
            Engine.RunFrame();
            var meter = Meter(compass);
            return meter.OffM.mainTexture.name + string.Concat(meter.szamlapok[0].forgo.szamok.Select(m => m.r.transform.Find("Custom Redline") == null ? '-' : 'x'));
            }
        Assert.Equal(Look(), Look());
        }

    /// <summary>
    /// -90f90fred.dds gives -90 to 90 degrees in red; dial.dds gives -135 to 195 in white, the same
    /// defaults as when there is no face file at all.
    /// </summary>
    [Theory]
    [InlineData("-90f90fred.dds", -90f, 90f, 1f, 0f, 0f)]
    [InlineData("dial.dds", -135f, 195f, 1f, 1f, 1f)]
    [InlineData("10f20fbwr.dds", 10f, 20f, 1f, 1f, 1f)]
    [InlineData("10f20fbr.dds", 10f, 20f, 0f, 0f, 0f)]
    [InlineData("10f20fcyan.dds", 10f, 20f, 0.5f, 0.5f, 0.5f)]
    public void TheFaceFileNameSetsTheNeedleRangeAndColour(string face, float min, float max, float r, float g, float b)
        {
        Load(files: new[] { face });
        var needle = Meter(Spawn()).mutatok[0].mutato;
        var colour = new Color(r, g, b);
        Assert.Equal((min, max, 0f, 10000f), (needle.minAngle, needle.maxAngle, needle.minValue, needle.maxValue));
        Assert.Equal((colour, colour), (needle.OffM.color, needle.OnM.color));
        // Clone shares materials, so a template needle that stays white shows the copy's needle
        // got materials of its own before it was coloured.
        var shared = itemdatabase.d.gww2compass.GetComponent<compassscript>().meter.mutatok[0].mutato;
        Assert.Equal((Color.white, Color.white), (shared.OffM.color, shared.OnM.color));
        }

    [Fact]
    public void EveryMarkIsHiddenAndAboutOneInThreeGetsADimRedBar()
        {
        Load();
        var compasses = tachIds.Take(10).Select(Saved).ToArray();
        Engine.RunFrame();
        var marks = compasses.SelectMany(c => Meter(c).szamlapok[0].forgo.szamok).ToArray();
        Assert.All(marks, m => Assert.False(m.r.enabled));
        var bars = marks.Select(m => m.r.transform.Find("Custom Redline")).Where(t => t != null).ToArray();
        // Ten compasses of twelve marks make 120 marks, so the bars must number 24 to 60, around
        // one in three.
        Assert.InRange(bars.Length, marks.Length / 5, marks.Length / 2);
        // Color.red * 0.5f halves alpha too, giving RGBA(0.5, 0, 0, 0.5).
        Assert.Equal(Color.red * 0.5f, bars[0].GetComponent<MeshRenderer>().material.color);
        }

    [Fact]
    public void AnOrdinaryCompassStaysACompassAndOneWithoutAttachableKeepsNoTachometer()
        {
        Load();
        // The first id under 10 that IsTach rejects.
        var ordinary = Saved(Enumerable.Range(0, 10).First(id => !Tachometer.IsTach(id)));
        var unattached = Saved(tachIds[0]);
        // While inactive it gets no Start in the first frame, and attachablescript is removed at
        // the end of that frame; the second frame then starts it without one.
        unattached.SetActive(false);
        GameObject.Destroy(unattached.GetComponent<attachablescript>());
        Engine.RunFrame();
        unattached.SetActive(true);
        Engine.RunFrame();
        Assert.Null(ordinary.GetComponent<Tachometer>());
        Assert.True(ordinary.GetComponent<compassscript>().enabled && ordinary.GetComponent<MeshRenderer>().enabled);
        Assert.Null(unattached.GetComponent<Tachometer>());
        }

    [Fact]
    public void TheNeedlesReadTheEngineRpmAndLightOnlyWithLampsAndIgnition()
        {
        Load();
        var compass = Spawn();
        var meter = Meter(compass);
        var needle = meter.mutatok[0];
        (needle.value, needle.mutato.R.material) = (1, needle.mutato.OnM);
        Engine.RunFrame(); // no car
        Assert.Equal((0f, needle.mutato.OffM), (needle.value, needle.mutato.R.material));
        var car = new GameObject("car").AddComponent<carscript>();
        compass.transform.SetParent(car.transform);
        (car.lampak, car.ignition) = (1, true);
        Engine.RunFrame(); // no engine
        // With lamps and ignition on, the face and needles light even without an engine, and the
        // needle reads 0.
        Assert.Equal((0f, meter.OnM, needle.mutato.OnM), (needle.value, meter.R.material, needle.mutato.R.material));
        car.Engine = new enginescript { rpm = 3200 };
        // Lamps without ignition, or ignition without lamps, leave both unlit, while the needle
        // still reads the 3200 rpm.
        foreach (var (lamps, ignition) in new[] { (1, false), (0, true) })
            {
            (car.lampak, car.ignition) = (lamps, ignition);
            Engine.RunFrame();
            Assert.Equal((3200f, meter.OffM, needle.mutato.OffM), (needle.value, meter.R.material, needle.mutato.R.material));
            }
        }

    [Fact]
    public void OtherGaugeModsGiveWayOnATachometer()
        {
        Load();
        var compass = Saved(tachIds[0]);
        // Added before the frame in which the compass becomes a tachometer.
        var other = compass.AddComponent<FuelGauge>();
        Engine.RunFrame();
        Assert.False(other.enabled);
        Assert.Null(compass.GetComponent<FuelGauge>());
        Assert.NotNull(compass.GetComponent<Tachometer>());
        }

    [Fact]
    public void IsTachGivesTheSameAnswerForAnIdAndPassesAboutOneIdInSeven()
        {
        var ids = Enumerable.Range(0, 7000).ToArray();
        Assert.Equal(ids.Select(Tachometer.IsTach), ids.Select(Tachometer.IsTach));
        // About one in seven of 7000 ids is 1000, so 800 to 1200 passes.
        Assert.InRange(ids.Count(Tachometer.IsTach), 800, 1200);
        }

    [Fact]
    public void WithNoDdsFileTheFaceIsGivenUpButTheNeedlesStillWork()
        {
        Load(files: new string[0]);
        var meter = Meter(Spawn());
        // With no face file the face material stays null, while the needle takes the defaults:
        // -135 to 195 degrees, up to 10000, in white.
        Assert.Null(meter.R.material);
        var needle = meter.mutatok[0].mutato;
        Assert.Equal((-135f, 195f, 10000f, Color.white), (needle.minAngle, needle.maxAngle, needle.maxValue, needle.OffM.color));
        }
    }
