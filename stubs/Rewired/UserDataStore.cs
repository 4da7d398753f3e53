// Stand-in for Rewired's UserDataStore and UserDataStore_PlayerPrefs (input library; the real one can't be had here): saves and loads the players' controller maps through PlayerPrefs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace Rewired
{
    public abstract partial class UserDataStore
    {
        public abstract void Save();
        public abstract void Load();
    }

    /// <summary>
    /// One PlayerPrefs string per player, controller and map category ("RewiredUserData|p0|Keyboard|Keyboard|0"):
    /// the map's enabled state, then one "actionId,elementType,elementId,pole,range,invert" entry per binding.
    /// Joystick maps are kept by the joystick's hardware name.
    /// </summary>
    public partial class UserDataStore_PlayerPrefs : UserDataStore
    {
        public string playerPrefsKeyPrefix = "RewiredUserData";

        string Key(Player player, ControllerMap map)
        {
            Controller c = map.controller;
            string hardware = c != null ? c.hardwareIdentifier : map.controllerType.ToString();
            return playerPrefsKeyPrefix + "|p" + player.id + "|" + map.controllerType + "|" + hardware + "|" + map.categoryId;
        }

        public override void Save()
        {
            foreach (Player p in ReInput.players.Players)
            {
                foreach (ControllerMap m in p.controllers.maps.GetAllMaps())
                    PlayerPrefs.SetString(Key(p, m), Write(m));
            }
            PlayerPrefs.Save();
        }

        public override void Load()
        {
            foreach (Player p in ReInput.players.Players)
            {
                foreach (ControllerMap m in p.controllers.maps.GetAllMaps())
                {
                    string key = Key(p, m);
                    if (PlayerPrefs.HasKey(key))
                        Read(m, PlayerPrefs.GetString(key));
                }
            }
        }

        /// <summary>
        /// Each map is written as one line of semicolon- and comma-separated numbers in this stub,
        /// unlike Rewired's UserDataStore_PlayerPrefs, which stores controller maps as XML.
        /// </summary>
        static string Write(ControllerMap map)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(map.enabled ? "1" : "0");
            foreach (ActionElementMap e in map.AllMaps)
            {
                sb.Append(';');
                sb.Append(e.actionId.ToString(CultureInfo.InvariantCulture)).Append(',');
                sb.Append(((int)e.elementType).ToString(CultureInfo.InvariantCulture)).Append(',');
                sb.Append(e.elementIdentifierId.ToString(CultureInfo.InvariantCulture)).Append(',');
                sb.Append(((int)e.axisContribution).ToString(CultureInfo.InvariantCulture)).Append(',');
                sb.Append(((int)e.axisRange).ToString(CultureInfo.InvariantCulture)).Append(',');
                sb.Append(e.invert ? "1" : "0");
            }
            return sb.ToString();
        }

        static void Read(ControllerMap map, string data)
        {
            if (string.IsNullOrEmpty(data))
                return;
            string[] parts = data.Split(';');
            List<ActionElementMap> read = new List<ActionElementMap>();
            for (int i = 1; i < parts.Length; i++)
            {
                string[] f = parts[i].Split(',');
                int actionId, elementType, elementId, pole, range;
                if (f.Length < 6
                    || !int.TryParse(f[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out actionId)
                    || !int.TryParse(f[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out elementType)
                    || !int.TryParse(f[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out elementId)
                    || !int.TryParse(f[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out pole)
                    || !int.TryParse(f[4], NumberStyles.Integer, CultureInfo.InvariantCulture, out range))
                    return; // a damaged entry leaves the map as it is
                ActionElementMap e = new ActionElementMap(actionId, (ControllerElementType)elementType, elementId, (Pole)pole, (AxisRange)range);
                e.invert = f[5] == "1";
                read.Add(e);
            }
            map.enabled = parts[0] == "1";
            map.ClearElementMaps();
            foreach (ActionElementMap e in read)
                map.AddElementMap(e);
        }
    }
}
