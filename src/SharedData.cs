/*
 * Static store of session and configuration data shared across the game: game configs and statuses
 * by theme id, the level list and the player's previous, current and next level, free-spin
 * portions per theme, resource URL parts, ads settings and session fields. The Set and Save
 * methods only replace references, so the matching getters return null or throw until those have
 * been called. A few helpers derive values from this state: NewTheme, GetPackUrl,
 * GetWinSpecialsPrizes and GetDefaultBet.
 */
using Assets.Scripts.Components.BarSpinning;
using Assets.Scripts.Components.Skin;
using Assets.Scripts.Network.Protocol;
using Assets.Scripts.Network.Protocol.IAPs;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static class SharedData
{
    public enum ResourceType
    {
        AssetBundles,
        Images
    }

    public enum ResourceFor
    {
        lobby,
        theme,
        minigame,
        popups
    }

    public const string BuildVersion = "20180326 1155";
    public const string GameServer = "stage07";

    public const bool RCBuild = true;

    public static Version ClientVersion = new Version(1, 8, 602);

    private static Dictionary<string, GameConfig> _gamesConfig;
    private static Dictionary<string, GameStatus> _gamesStatuses;
    private static List<LevelConfig> _levelsConfig;
    private static string _resourcesUrl;
    public static List<ThemeIconsData.ThemeIconData> ThemeIcons;
    public static List<ThemeIconsData.ThemeState> ThemeStates;
    public static string IconsUrl;
    private static string _variation;
    private static RuntimePlatform _usedPlatform;
    public static AdsData AdsConfiguration;
    public static string FBUserId;

    private static LevelConfig _playerLevel;
    private static LevelConfig _playerNextLevel;
    private static LevelConfig _playerPrevLevel;
    public static LevelConfig PlayerLevel { get { return _playerLevel; } }
    public static LevelConfig PlayerNextLevel { get { return _playerNextLevel; } }
    public static LevelConfig PlayerPrevLevel { get { return _playerPrevLevel; } }
    public static bool MusicAndSoundEnable;

    private static Dictionary<string, List<FreeSpinPortion>> _freeSpinsData;

    public static string NewTheme
    {
        get
        {

            // Returns the first theme, in dictionary order, whose nonzero rangeLevel equals the
            // player level's index in the level list. Every config key needs a status entry, and a
            // player level missing from the list gives index -1, so nothing matches.
            foreach (var theme in _gamesConfig.Keys)
            {
                if (_gamesStatuses[theme].rangeLevel == 0) continue;
                if (_gamesStatuses[theme].rangeLevel == _levelsConfig.IndexOf(PlayerLevel))
                {
                    return theme;
                }
            }
            return string.Empty;
        }
    }



    public static string ThemeId;
    public static string UserName;
    public static string SessionId;
    private static bool _showAds;
    public static Animator LastLockedAnimator;
    public static bool GoNewTheme;
    public static float StartBalance;
    public static float CoinsInGift;

    public static Dictionary<string, string> UITexts;

    public static bool ShowAds
    {
        get { return _showAds; }
    }


    public static StripsInfo Strips { get; set; }
    public static BonusGameProgress CollectBonusGame { get; set; }
    public static float LastUsedBet { get; set; }
    public static Tips Tips { get; set; }
    public static List<BonusTiming> PeriodicBonuses { get; set; }
    public static TextData[] SpinOMeterText { get; set; }

    // game configs

    public static GameConfig GetGameData(string id)
    {
        if (string.IsNullOrEmpty(id))
        {
            Debug.LogError("GetGameData for empty theme id!");
            return null;
        }
        // An unknown id throws KeyNotFoundException from the indexer, unlike an empty id, which is
        // logged and returns null.
        return _gamesConfig[id];
    }

    public static Dictionary<string, GameConfig> GetGamesData()
    {
        return _gamesConfig;
    }

    public static List<LevelConfig> GetLevels()
    {
        return _levelsConfig;
    }

    public static LevelConfig GetLevelByName(string levelName)
    {
        // Matches on exact name; Find returns null when no level has it.
        return _levelsConfig.Find(l => { return l.name.Equals(levelName); });
    }

    public static void SetGamesConfig(Dictionary<string, GameConfig> gamesConfig)
    {
        _gamesConfig = gamesConfig;
    }

    public static void SetLevelsConfig(List<LevelConfig> levelsConfig)
    {
        _levelsConfig = levelsConfig;
    }

    public static void SetPlayerLevel(LevelConfig currentLevel, LevelConfig nextLevel)
    {
        // The previous level is kept only once a level was set before: setting A then B leaves A
        // as previous, while the first call leaves it null.
        if (_playerLevel != null) _playerPrevLevel = _playerLevel;
        _playerLevel = currentLevel;
        _playerNextLevel = nextLevel;
    }

    public static void SetResourcesUrl(string url, RuntimePlatform platform)
    {
        _usedPlatform = platform;
        // Truecolor is the default, and ETC2 is checked last, so it wins when both compressed
        // formats are supported.
        _variation = "Truecolor";
        _resourcesUrl = url;
        if (SystemInfo.SupportsTextureFormat(TextureFormat.PVRTC_RGBA4))
        {
            _variation = "PVRTC";
        }

        if (SystemInfo.SupportsTextureFormat(TextureFormat.ETC2_RGBA8))
        {
            _variation = "ETC2RGBA";
        }

    }

    public static string GetPackUrl(string packName, ResourceFor @for, ResourceType resourceType = ResourceType.AssetBundles)
    {
        string variation = string.Format("{0}.{1}", _variation, @for);
        // For example, url "u", pack "p", theme and the defaults on Android with ETC2 give
        // "u/AssetBundles/Android/ETC2RGBA.theme/p".
        return string.Format("{0}/{1}/{2}/{3}/{4}", _resourcesUrl, resourceType, _usedPlatform, variation, packName);
    }

    public static void SetGamesStatuses(Dictionary<string, GameStatus> gamesSatuses)
    {
        _gamesStatuses = gamesSatuses;
    }

    public static Dictionary<string, GameStatus> GetGamesStatuses()
    {
        return _gamesStatuses;
    }

    public static List<SpinResult.Prize> GetWinSpecialsPrizes(string themeId, string specialName, int symbolsCount)
    {
        // When the theme's bonus game has a reason, its multipliers become the prizes and
        // specialName and symbolsCount are ignored.
        if (GetGameData(themeId).bonusGame.reason != null)
        {
            var prizes = new List<SpinResult.Prize>();
            var multipliers = GetGameData(themeId).bonusGame.reason.multipliers;
            for (var i = 0; i < multipliers.Count; i++)
            {
                var prize = new SpinResult.Prize();
                prize.weight = multipliers[i].weight;
                // The cast to int drops any fractional part of the multiplier.
                prize.win_mult = (int) multipliers[i].multiplier;
                prizes.Add(prize);
            }
            return prizes;
        }

        var winSpecialsList = GetGameData(themeId).winSpecials;
        if (winSpecialsList == null || winSpecialsList.Count == 0)
        {
            Debug.LogError("GetWinSpecialsPrizes win_specials for " + themeId + " not found");
            return null;
        }
        // Find returns null when no special matches, which leaves no prizes.
        var specialPrizes = winSpecialsList.Find(ws => { return ws.symbolType.Equals(specialName); })?.prizes;
        if (specialPrizes == null || specialPrizes.Count == 0)
        {
            Debug.LogError("GetWinSpecialsPrizes prizes for " + themeId + " and special " + specialName + " not found");
            return null;
        }
        // Only an entry whose count equals symbolsCount exactly is used; there is no nearest
        // match.
        var countPrize = specialPrizes.Find(p => { return p.count == symbolsCount; });
        if (countPrize == null)
        {
            Debug.LogError("GetWinSpecialsPrizes prize for " + themeId + " and special " + specialName +
                " and symbolsCount " + symbolsCount + " not found!");
            // The counts that do exist are logged to show why the lookup failed.
            foreach (var winSpecialPrize in specialPrizes)
            {
                Debug.Log("winSpecialPrize " + winSpecialPrize.count + " = " + winSpecialPrize.values);
            }
            return null;
        }
        return countPrize.values;
    }

    public static void SaveFreeSpins(Dictionary<string, List<FreeSpinPortion>> freeSpinsData)
    {
        _freeSpinsData = freeSpinsData;
    }

    public static List<FreeSpinPortion> GetFreeSpins(string themeId)
    {
        // SaveFreeSpins must have run first, since the dictionary is used directly.
        if (!_freeSpinsData.ContainsKey(themeId))
        {
            return null;
        }
        return _freeSpinsData[themeId];
    }

    public static void UpdateFreeSpins(string themeId, List<FreeSpinPortion> freeSpinsData)
    {
        // Unknown themes are ignored, not added.
        if (!_freeSpinsData.ContainsKey(themeId)) return;
        _freeSpinsData[themeId] = freeSpinsData;
    }

    public static void UpdateFreeSpinsPortionCount(string themeId, FreeSpinPortion freeSpinsData)
    {
        if (!_freeSpinsData.ContainsKey(themeId)) return;
        // The portion with the same id is removed and the new one added only if its value is not
        // null, so a null value deletes the portion. A replaced portion moves to the end of the
        // list.
        var portion = _freeSpinsData[themeId].Find(fs => { return fs.id.Equals(freeSpinsData.id); });
        _freeSpinsData[themeId].Remove(portion);
        if (freeSpinsData.value != null) _freeSpinsData[themeId].Add(freeSpinsData);
    }

    public static float GetDefaultBet()
    {
        // The level is looked up again by PlayerLevel's name, and its bet at defaultBetIndex is
        // returned.
        LevelConfig lastLevel = GetLevelByName(PlayerLevel.name);
        return lastLevel.bets[lastLevel.defaultBetIndex];
    }

    public static void SetShowAds(bool showAds)
    {
        _showAds = showAds;
    }
}
