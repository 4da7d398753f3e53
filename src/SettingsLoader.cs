/*
 * Reads startup options from an XML document named Settings.ini in the streaming assets folder and
 * writes them into GlobalSettingsInfo.singleton and the level descriptor list. LoadSettings runs
 * automatically once play starts and walks three sections in turn: Demo, Levels and Misc.
 * LoadNodeHierarchy fetches each section as a flat list of child nodes. Values are matched by node
 * name and by exact, case-sensitive text, so anything else falls to a default or leaves the field
 * unchanged. InitSoundSettings reads the Sound section of the same file and must be called by
 * other code. When the file is missing, fixed defaults are applied instead.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Collections.Generic;
using System.IO;
using Magic.Visual;
using UnityEngine;
using Magic.Helpers;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SettingsLoader : MonoBehaviour
{
    public const string filePath = "Settings.ini";


    /// <summary>
    /// Joins the streaming assets folder and the file name with the platform's directory separator.
    /// </summary>
    private static string GetFilePath()
    {
        return Application.streamingAssetsPath + System.IO.Path.DirectorySeparatorChar + filePath;
    }

    /// <summary>
    /// Unity calls this once at startup, and the isPlaying check stops it from doing anything
    /// outside play mode.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    public static void LoadSettings()
    {
        if (!Application.isPlaying)
            return;

        MagicDebug.DebugLog("Loading settings...");

        // Set first so that Coroutine is the loading mode when the Misc section has no Loading
        // node.
        GlobalSettingsInfo.singleton.parallelLoading = LoadingType.Coroutine;

        string filePathName = GetFilePath();
        if (File.Exists(filePathName))
        {
            MagicDebug.DebugLog("Loading settings from ini file : " + filePathName);

            XmlDocument xDoc = new XmlDocument();
            // With no resolver, external DTDs or entities referenced by the file are not fetched.
            // Load throws on malformed XML, and nothing here catches the exception.
            xDoc.XmlResolver = null;
            xDoc.Load(filePathName);

            // Demo, Levels and Misc must all exist under Settings, because LoadNodeHierarchy
            // dereferences the selected node and throws when a path matches nothing.
            List<XmlNode> demoNodes = LoadNodeHierarchy(xDoc, "Settings/Demo");

            foreach (XmlNode node in demoNodes)
            {
                if (node.Name == "Enabled")
                {
                    // Besides setting the flag, this replaces demoFirstLevel with an empty list.
                    // StartLevel nodes placed before Enabled in the file are therefore discarded,
                    // so Enabled must come first.
                    GlobalSettingsInfo.singleton.demoMode = (node.InnerText == "true");
                    GlobalSettingsInfo.singleton.demoFirstLevel = new List<LevelButton>();
                }

                if (node.Name == "StartLevel")
                {
                    if (GlobalSettingsInfo.singleton.demoFirstLevel == null)
                        GlobalSettingsInfo.singleton.demoFirstLevel = new List<LevelButton>();

                    // Each StartLevel adds one entry whose scene to load is the node text. A
                    // DisplayName attribute, when present, becomes the display name and sets
                    // useTerm. Otherwise the scene name doubles as the display name.
                    var lb = new LevelButton();

                    lb.levelToLoad = node.InnerText;
                    // Attributes is null only for non-element nodes, so for an element the inner
                    // check decides which branch runs.
                    if (node.Attributes != null)
                    {
                        if (node.Attributes["DisplayName"] != null)
                        {
                            lb.displayName = node.Attributes["DisplayName"].Value;
                            lb.useTerm = true;
                        }
                        else
                        {
                            lb.displayName = node.InnerText;
                            lb.useTerm = false;
                        }
                    }
                    else
                    {
                        lb.displayName = node.InnerText;
                        lb.useTerm = false;
                    }

                    GlobalSettingsInfo.singleton.demoFirstLevel.Add(lb);

                }

                if (node.Name == "PVPLevel")
                {
                    if (GlobalSettingsInfo.singleton.demoPvPLevelIndex == null)
                        GlobalSettingsInfo.singleton.demoPvPLevelIndex = new List<int>();

                    // An absent Index attribute leaves -1. TryParse writes 0 when the text is not
                    // a number, so a bad value adds 0, not -1. The list is never reset here, so
                    // entries accumulate.
                    int index = -1;
                    if (node.Attributes != null && node.Attributes["Index"] != null)
                        Int32.TryParse(node.Attributes["Index"].Value, out index);

                    GlobalSettingsInfo.singleton.demoPvPLevelIndex.Add(index);
                }


                // Logs every child, including comment nodes, which match none of the names above.
                MagicDebug.DebugLog(node.Name + ";" + node.InnerText);
            }

            List<XmlNode> levelsNodes = LoadNodeHierarchy(xDoc, "Settings/Levels");
            foreach (XmlNode node in levelsNodes)
            {
                MagicDebug.DebugLog("Check level Overrides");
                MagicDebug.DebugLog(node.Name);
                if (node.Name == "SceneOverride")
                {
                    MagicDebug.DebugLog("Check level Override child");
                    string sceneName = String.Empty;
                    if (node.Attributes != null)
                    {
                        if (node.Attributes["Name"] != null)
                        {
                            sceneName = node.Attributes["Name"].Value;
                            MagicDebug.DebugLog("Found level Override for " + sceneName);
                        }
                        else
                        {
                            MagicDebug.DebugLog("No attributes 'name' in child");
                            // Display name of all attributes of the node
                            foreach (XmlAttribute attribute in node.Attributes)
                            {
                                MagicDebug.DebugLog(attribute.ToString());
                            }
                        }
                    }
                    else
                    {
                        MagicDebug.DebugLog("No attributes in child");
                    }

                    // An empty or missing Name attribute skips the override entirely.
                    if (sceneName != String.Empty)
                    {
                        // Takes the first descriptor whose name equals the attribute exactly.
                        var linker = GlobalParam.LevelDescriptorList.levels.FirstOrDefault(desc => desc.name == sceneName);
                        if (linker != null)
                        {
                            linker.descriptor.overrideNextLevel = true;
                            // The SceneOverride node needs a NextLevel child. Otherwise
                            // SelectSingleNode returns null and reading InnerText throws.
                            linker.descriptor.forcedNextLevel = node.SelectSingleNode("NextLevel").InnerText;
                            MagicDebug.DebugLog("Setting override for : " + sceneName + ", new next level is : " + node.SelectSingleNode("NextLevel").InnerText);
                            // The changed descriptor is handed back through ReplaceDescriptor
                            // after its fields are set.
                            GlobalParam.LevelDescriptorList.ReplaceDescriptor(linker);
                        }
                        else
                        {
                            MagicDebug.DebugLog("No level descriptor for " + sceneName);
                        }
                    }
                }
            }


            List<XmlNode> miscNodes = LoadNodeHierarchy(xDoc, "Settings/Misc");
            foreach (XmlNode node in miscNodes)
            {
                if (node.Name == "GodModeEnabled")
                {
                    // In the editor, god mode is on no matter what the file says.
                    GlobalSettingsInfo.singleton.godModeEnabled = Application.isEditor || node.InnerText == "true";
                }
                if (node.Name == "PvPEnabled")
                {
                    GlobalSettingsInfo.singleton.pvpEnabled = node.InnerText == "true";
                }

                if (node.Name == "OnlineEnabled")
                {
                    GlobalSettingsInfo.singleton.onlineEnabled = node.InnerText == "true";
                }

                if (node.Name == "AnalyticsEnabled")
                {
                    GlobalSettingsInfo.singleton.analyticsEnabled = node.InnerText == "true";
                }

                // Any text other than Cap60 or Cap30, including an empty node, gives FpsCap.None.
                // A missing file gives Cap60 instead.
                if (node.Name == "FpsCap")
                {
                    switch (node.InnerText)
                    {
                        case "Cap60":
                            GlobalSettingsInfo.singleton.fpsCap = FpsCap.Cap60;
                            break;
                        case "Cap30":
                            GlobalSettingsInfo.singleton.fpsCap = FpsCap.Cap30;
                            break;
                        default:
                            GlobalSettingsInfo.singleton.fpsCap = FpsCap.None;
                            break;
                    }
                }

                if (node.Name == "GraphToggle")
                {
                    MagicDebug.DebugLog(">>>>>>graph toggle :" + node.InnerText);
                    // Unknown values fall back to Full, the same as the explicit Full case.
                    switch (node.InnerText)
                    {
                        case "Nothing":
                            GlobalSettingsInfo.singleton.artQualitySetting = ArtSettingManager.eQualitySetting.Nothing;
                            break;
                        case "BlurOnly":
                            GlobalSettingsInfo.singleton.artQualitySetting = ArtSettingManager.eQualitySetting.BlurOnly;
                            break;
                        case "EverythingButNotBlur":
                            GlobalSettingsInfo.singleton.artQualitySetting = ArtSettingManager.eQualitySetting.EverythingButNotBlur;
                            break;
                        case "Full":
                            GlobalSettingsInfo.singleton.artQualitySetting = ArtSettingManager.eQualitySetting.Full;
                            break;
                        default:
                            GlobalSettingsInfo.singleton.artQualitySetting = ArtSettingManager.eQualitySetting.Full;
                            break;
                    }
                }

                if (node.Name == "Loading")
                {
                    MagicDebug.DebugLog(">>>>>>Loading toggle :" + node.InnerText);
                    switch (node.InnerText)
                    {
                        case "Parallel":
                            GlobalSettingsInfo.singleton.parallelLoading = LoadingType.Parallel;
                            break;
                        case "ParallelSceneDontWait":
                            GlobalSettingsInfo.singleton.parallelLoading = LoadingType.ParallelSceneDontWait;
                            break;
                        case "Synchronous":
                            GlobalSettingsInfo.singleton.parallelLoading = LoadingType.Synchronous;
                            break;
                        case "Coroutine":
                            GlobalSettingsInfo.singleton.parallelLoading = LoadingType.Coroutine;
                            break;
                        default:
                            GlobalSettingsInfo.singleton.parallelLoading = LoadingType.Coroutine;
                            break;

                    }
                }

                // Each skip flag is true only for the exact lowercase text true, so True or 1 read
                // as false.
                if (node.Name == "SkipLoadEnnemies")
                {
                    GlobalSettingsInfo.singleton.skipLoadEnnemies = node.InnerText == "true";
                }

                if (node.Name == "SkipLoadFxes")
                {
                    GlobalSettingsInfo.singleton.skipLoadFxes = node.InnerText == "true";
                }

                if (node.Name == "SkipLoadGpes")
                {
                    GlobalSettingsInfo.singleton.skipLoadGpes = node.InnerText == "true";
                }

                if (node.Name == "SkipLoadSounds")
                {
                    GlobalSettingsInfo.singleton.skipLoadSounds = node.InnerText == "true";
                }
                
                if (node.Name == "SkipLoadPvp")
                {
                    GlobalSettingsInfo.singleton.skipLoadPvp = node.InnerText == "true";
                }

                if (node.Name == "Quality")
                {
                    switch (node.InnerText)
                    {
                        case "FullRes":
                            GlobalSettingsInfo.singleton.textureQuality = TextureQuality.FullRes;
                            break;
                        case "HalfRes":
                            GlobalSettingsInfo.singleton.textureQuality = TextureQuality.HalfRes;
                            break;
                        case "QuarterRes":
                            GlobalSettingsInfo.singleton.textureQuality = TextureQuality.QuarterRes;
                            break;
                        case "EightRes":
                            GlobalSettingsInfo.singleton.textureQuality = TextureQuality.EightRes;
                            break;
                        // Unrecognized quality text falls back to FullRes.
                        default:
                            GlobalSettingsInfo.singleton.textureQuality = TextureQuality.FullRes;
                            break;

                    }
                }

                if (node.Name == "Language")
                {

                    // Stored as raw text with no validation.
                    GlobalSettingsInfo.singleton.startLanguage = node.InnerText;

                }
            }

        }
        else
        {
            // Only these seven fields get defaults here. Demo settings, graph quality, language
            // and the skip flags keep whatever GlobalSettingsInfo already holds.
            MagicDebug.DebugLog("No settings file found at path : " + filePathName);
            GlobalSettingsInfo.singleton.godModeEnabled = false;
            GlobalSettingsInfo.singleton.pvpEnabled = true;
            GlobalSettingsInfo.singleton.onlineEnabled = true;
            GlobalSettingsInfo.singleton.analyticsEnabled = true;
            GlobalSettingsInfo.singleton.textureQuality = TextureQuality.FullRes;
            GlobalSettingsInfo.singleton.parallelLoading = LoadingType.Coroutine;
            GlobalSettingsInfo.singleton.fpsCap = FpsCap.Cap60;
        }
    }

    /// <summary>
    /// Applies each child of Settings/Sound as a mixer volume, passing the node name as the
    /// parameter to GlobalAudioManager.SetMixerVolume. Does nothing when the file is missing.
    /// </summary>
    public static void InitSoundSettings()
    {
        string filePathName = GetFilePath();
        if (File.Exists(filePathName))
        {
            MagicDebug.DebugLog("Loading sound settings from ini file : " + filePathName);

            XmlDocument xDoc = new XmlDocument();
            xDoc.XmlResolver = null;
            xDoc.Load(filePathName);

            List<XmlNode> soundNodes = LoadNodeHierarchy(xDoc, "Settings/Sound");
            foreach (XmlNode node in soundNodes)
            {
                float value = 0.0f;
                // Parses with the invariant culture so a dot is always the decimal point.
                // NumberStyles.Any also allows thousands separators, so 0.5 reads as 0.5 but 0,5
                // reads as 5. Text that does not parse is skipped.
                if (float.TryParse(node.InnerText, NumberStyles.Any, CultureInfo.InvariantCulture, out value))
                {
                    GlobalAudioManager.SetMixerVolume(node.Name, value);
                }
            }
        }
    }

    /// <summary>
    /// Returns the direct children of the first node matching the XPath in rootElement, copied into
    /// a list, without grandchildren. When nothing matches, rootNode is null and the loop throws
    /// NullReferenceException.
    /// </summary>
    public static List<XmlNode> LoadNodeHierarchy(XmlDocument xmlDoc, string rootElement)
    {
        List<XmlNode> returnNodes = new List<XmlNode>();
        XmlNode rootNode = xmlDoc.SelectSingleNode(rootElement);

        foreach (XmlNode node in rootNode.ChildNodes)
        {
            returnNodes.Add(node);
        }

        return returnNodes;
    }
}
