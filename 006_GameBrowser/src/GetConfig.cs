/*
 * Loads key=value rules from a config file in PublicData.SaveDataDir into the static _Config list
 * and classifies URLs against them. Start reads the file and ExcludeDoIt normalises and stores the
 * entries. CheckExcludeUrl then returns a numeric category for a URL, setting PluginName and
 * PluginAge when a plugin rule matches. Start or ExcludeDoIt must therefore run first, or every
 * check returns 0.
 */
using FunClass;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace GameBrowser
{
    class GetConfig
    {
        public static List<String> _Config = new List<string>();

        public static string PluginName, PluginAge;

        public static int GetPluginType(string value)
        {
            // A plugin value has three comma fields, with the name second and the flag third:
            // "game.com,Demo,1" sets PluginName to "Demo" and returns 6, and flag 0 would give 7.
            // Any other field count returns 3 and leaves PluginName unchanged.
            string[] fields = value.Split(',');
            if (fields.Length == 3)
            {
                PluginName = fields[1];
                if (fields[2].Equals("1"))
                    return 6;
                else
                    return 7;
            }

            return 3;
        }

        public static string GetArrayValue(string value)
        {
            if (value.Length <= 0)
            {
                return null;
            }
            int comma = value.IndexOf(',');
            if (comma == -1)
            {
                return null;
            }


            // Returns "game.com" for "game.com,Demo,1"; an empty string or one without a comma
            // gives null.
            return value.Substring(0, comma);


        }

        /// <summary>
        /// Checks entries in file order and the first match wins: facebook 1, exclude 2, ieconfig
        /// 5, pluginconfig 6 or 7; no match gives 3 and an empty config 0.
        /// </summary>
        public static int CheckExcludeUrl(string url)
        {
            if (_Config.Count < 1)
            {
                return 0;
            }

            foreach (string value in _Config)
            {
                // The key is the text before the first '=' and the value is everything after it,
                // so a value may itself contain '='.
                int index = value.IndexOf('=');
                string key = value.Substring(0, index);
                string getConfigValue = value.Substring(index + 1, value.Length - (index + 1));

                // Matching is a plain, case-sensitive substring test on the URL.
                if (url.IndexOf(getConfigValue) >= 0 && key.Equals("facebook"))
                {
                    return 1;
                }


                if (url.IndexOf(getConfigValue) >= 0 && key.Equals("exclude"))
                {
                    return 2;
                }
                if (url.IndexOf(getConfigValue) >= 0 && key.Equals("ieconfig"))
                {

                    return 5;
                }
                // For pluginconfig entries, only the first comma field has to appear in the URL; a
                // value without a comma yields null and is skipped.
                string matchValue = GetArrayValue(getConfigValue);
                if (matchValue != null && url.IndexOf(matchValue) >= 0 && key.Equals("pluginconfig"))
                {
                    PluginAge = url;
                    return GetPluginType(getConfigValue);

                }
            }
            return 3;
        }

        public static bool Start()
        {
            string configText = null;
            if (File.Exists(PublicData.SaveDataDir + @"\config"))
            {
                StreamReader sr = new StreamReader(PublicData.SaveDataDir + @"\config", Encoding.UTF8);
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    // Lines beginning with '#' are dropped here; ExcludeDoIt checks again after
                    // trimming, which also drops indented comment lines.
                    if (line.IndexOf('#') != 0)
                    {
                        configText = configText + line + "\n";
                    }
                }
                sr.Close();
                return ExcludeDoIt(configText);


            }

            return false;
        }

        public static bool ExcludeDoIt(string configText)
        {
            if (configText != null)
            {
                foreach (String str
                         in configText.Split('\n'))
                {
                    string trimStr = str.Replace("\r", "");
                    trimStr = trimStr.Trim();

                    // A line is kept only when it is non-empty, does not start with '#' and has
                    // '=' after its first character: " exclude = foo.com \r" is stored as
                    // "exclude=foo.com".
                    if (trimStr.Length > 0 && !trimStr.Substring(0, 1).Equals("#") && trimStr.IndexOf('=') > 0)
                    {
                        int index = trimStr.IndexOf('=');

                        string key = StringReplace(trimStr.Substring(0, index));
                        string value = StringReplace(trimStr.Substring((index + 1), (trimStr.Length - (index + 1))));
                        if (key.Length > 0 && value.Length > 0)
                        {
                            // The list is static and not cleared here, so calling Start twice
                            // stores every entry twice, and the result is true whenever the list
                            // holds entries from any load.
                            _Config.Add(key + "=" + value);
                        }

                    }
                }
            }
            if (_Config.Count > 0)
            {
                return true;
            }

            return false;
        }

        private static string StringReplace(string value)
        {
            return value.Replace("\r\n", "").Replace("\r", "").Trim();
        }

    }
}
