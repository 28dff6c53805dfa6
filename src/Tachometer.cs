/*
 * Adds a catalogue item that spawns an ordinary compass under a specially chosen save id, and
 * turns every compass with such an id into an engine-speed gauge. dbLoad collects the dds textures
 * into the shared array and puts a Tachometer component on the compass prefab. It then builds an
 * inactive template item that carries a TachSpawner. When a copy of that item starts, TachSpawner
 * looks for a free id that passes IsTach, creates a real compass under that id and removes itself.
 * On each compass, Tachometer.Start uses IsTach to decide whether to rebuild the face, needles and
 * marks from a seeded random source, and Update then feeds them the engine rpm every frame.
 */
using System; // argument out of range exception
using System.Text.RegularExpressions; // matching only numbers from a string in order to parse them
using System.Collections.Generic; // List
using System.Linq; // to throw away certain objects from arrays, converting arrays to or from lists
using System.IO; // reading File names from a folder
using UnityEngine;

namespace MITATEC
    {
    public class MITATEC : TLDLoader.Mod
    {
        public override string ID => "MITATEC";
        public override string Name => "Tachometer Mod";
        public override string Author => "RENBEVIO, M-";
        public override string Version => "2.1";
        public override bool UseAssetsFolder => true;
        public override bool LoadInMenu => false;
        /// <summary>
        /// Filled once in dbLoad before any Tachometer.Start runs; if no dds file is found it stays
        /// empty, indexing it when the face is built throws, and the catch there abandons the face
        /// setup.
        /// </summary>
        public static Texture[] textures;
        public override void dbLoad()
            {
            // Because the component sits on the compass prefab, every compass created from it
            // afterwards carries Tachometer, and the null check keeps a repeated dbLoad from
            // adding a second one.
            if (itemdatabase.d.gww2compass.GetComponent<Tachometer>() == null) itemdatabase.d.gww2compass.AddComponent<Tachometer>();
            List<Texture> textureList = new List<Texture>();
            // The order Directory.GetFiles returns fixes each texture's index, so adding or
            // removing a file changes which face a given seed picks; the test ignores case and
            // matches any name ending in "dds".
            foreach (string file in Directory.GetFiles(TLDLoader.ModLoader.GetModAssetsFolder(this)))
                { if (file.ToLower().EndsWith("dds")) textureList.Add(TLDLoader.LoadAssets.LoadTexture(this, Path.GetFileName(file), false)); }
                 // only dds files are loaded as textures
            textures = textureList.ToArray();

            // the internal class will be a spawner of this child object
            GameObject tachplaceholder = new GameObject("TachPlaceholder");
            tachplaceholder.transform.SetParent(mainscript.M.transform);
            // An inactive parent stops the template and its TachSpawner from running Start; copies
            // instantiated from pfab are roots, so they are active and do run it.
            tachplaceholder.SetActive(false);
            GameObject pfab = new GameObject("Tachometer");
            pfab.transform.SetParent(tachplaceholder.transform, false);
            var compassCopy = GameObject.Instantiate(itemdatabase.d.gww2compass, pfab.transform, false); // copy the compass for the needles
            compassCopy.transform.Rotate(0f, 180f, 0f);                                                  // needles point the wrong way so we rotated them
            pfab.AddComponent<TachSpawner>();                                                            // add the spawner component
            itemdatabase.d.items = itemdatabase.d.items.Append(pfab).ToArray();                          // add the spawned object to the item database
            // Turns off the first collider found on the display compass copy, so the catalogue
            // item can be aimed through.
            pfab.GetComponentInChildren<Collider>(true).enabled = false;                                 // so that we can aim through it without problems
            }
        public override bool LoadInDB => true;
        internal sealed class TachSpawner : MonoBehaviour
            {
            public void Start()
                {
                try
                    {
                    // Tries ids from 0 upward and stops at the first one that passes IsTach and is
                    // absent from toSaveStuff, farStuff and nearStuff; if ids 0 to 5 fail IsTach,
                    // for example, the search goes on to 6 and beyond, and it has no upper bound.
                    int i = 0; for (; !(Tachometer.IsTach(i) && !savedatascript.d.toSaveStuff.ContainsKey(i) && !savedatascript.d.data.farStuff.ContainsKey(i)) 
                                     || savedatascript.d.data.nearStuff.ContainsKey(i);
                                    i++);
                    GameObject item = GameObject.Instantiate(itemdatabase.d.gww2compass, transform.position, transform.rotation);
                    // Hands the chosen id to FStart; Tachometer.Start on the new compass later
                    // runs the same IsTach test on idInSave.
                    item.GetComponent<tosaveitemscript>().FStart(i);
                    mainscript.M.PostSpawn(item);
                    }
                catch { }
                // Runs whether or not the spawn succeeded; Destroy takes effect at the end of the
                // frame, so SetActive(false) hides the object right away.
                GameObject.Destroy(this.gameObject); gameObject.SetActive(false);
                }
            }
        [DisallowMultipleComponent]
        public class Tachometer : MonoBehaviour
            {
            public meterscript meter;
            public attachablescript attach;
            public void Start()
                {
                if (TryGetComponent<tosaveitemscript>(out tosaveitemscript saveItem))
                    {
                    // idInSave must be set before it seeds the random source and the IsTach test,
                    // so an item that has not started yet is started here first.
                    if (!saveItem.started) saveItem.FStart();
                    // Mixing the id with the world seed gives the same face and the same redline
                    // pattern on every load of the same world, but only while the texture list and
                    // the order of random.Next calls stay the same: one draw picks the face, then one
                    // draw is made per mark.
                    System.Random random = new System.Random(saveItem.idInSave * 987 * mainscript.M.seed);
                    if (IsTach(saveItem.idInSave))
                        {
                        // Runs before the face is built, so other gauge components on this object
                        // are gone before this one takes the meter over.
                        RemoveAllModClasses();
                        gameObject.GetComponentInChildren<MeshRenderer>().enabled = false;
                        var compass = gameObject.GetComponent<compassscript>();
                        // The compass script is disabled so it stops driving the meter, while its
                        // meter object, needles and dials are reused.
                        meter = compass.meter; compass.enabled = false;
                        try
                            {
                            GameObject meterface = new GameObject("TachometerFace");
                            meterface.transform.SetParent(gameObject.transform, false);
                            // The tiny z scale flattens the borrowed gerror mesh into a plate, and
                            // the -0.008 offset puts it in front of the hidden compass face.
                            meterface.transform.localScale = new Vector3(-0.075f, 0.075f, 0.000001f);
                            meterface.transform.localPosition = new Vector3(0, 0f, -0.008f);
                            meterface.AddComponent<MeshFilter>().mesh = itemdatabase.d.gerror.GetComponentInChildren<MeshFilter>().mesh;
                            meter.R = meterface.AddComponent<MeshRenderer>();
                            meter.OffM = new Material(Shader.Find("Standard"));
                            meter.OffM.mainTexture = textures[random.Next(0, textures.Length)];
                            // Setting _Mode alone does not change Standard shader keywords, so the
                            // blend, ZWrite and keyword settings below switch the material into
                            // alpha blending by hand, and the Transparent queue draws it with
                            // transparent objects.
                            meter.OffM.SetFloat("_Mode", 2);
                            meter.OffM.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                            meter.OffM.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                            meter.OffM.SetInt("_ZWrite", 0);
                            meter.OffM.EnableKeyword("_ALPHATEST_ON");
                            meter.OffM.EnableKeyword("_ALPHABLEND_ON");
                            meter.OffM.EnableKeyword("_ALPHAPREMULTIPLY_ON");
                            meter.OffM.SetFloat("_SpecularHighlights", 0f);
                            meter.OffM.EnableKeyword("_SPECULARHIGHLIGHTS_OFF");
                            meter.OffM.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent;
                            // The lit material is a copy of the unlit one whose emission uses the
                            // same texture, so the face glows with its own image at 0.8 grey.
                            meter.OnM = new Material(meter.OffM);
                            meter.OnM.EnableKeyword("_EMISSION");
                            meter.OnM.SetTexture("_EmissionMap", meter.OnM.mainTexture);
                            meter.OnM.SetColor("_EmissionColor", new Color(0.8f, 0.8f, 0.8f));
                            meter.OnM.name = "ON_Material";
                            meter.R.material = meter.OffM;
                            meter.R.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
                            }
                        catch (Exception e) { Debug.Log(e.ToString()); }
                        attach = GetComponent<attachablescript>();
                        float minangle = -135;
                        float maxangle = 195;
                        Color needleColor = Color.white;
                        try
                            {
                            // read number values from names of textures
                            // the name is split by the f character into minangle, maxangle and needle color
                            string[] separated = Path.GetFileNameWithoutExtension(meter.R.material.mainTexture.name).Split(new char[] { 'f' }, StringSplitOptions.RemoveEmptyEntries);
                            if (separated.Length != 0)
                                {
                                if (separated[0] != null)
                                    {
                                    // keep only digits and the minus sign
                                    separated[0] = Regex.Replace(separated[0], "[^0-9-]+", "");
                                    if (float.TryParse(separated[0], out float angle)) minangle = angle;
                                    }
                                if (separated.Length > 1)
                                    {
                                    if (separated[1] != null)
                                        {
                                        separated[1] = Regex.Replace(separated[1], "[^0-9-]+", "");
                                        if (float.TryParse(separated[1], out float angle)) maxangle = angle;
                                        }
                                    }
                                if (separated.Length > 2)
                                    {
                                    if (separated[2] != null)
                                        {
                                        string colorName = separated[2].ToLower();
                                        // The letters are tested in the order w, b, r, so the
                                        // first match wins, and grey is used when none of them
                                        // appears.
                                        needleColor = colorName.Contains("w") ? Color.white : colorName.Contains("b") ? Color.black : colorName.Contains("r") ? Color.red : Color.grey;
                                        }
                                    }
                                }
                            }
                        catch { }
                        // Each needle is driven over the 0 to 10000 range between the parsed
                        // angles, and its materials are copied before recolouring so the shared
                        // compass needle materials stay unchanged.
                        foreach (var m in meter.mutatok) // modify the needle materials inside meter object
                            {
                            m.mutato.minAngle = minangle; m.mutato.maxAngle = maxangle;
                            m.mutato.maxValue = 10000; m.mutato.minValue = 0;
                            m.mutato.OffM = new Material(m.mutato.OffM);
                            m.mutato.OffM.color = needleColor;
                            m.mutato.OnM = new Material(m.mutato.OnM);
                            m.mutato.OnM.color = needleColor;
                            // The lit needle glows at 45% of its own colour.
                            m.mutato.OnM.SetColor("_EmissionColor", new Color(needleColor.r * 0.45f, needleColor.g * 0.45f, needleColor.b * 0.45f));
                            m.mutato.R.material = m.mutato.OffM;
                            m.mutato.inv = false;
                            m.mutato.inputValueOffset = 0;
                            m.tipus = "tachgauge";
                            m.mutato.lerpAngle = false;
                            }
                        foreach (var m in meter.szamlapok) // modify the redline panel inside meter object
                            {
                            if (m.forgo != null)
                                {
                                var szs = m.forgo.szamok;
                                for (int i = 0; i < szs.Length; i++)
                                    {
                                    // Every original mark is hidden; random.Next(0, 3) returns 0, 1 or
                                    // 2, so about one mark in three gets a dim red bar, which is
                                    // parented to the mark's transform and still shows because
                                    // only the mark's renderer is disabled.
                                    szs[i].r.transform.localScale = Vector3.one;
                                    szs[i].r.enabled = false;
                                    if (random.Next(0, 3) == 1)
                                        {
                                        GameObject customredline = new GameObject("Custom Redline");
                                        customredline.transform.SetParent(szs[i].r.transform,false);
                                        customredline.transform.localScale = new Vector3(-0.035f, 0.0001f, -0.2f);
                                        customredline.transform.localPosition = new Vector3(0,0.0005f,0.03f);
                                        customredline.AddComponent<MeshFilter>().mesh = itemdatabase.d.ggold.GetComponentInChildren<MeshFilter>().mesh;
                                        customredline.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Unlit/Color")) { color = Color.red * 0.5f };
                                        }
                                    else // otherwise hide the usable child object
                                        gameObject.GetComponentInChildren<usablescript>(true).gameObject.SetActive(false);
                                    }
                                }
                            }
                        // A gauge keeps the component only when it has an attachablescript; all
                        // other cases fall through and remove it, so Update never runs for them.
                        if (attach != null) return;
                        }
                    }
                enabled = false; Destroy(this);
                }
            /// <summary>
            /// With no carscript above this object, the needles read 0 with unlit materials and the
            /// face keeps whatever material it had; everything is lit only when lampak is nonzero
            /// and the ignition is on.
            /// </summary>
            public void Update()
                {
                if (meter == null) return;
                var car = GetComponentInParent<carscript>();
                float rpm = 0;
                if (car != null)
                    {
                    if (car.Engine != null) rpm = car.Engine.rpm;
                    meter.R.material = car.lampak == 0 || !car.ignition ? meter.OffM : meter.OnM;
                    }
                foreach (var m in meter.mutatok)
                    {
                    m.value = rpm;
                    Material material = m.mutato.OffM;
                    if (car != null && car.lampak != 0 && car.ignition) material = m.mutato.OnM;
                    m.mutato.R.material = material;
                    }
                }
            /// <summary>
            /// Removes every other MonoBehaviour whose lower-case type name contains one of the
            /// listed substrings; this component is skipped explicitly because its own name
            /// contains "tacho", and if any step throws, this component removes itself instead.
            /// </summary>
            public void RemoveAllModClasses()
                {
                try
                    {
                    foreach (var component in gameObject.GetComponents<MonoBehaviour>())
                        {
                        if (component != this)
                            {
                            string typeName = component.GetType().Name.ToLower();
                            if (typeName.Contains("renbevio") || typeName.Contains("tacho") || typeName.Contains("kelvaro") ||
                                typeName.Contains("temp") || typeName.Contains("guage") || typeName.Contains("fuel") || typeName.Contains("gauge")
                                || typeName.Contains("distance"))
                                {
                                component.enabled = false;
                                Destroy(component);
                                transform.Find("TachometerFace")?.gameObject.SetActive(false);
                                }
                            }
                        }
                    }
                catch
                    {
                    enabled = false;
                    Destroy(this);
                    }
                }
            /// <summary>
            /// The result depends only on the id, and Next(7) returns 0 to 6, so only ids whose
            /// first draw is 6 count, which is roughly one id in seven.
            /// </summary>
            public static bool IsTach(int id) => new System.Random(id).Next(7) == 6;
            }
        }
    }
