// Stands in for the studio's iOS language plugin: the device language.
using UnityEngine;

namespace ElmeNex.Platform.iOS.LanguagePlugin
{
    public static class LanguagePlugin
    {
        public static SystemLanguage Language
        {
            get { return Application.systemLanguage; }
        }
    }
}
