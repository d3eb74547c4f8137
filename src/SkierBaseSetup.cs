/*
 * Holds scene transforms set in the inspector: a camera target, a mount point for the skier, a
 * root node for sounds, and one node for each skiing sound.
 */
using UnityEngine;

[AddComponentMenu("Skier/Skier Base Setup")]
[ObfuscatorSkipMonoBehaviour]
public class SkierBaseSetup : MonoBehaviour
{
    public Transform CamTarget;
    public Transform SkierMountPoint;
    public Transform SoundBaseNode;

    public Transform SoundCrashing;

    public Transform SoundFlagHit;
    public Transform SoundLanding;
    public Transform SoundSki;
    public Transform SoundSkiDesktopHard;
    public Transform SoundSkiDesktopSoft;
    public Transform SoundWindDesktop;
}
