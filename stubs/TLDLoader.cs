/*
 * Stand-in for the game's mod loader (namespace TLDLoader), which no registry serves: the base class
 * that a mod derives from, its assets folder and its texture loading. The example does the loader's
 * loading of the mods.
 */
using System;
using System.IO;
using UnityEngine;

namespace TLDLoader
    {
    public abstract class Mod
        {
        public abstract string ID { get; }
        public abstract string Name { get; }
        public abstract string Author { get; }
        public abstract string Version { get; }
        public virtual bool UseAssetsFolder => false;
        public virtual bool LoadInMenu => false;
        public virtual bool LoadInDB => false;
        public virtual void dbLoad() { }
        }

    public static class ModLoader
        {
        /// <summary>The Mods folder: by default the folder the program runs from.</summary>
        public static string ModsFolder = AppContext.BaseDirectory;
        public static string GetModAssetsFolder(Mod mod) => Path.Combine(ModsFolder, "Assets", mod.ID);
        }

    public static class LoadAssets
        {
        /// <summary>Reads the file from the mod's assets folder; a missing file throws.</summary>
        public static Texture LoadTexture(Mod mod, string fileName, bool option)
            {
            File.ReadAllBytes(Path.Combine(ModLoader.GetModAssetsFolder(mod), fileName));
            return new Texture { name = fileName };
            }
        }
    }
