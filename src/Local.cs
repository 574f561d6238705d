/*
 * Loads key=value string tables from Resources and looks up translated text by key, falling back
 * to the key itself. Init loads English first and then the system language into the same shared
 * dictionary, so the second table overrides matching keys and English fills any gaps. It then
 * rewrites on-screen Text components whose current text is a known key.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Local {
    static Dictionary<string, string> traductions = new Dictionary<string, string>();

    public static string Get(string key) {
        if (traductions.ContainsKey(key))
            return traductions[key];

        Debug.Log("Unknown trad '" + key + "'");
        return key;
    } // method

    /// <summary>
    /// Every "%s" in the found text, or in the key itself when no entry exists, is replaced by
    /// value.
    /// </summary>
    public static string Get(string key, string value) {
        if (traductions.ContainsKey(key))
            return traductions[key].Replace("%s", value);

        Debug.Log("Unknown trad '" + key + "'");
        return key.Replace("%s", value);
    } // method

    public static void Load(string language) {
        TextAsset asset = (TextAsset) Resources.Load("strings_" + language, typeof(TextAsset));
        if (asset == null)
            return;

        StringReader reader = new StringReader(asset.text);
        string line;
        while ((line = reader.ReadLine()) != null) {
            if (line.Length < 1)
                continue;

            if (line[0] == '#')
                continue;

            // Splitting into at most two parts keeps later '=' signs in the value, e.g. "A=b=c"
            // gives key "A" and value "b=c".
            string[] tab = line.Split(new char[]{'='}, 2);
            if (tab == null)
                continue;
            if (tab.Length < 2)
                continue;

            traductions[tab[0]] = tab[1].Replace("<br>", "\n");
        } // while
    } // method

    public static void Init() {
        Load("English");
        Load(Application.systemLanguage.ToString());

        // reset all translated texts
        Text[] result = UnityEngine.Object.FindObjectsOfType(typeof(Text)) as Text[];
        foreach (Text t in result) {
            if (t.text.Length < 2)
                continue;

            if (traductions.ContainsKey(t.text))
                t.text = traductions[t.text];
            else {
                string p = string.Empty;
                Transform tp = t.transform;
                while (tp != null) {
                    p = tp.name + '/' + p;
                    tp = tp.parent;
                }
            }
        } // foreach
    } // method
} // class
