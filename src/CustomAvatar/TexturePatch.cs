using System;
using System.Collections.Generic;

using UnityEngine;

using Skiing;

namespace CustomAvatar {
    /// <summary>
    /// Fields stay public and serialized so the patch can be set up in the inspector; the skip
    /// attributes keep their names as they are.
    /// </summary>
    [Serializable]
    [ObfuscatorSkipFields]
    [ObfuscatorSkipTypeName]
    public class TexturePatch
    {
        public Texture2D AffectedTexture;
        public int Left;
        public int Top;
        public List<Texture2D> Variations;
        /// <summary>
        /// Type of the Blend
        /// </summary>
        public DigitCompositor.DigitBlendMode BlendType;

        /// <summary>
        /// Initializes a new TexturePatch.
        /// </summary>
        public TexturePatch() {
            // ContainsTexture walks Variations, so the list must exist even for patches built in
            // code.
            if (Variations == null)
                Variations = new List<Texture2D>();
        }

        /// <summary>
        /// Check if the specified Texture is affected by this patch. 
        /// </summary>
        /// <param name="texture">Texture to check</param>
        /// <returns>True, if texture is affected by this patch. Otherwise False</returns>
        internal bool ContainsTexture(Texture2D texture)
        {
            // The base texture counts as affected too, not only its variations.
            if (AffectedTexture == texture)
                return true;
            foreach (Texture2D tex in Variations) {
                if (tex == texture)
                    return true;
            }
            return false;
        }
    }
}
