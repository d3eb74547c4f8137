/*
 * Empty marker component; ClearGondolas only removes gondola parents that carry it.
 */
using UnityEngine;

[AddComponentMenu("SC16/SkiLift/SkiLiftGondolaConfig")]
[ObfuscatorSkipMonoBehaviour]
public class SkiLiftGondolaConfig : MonoBehaviour
{
}
