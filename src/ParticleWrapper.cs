/*
 * Keeps the particles of the attached ParticleSystem inside a box of the given Size centred on
 * this transform, wrapping each position around to the opposite face. It also sets every
 * particle's velocity to straight down at FallVelocity. This runs each Update and, when
 * SimulateInEditor is set, in OnDrawGizmos. When Lead is set, the object is moved forward by half
 * the smaller horizontal size.
 */
using UnityEngine;

public class ParticleWrapper : MonoBehaviour {
    public float FallVelocity;
    public bool Lead;
    public Vector3 Size;

    bool simulateInEditor;
    /// <summary>
    /// At most 5000 particles are read and written back per call.
    /// </summary>
    readonly ParticleSystem.Particle[] particles = new ParticleSystem.Particle[5000];

    /// <summary>
    /// Behave during editing, or only during play?
    /// </summary>
    public bool SimulateInEditor {
        get => simulateInEditor;
        set => simulateInEditor = value;
    }

    protected void PositionLeadMarker() =>
        // Bring "local" space transform to edge of box.
        transform.localPosition = Vector3.forward * Mathf.Min(Size.x, Size.z) * 0.5f;

    /// <summary>
    /// The second modulo makes negative inputs positive: x = -1, m = 10 gives -1 + 10 = 9, and 9 %
    /// 10 = 9. A size of 0 yields NaN.
    /// </summary>
    protected float WrapCoordinate(float x, float m) => ((x % m) + m) % m;

    public void OnDrawGizmos() {
        if (!simulateInEditor) { return; }

        WrapParticles();
        if (Lead) { PositionLeadMarker(); }
    }

    public void Update() {
        WrapParticles();
        if (Lead) { PositionLeadMarker(); }
    }

    protected void WrapParticles() {
        ParticleSystem ps = GetComponent<ParticleSystem>();
        if (ps == null) { return; }

        int numParticlesAlive = ps.GetParticles(particles);
        Vector3 boxSize = Size;
        Vector3 halfSize = boxSize * 0.5f;
        Vector3 boxCenter = transform.position;
        Vector3 boxMin = boxCenter - halfSize;
        for (var i = 0; i < numParticlesAlive; ++i) {
            Vector3 p = particles[i].position;
            // Positions are wrapped relative to the box's minimum corner and then shifted back. A
            // particle just past the max x face reappears just past the min x face.
            p.x = WrapCoordinate(p.x - boxMin.x, boxSize.x) + boxMin.x;
            p.y = WrapCoordinate(p.y - boxMin.y, boxSize.y) + boxMin.y;
            p.z = WrapCoordinate(p.z - boxMin.z, boxSize.z) + boxMin.z;
            particles[i].position = p;
            particles[i].velocity = Vector3.down * FallVelocity;
        }

        ps.SetParticles(particles, numParticlesAlive);
    }
}
