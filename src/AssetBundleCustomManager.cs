/*
 * Maps asset-bundle categories to folder names, builds on-disk paths to them and loads bundles
 * from those paths. GetDirectoryDependingOnPlatform supplies the root folder. GetAssetBundlePath
 * appends a category folder to it. The LoadAssetBundle overloads can add a bundle name and pass
 * the result to Unity's synchronous file loader. GetAssetBundleTypeFromPath works the other way,
 * reading the category back from a path's folder name. All methods are static and keep no state
 * between calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Magic.Helpers;
using Rewired;

public class AssetBundleCustomManager {

	/// <summary>
	/// BadType is what GetAssetBundleTypeFromPath returns when it cannot read a category, and
	/// GetAssetBundlePath treats it as unknown.
	/// </summary>
	public enum AssetBundleType
	{
		BadType
		, Fx
		, Sounds
		, animData
		, Scene
		, MasterAudio
		, MultiPlayerPrefab
		, Enemy
		, Video
		, Main
		, Skin
		, Specific
		, Gpe
		, Pvp
		, PvpControllable
	}
	
	private static Dictionary<string, int> adu;
	
	public static string GetAssetBundlePath(string bundleName)
	{
		string pathToBundle = GetDirectoryDependingOnPlatform() + "/" + bundleName;
		return pathToBundle;
	}
	
	/// <summary>
	/// Reads the category from the second-to-last '/' segment, so "enemies/boss" gives Enemy. A
	/// path with no '/' or with an unknown folder logs an error and returns BadType. MasterAudio,
	/// MultiPlayerPrefab and PvpControllable have no case here, so they are never returned.
	/// </summary>
	public static AssetBundleType GetAssetBundleTypeFromPath(string path)
	{
		AssetBundleType toRet = AssetBundleType.BadType;
		
		string[] info = path.Split('/');
		if(info.Length>1)
		{
			switch(info[info.Length-2])
			{
				case "pvp": toRet = AssetBundleType.Pvp; break;
				case "gpes": toRet = AssetBundleType.Gpe; break;
				case "enemies": toRet = AssetBundleType.Enemy; break;
				case "allsounds": toRet = AssetBundleType.Sounds; break;
				case "anim_data": toRet = AssetBundleType.animData; break;
				case "allscenes": toRet = AssetBundleType.Scene; break;
				case "videos": toRet = AssetBundleType.Video; break;
				case "alwaysloaded": toRet = AssetBundleType.Main; break;
				case "skins": toRet = AssetBundleType.Skin; break;
				case "specific": toRet = AssetBundleType.Specific; break;
				case "allfxs": toRet = AssetBundleType.Fx; break;
				default: MagicDebug.DebugLogError(path + "has unrecognised bundle category, please add " + info[info.Length-2] + " to the cases"); break; 
			}
		}
		else
		{
			MagicDebug.DebugLogError("This bundle path is too short to be valid : " + path + "(not enough / characters)");
		}
		return toRet;
	}

	/// <summary>
	/// With onlyBundle set, the result is only the relative folder, e.g. Fx gives "allfxs".
	/// Otherwise it is prefixed with the platform root and a '/'.
	/// </summary>
	public static string GetAssetBundlePath( AssetBundleType type, bool onlyBundle = false )
	{
		switch( type )
		{
		case AssetBundleType.Fx:
			return (onlyBundle ? "" : GetDirectoryDependingOnPlatform() + "/") + "allfxs";
		case AssetBundleType.Sounds:
			return (onlyBundle ? "" : GetDirectoryDependingOnPlatform() + "/") + "allsounds";
		case AssetBundleType.animData:
			return (onlyBundle ? "" : GetDirectoryDependingOnPlatform() + "/") + "anim_data";
		case AssetBundleType.Scene:
			return (onlyBundle ? "" : GetDirectoryDependingOnPlatform() + "/") + "allscenes";
		case AssetBundleType.MasterAudio:
			return (onlyBundle ? "" : GetDirectoryDependingOnPlatform() + "/") + "allsounds/masteraudio";
		case AssetBundleType.MultiPlayerPrefab:
			return (onlyBundle ? "" : GetDirectoryDependingOnPlatform() + "/") + "allskeletons/multiplayer";
		case AssetBundleType.Enemy:
		// PvpControllable shares the enemies folder, so reading such a path back gives Enemy
		// rather than PvpControllable.
		case AssetBundleType.PvpControllable:
			return (onlyBundle ? "" : GetDirectoryDependingOnPlatform() + "/") + "enemies";
		case AssetBundleType.Gpe:
			return (onlyBundle ? "" : GetDirectoryDependingOnPlatform() + "/") + "gpes";
		case AssetBundleType.Pvp:
			return (onlyBundle ? "" : GetDirectoryDependingOnPlatform() + "/") + "pvp";
		case AssetBundleType.Video :
			return (onlyBundle ? "" : GetDirectoryDependingOnPlatform() + "/") + "videos";
		case AssetBundleType.Main :
			return (onlyBundle ? "" : GetDirectoryDependingOnPlatform() + "/") + "alwaysloaded";
		case AssetBundleType.Skin:
			return (onlyBundle ? "" : GetDirectoryDependingOnPlatform() + "/") + "skins";
		case AssetBundleType.Specific:
			return (onlyBundle ? "" : GetDirectoryDependingOnPlatform() + "/") + "specific";
		// BadType and any unlisted value land here. They yield only the root plus '/', or an empty
		// string when onlyBundle is set.
		default :
			MagicDebug.DebugLogError( "incorrect or not implemented type: " + type );
			return (onlyBundle ? "" : GetDirectoryDependingOnPlatform() + "/");
		}
	}

	/// <summary>
	/// In the editor the root is the project's Assets folder with no platform subfolder. In a
	/// player it is StreamingAssets/AssetBundles/&lt;platform&gt;, and a platform without a case
	/// keeps the bare StreamingAssets path with its trailing '/'.
	/// </summary>
	public static string GetDirectoryDependingOnPlatform()
	{
		string directory = Application.streamingAssetsPath + "/";
		if( Application.isEditor )
		{
			directory = Application.dataPath + "/";
		}
		else
		{
			switch( Application.platform )
			{
			case RuntimePlatform.WindowsPlayer:
			case RuntimePlatform.WindowsEditor:
				directory += "AssetBundles/Windows";
				break;
			case RuntimePlatform.PS4:
				directory += "AssetBundles/PS4";
				break;
			case RuntimePlatform.XboxOne:
				directory += "AssetBundles/Xbox";
				break;
			case RuntimePlatform.Switch :
				// A project-wide setting decides whether the Switch root gets a leading '/' before
				// the platform folder is appended.
				if( GlobalGameParam.singleton.addSlashOnSwitchBundlePath )
					directory = "/" + directory;
				directory += "AssetBundles/Switch";
				break;
			case RuntimePlatform.WSAPlayerARM:
			case RuntimePlatform.WSAPlayerX64:
			case RuntimePlatform.WSAPlayerX86:
				directory += "AssetBundles/WSA";
				break;
			}
		}

		return directory;
	}

	/// <summary>
	/// Joins the category folder and the bundle name, e.g. Enemy and "boss" give
	/// "&lt;root&gt;/enemies/boss".
	/// </summary>
	public static AssetBundle LoadAssetBundle( AssetBundleType type, string bundleName )
	{
		return LoadAssetBundle( AssetBundleCustomManager.GetAssetBundlePath(type) + "/" + bundleName );
	}
		
	public static AssetBundle LoadAssetBundle( AssetBundleType type )
	{
		return LoadAssetBundle( AssetBundleCustomManager.GetAssetBundlePath(type) );
	}
	
	/// <summary>
	/// An exception from the load is logged and becomes a null return, so callers must check the
	/// result.
	/// </summary>
	public static AssetBundle LoadAssetBundle( string path )
	{
		AssetBundle toRet = null;
		try
		{
			toRet = UnityEngine.AssetBundle.LoadFromFile( path );
		}
		catch( Exception e )
		{
			MagicDebug.DebugLogError("Cannot load assetbundle at path : " + path + "   -------  " + e.Message + e.StackTrace);
		}
		return toRet;
	}
}
