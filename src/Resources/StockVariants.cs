using System;
using System.IO;
using UnityEngine;

/// <summary>
/// The stock variants that the game's Resources hold as text assets under "Variants/" + chassis + "/" + name
/// (MainUI.MechLab.ReadChassisVariants): the JSON files of src/Resources/Variants, copied beside the game.
/// </summary>
public static class StockVariants
{
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void Register()
    {
        string dir = Path.Combine(AppContext.BaseDirectory, "Variants");
        foreach (string file in Directory.GetFiles(dir, "*.json", SearchOption.AllDirectories))
        {
            string path = Path.GetRelativePath(AppContext.BaseDirectory, file).Replace('\\', '/');
            Resources.Register(path.Substring(0, path.Length - ".json".Length), new TextAsset(File.ReadAllText(file)));
        }
    }
}
