/*
 * Hands out the font for the mod's text. It uses TextMeshPro's default font if one is set, and
 * otherwise the first loaded TMP_FontAsset found.
 */
using TMPro;
using UnityEngine;

namespace Alranix.REPO.Repo64
{
    // Resolves a TextMeshPro font once and caches it.
    internal static class Repo64Fonts
    {
        private static TMP_FontAsset _font;
        private static bool _resolved;

        public static TMP_FontAsset Get()
        {
            if (_resolved)
            {
                return _font;
            }
            // This flag is set before the lookup, so a null result is cached as well and later
            // calls never search again.
            _resolved = true;
            _font = TMP_Settings.defaultFontAsset;
            if (_font == null)
            {
                TMP_FontAsset[] all = Resources.FindObjectsOfTypeAll<TMP_FontAsset>();
                if (all != null && all.Length > 0)
                {
                    _font = all[0];
                }
            }
            return _font;
        }
    }
}
