using UnityEngine;
using UnityEngine.Advertisements;

/// <summary>
/// The game state that outlives a scene, and the helpers every script uses.
/// </summary>
public static class ValberixGames
{
    public static int currentlevel, currentwave, money, lives, diamonds, towerid;
    public static bool placingtower;
    public static bool firsttime = true;
    public static int highestlevelcompleted = -1;
    public static int extradamage;
    public static float extradamagedelta = 1;
    public static string scenetoload;

    public static void InitLevel()
    {
        money = 30;
        lives = 10;
        currentwave = 0;
        placingtower = false;
    }

    // Only diamonds, the highest level completed and the first-run flag are kept between runs.
    public static void Save()
    {
        PlayerPrefs.SetInt("diamonds", diamonds);
        PlayerPrefs.SetInt("highestlevelcompleted", highestlevelcompleted);
        PlayerPrefs.SetInt("firsttime", firsttime ? 1 : 0);
        PlayerPrefs.Save();
    }

    public static void Load()
    {
        diamonds = PlayerPrefs.GetInt("diamonds", 0);
        highestlevelcompleted = PlayerPrefs.GetInt("highestlevelcompleted", -1);
        firsttime = PlayerPrefs.GetInt("firsttime", 1) == 1;
    }

    public static void ShowAd()
    {
        Advertisement.Show();
    }

    /// <summary>
    /// GameObject.Find only sees active objects. This finds a scene object by name, active or not.
    /// </summary>
    public static GameObject FindInActiveObjectByName(string name)
    {
        foreach (GameObject go in Object.FindObjectsOfType<GameObject>(true))
        {
            if (go.name == name)
            {
                return go;
            }
        }
        return null;
    }

    public static Transform FindDeepChild(Transform parent, string name)
    {
        foreach (Transform child in parent)
        {
            if (child.name == name)
            {
                return child;
            }
            Transform found = FindDeepChild(child, name);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }
}
