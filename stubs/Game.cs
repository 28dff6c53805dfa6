/*
 * Stand-ins for the game's own classes, which no registry serves: the members that the mod and the
 * example call, and mainscript.Load, which sets the game up as it stands once the item database has
 * loaded.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class mainscript : MonoBehaviour
    {
    public static mainscript M;
    public int seed;
    public void PostSpawn(GameObject item) => Debug.Log("spawned " + item.name);
    /// <summary>
    /// Empties the scene and sets up a world with the given seed: the save data, and the item
    /// database with its prefabs held, as assets, outside the scene, so that they never run.
    /// </summary>
    public static void Load(int seed)
        {
        Engine.Reset();
        M = new GameObject("mainscript").AddComponent<mainscript>();
        M.seed = seed;
        savedatascript.d = new savedatascript();
        var holder = new GameObject("prefabs").transform;
        var compass = Part("gww2compass", holder);
        Drawn(compass); // the compass face
        compass.AddComponent<Collider>();
        compass.AddComponent<tosaveitemscript>();
        compass.AddComponent<attachablescript>();
        var meter = Part("meter", compass.transform).AddComponent<meterscript>();
        compass.AddComponent<compassscript>().meter = meter;
        var needle = Drawn(Part("needle", meter.transform));
        meter.mutatok = new[] { new meterscript.needle { mutato = new meterscript.pointer { R = needle, OffM = needle.material, OnM = new Material(needle.material) } } };
        var marks = Enumerable.Range(0, 12).Select(i => new meterscript.mark { r = Drawn(Part("mark" + i, meter.transform)) });
        meter.szamlapok = new[] { new meterscript.dial { forgo = new meterscript.marks { szamok = marks.ToArray() } } };
        Part("use", compass.transform).AddComponent<usablescript>();
        itemdatabase.d = new itemdatabase { gww2compass = compass, gerror = Part("gerror", holder), ggold = Part("ggold", holder) };
        itemdatabase.d.items = new[] { compass, itemdatabase.d.gerror, itemdatabase.d.ggold };
        Engine.Forget(holder);
        }
    static GameObject Part(string name, Transform parent)
        {
        var part = new GameObject(name);
        part.transform.SetParent(parent, false);
        part.AddComponent<MeshFilter>().mesh = new Mesh();
        return part;
        }
    static MeshRenderer Drawn(GameObject part)
        {
        var renderer = part.AddComponent<MeshRenderer>();
        renderer.material = new Material(Shader.Find("Standard"));
        return renderer;
        }
    }

public class itemdatabase
    {
    public static itemdatabase d;
    public GameObject gww2compass, gerror, ggold;
    public GameObject[] items;
    }

public class savedatascript
    {
    public static savedatascript d;
    public Dictionary<int, tosaveitemscript> toSaveStuff = new Dictionary<int, tosaveitemscript>();
    public savedata data = new savedata();
    }

/// <summary>The saved items that are not loaded as objects, by id.</summary>
public class savedata
    {
    public Dictionary<int, string> farStuff = new Dictionary<int, string>(), nearStuff = new Dictionary<int, string>();
    }

public class tosaveitemscript : MonoBehaviour
    {
    public bool started;
    public int idInSave;
    public void FStart(int id)
        {
        idInSave = id;
        started = true;
        savedatascript.d.toSaveStuff[id] = this;
        }
    /// <summary>Takes the lowest id that no saved item holds.</summary>
    public void FStart()
        {
        int id = 0;
        while (savedatascript.d.toSaveStuff.ContainsKey(id)) id++;
        FStart(id);
        }
    }

public class compassscript : MonoBehaviour
    {
    public meterscript meter;
    }

public class meterscript : MonoBehaviour
    {
    public Renderer R;
    public Material OffM, OnM;
    public needle[] mutatok;
    public dial[] szamlapok;
    public class needle
        {
        public pointer mutato;
        public string tipus;
        public float value;
        }
    public class pointer
        {
        public float minAngle, maxAngle, minValue, maxValue, inputValueOffset;
        public bool inv, lerpAngle;
        public Material OffM, OnM;
        public Renderer R;
        }
    public class dial
        {
        public marks forgo;
        }
    public class marks
        {
        public mark[] szamok;
        }
    public class mark
        {
        public Renderer r;
        }
    }

public class attachablescript : MonoBehaviour { }

public class usablescript : MonoBehaviour { }

public class carscript : MonoBehaviour
    {
    public enginescript Engine;
    public int lampak;
    public bool ignition;
    }

public class enginescript
    {
    public float rpm;
    }
