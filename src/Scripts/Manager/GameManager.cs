/*
 * Holds game-wide constants and static helpers: the resource root path, the unlock event names,
 * the purchase identifiers, key parsing, random sound playback and a self-destroying unlock
 * particle. The unlock checks combine purchases reported by PluginManager with a per-id timestamp
 * that SaveById writes to PlayerPrefs, so GetLockedById returns true for an id during the 24 hours
 * after it was saved. A PlayerPrefs counter under enter_food counts visits and can be read or
 * reset.
 */
using UnityEngine;
using System;

public class GameManager
{
    public static GameManager Instance = new GameManager();

    public const string ROOT_PATH = "CCATS1072/";

    public const string EVENT_UNLOCK_DECORA = "unlock_decora";
    public const string EVENT_UNLOCK_FOODS = "unlock_foods";

    public static string sku_full_version = "full_version";
    public static string sku_no_ads = "no_ads";
    public static string sku_all_foods = "all_foods";
    public static string sku_all_decora = "all_decora";

    private GameManager() { }

    /// <summary>
    /// Returns the text after the last underscore, such as "level_12" giving "12", or else only the
    /// final character, such as "food3" giving "3"; an empty key makes Substring throw.
    /// </summary>
    public static string GetIndexByString(string key)
    {
        if (key.IndexOf("_") > -1)
        {
            return key.Substring(key.LastIndexOf("_")+1);
        }
        else
        {
            return key.Substring(key.Length - 1);
        }
    }

    public static void PlayRandomSound(params string[] sounds) { PlayRandomSound(sounds, 0); }
    public static void PlayRandomSound(string[] sounds,float delay=0)
    {
        if (sounds != null && sounds.Length > 0)
        {
            // Random.Range with int bounds excludes the upper bound, so any index from 0 to
            // Length-1 can be picked.
            AudioManager.Instance.PlaySoundEffect(sounds[UnityEngine.Random.Range(0, sounds.Length)],delay:delay);
        }
    } 

    public static void ShowUnlockParticle(Transform parentNode,float scale =1)
    {
        Transform particle = null;
        float orginalScale = 1;

        // A parent with a RectTransform gets the UGUI prefab, and any other parent gets the Sprite
        // prefab.
        if (parentNode.GetComponent<RectTransform>())
        {
            Transform tempObj = Resources.Load<Transform>(ROOT_PATH + "UnlockParticle_UGUI");
            particle = UnityEngine.Object.Instantiate(tempObj);
            orginalScale = tempObj.localScale.x;
        }
        else
        {
            Transform tempObj = Resources.Load<Transform>(ROOT_PATH + "UnlockParticle_Sprite");
            particle = UnityEngine.Object.Instantiate(tempObj);
            orginalScale = tempObj.localScale.x;
        }

        particle.SetParent(parentNode);
        particle.localPosition = Vector3.zero;
        // The requested scale multiplies the prefab's own x scale, so a prefab at 0.5 with scale 2
        // ends at 1 on every axis.
        particle.localScale = Vector3.one*scale* orginalScale;

        UnityEngine.Object.Destroy(particle.gameObject, 2.5f);
    }

    #region 各种解锁

    /// <summary>
    /// True when the full-version purchase exists, or when all three of the foods, decora and
    /// no-ads purchases exist.
    /// </summary>
    public static bool GetUnlockFullVersion()
    {
        if (PluginManager.Instance.IsPurchased(sku_full_version))
        {
            return true;
        }
        else if (PluginManager.Instance.IsPurchased(sku_all_foods)
            && PluginManager.Instance.IsPurchased(sku_all_decora)
            && PluginManager.Instance.IsPurchased(sku_no_ads))
        {
            return true;
        }
        return false;
    }

    public static bool GetUnlockAllFoods()
    {
        return PluginManager.Instance.IsPurchased(sku_all_foods);
    }

    public static bool GetUnlockAllDecora()
    {
        return PluginManager.Instance.IsPurchased(sku_all_decora);
    }

    public static bool GetUnlockAds()
    {
        return PluginManager.Instance.IsPurchased(sku_no_ads);
    }

    /// <summary>
    /// Returns true for an empty id, LockType.None, a covering purchase, or a timestamp saved under
    /// the id less than 24 hours ago, and false otherwise.
    /// </summary>
    public static bool GetLockedById(LockType type, string id)
    {
        if (string.IsNullOrEmpty(id)) return true;
        if (type == LockType.None) return true;

        if (GetUnlockFullVersion()) return true;

        if (type == LockType.Foods)
        {
            if (GetUnlockAllFoods()) return true;
        }
        else if (type == LockType.Decora)
        {
            if (GetUnlockAllDecora()) return true;
        }
        
        if (PlayerPrefs.HasKey(id))
        {
            // A stored value that is not a number makes long.Parse throw.
            long start = long.Parse(PlayerPrefs.GetString(id));
            long end = DateTime.Now.Ticks;
            // Ticks are 100-nanosecond units, so multiplying by 1e-7 gives seconds: 36,000,000,000
            // ticks is 3600 seconds, or 1 hour.
            float hours = (end - start) * 1e-7f / 3600;
            if (hours < 24)
            {
                return true;
            }
        }

        return false;
    }

    public static void SaveById(string id)
    {
        if (!string.IsNullOrEmpty(id))
        {
            // Saving again overwrites the timestamp, restarting the 24-hour window that
            // GetLockedById checks.
            PlayerPrefs.SetString(id, DateTime.Now.Ticks.ToString());
            PlayerPrefs.Save();
        }
    }
    #endregion

    #region   评价记录
    public static void EnterFoodRecord()
    {
        int record_c = PlayerPrefs.GetInt("enter_food", 0);
        PlayerPrefs.SetInt("enter_food", (record_c + 1));
        PlayerPrefs.Save();
    }

    public static void ResetFoodRecord()
    {
        PlayerPrefs.SetInt("enter_food", 0);
        PlayerPrefs.Save();
    }

    public static int GetFoodRecord()
    {
        return PlayerPrefs.GetInt("enter_food", 0);
    }
    #endregion
}
