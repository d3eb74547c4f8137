using UnityEngine;

/// <summary>
/// Forbid the material from being merged into a texture atlas.
/// This is necessary for materials that have the same shader and same texture but different uv transform values.
/// </summary>
[ObfuscatorSkipType(Fields = true, Methods = true, Properties = true)]
public class TextureAtlasForbiddenTag : MonoBehaviour
{
}
