using UnityEngine;

// The geometry of one decal (a track stripe, a shadow blob...) with room for a fixed number of vertices and
// triangles. A DecalMesh copies the visible decals into its mesh each frame.
public class DecalMesh2 {
	private Vector3[] m_vertices;
	private int[] m_triangles;
	private Vector3[] m_normals;
	private Vector4[] m_tangents;
	private Color32[] m_colors;
	private Vector2[] m_uvs;

	public int vertexCount;
	public int indexCount;
	public Bounds bounds;

	// Locked: kept when the owner resets its decals.
	public bool hasBounds;

	// Fading out: the scale runs down to 0, then the decal mesh drops the decal.
	public bool hasColors;

	// Drawn by the decal mesh in the last frame.
	public bool hasNormals;

	public float scale = 1f;

	// Normals and tangents are kept only when their layers are asked for.
	public DecalMesh2(int i_vertexCount, int i_capacity, bool i_twoUVlayers, bool i_towNormalLayers, bool i_towTangetLayers, bool i_oneColorPerQuad) {
		m_vertices = new Vector3[i_vertexCount];
		m_triangles = new int[i_capacity * 3];
		m_normals = new Vector3[i_towNormalLayers ? i_vertexCount : 0];
		m_tangents = i_towTangetLayers ? new Vector4[i_vertexCount] : null;
		m_colors = new Color32[i_vertexCount];
		m_uvs = new Vector2[i_vertexCount];
	} // ~DecalMesh2

	public Vector3[] GetVertices() { return m_vertices; }

	public int[] GetTriangles() { return m_triangles; }

	public Vector3[] GetNormals() { return m_normals; }

	public Vector4[] GetTangents() { return m_tangents; }

	public Color32[] GetColors() { return m_colors; }

	public Vector2[] GetUvs() { return m_uvs; }

	public void AddTriangle(int a, int b, int c) {
		m_triangles[indexCount++] = a;
		m_triangles[indexCount++] = b;
		m_triangles[indexCount++] = c;
	} // ~AddTriangle

	public void AddVertex(Vector3 position, Vector3? normal, Color32? color, Vector2? uv, Vector4? tangent) {
		int index = vertexCount++;
		if (normal != null) { SetVertexNormal(index, normal.Value); }
		if (color != null) { m_colors[index] = color.Value; }
		if (uv != null) { m_uvs[index] = uv.Value; }
		if (tangent != null) { SetVertexTangent(index, tangent.Value); }
		SetVertexPosition(index, position);
	} // ~AddVertex

	// Appends a copy of another decal's vertex (to join a new stripe to the end of the last one).
	public void CopyVertex(DecalMesh2 source, int index) {
		AddVertex(source.m_vertices[index], source.m_normals.Length > 0 ? source.m_normals[index] : (Vector3?)null, source.m_colors[index],
			source.m_uvs[index], source.m_tangents != null ? source.m_tangents[index] : (Vector4?)null);
	} // ~CopyVertex

	public void SetVertex(int index, Vector3 position, Color32 color, Vector2? uv) {
		m_colors[index] = color;
		if (uv != null) { m_uvs[index] = uv.Value; }
		SetVertexPosition(index, position);
	} // ~SetVertex

	public void SetVertexPosition(int index, Vector3 position) {
		m_vertices[index] = position;
		bounds = new Bounds(m_vertices[0], Vector3.zero);
		for (int i = 1; i < vertexCount; ++i) { bounds.Encapsulate(m_vertices[i]); }
	} // ~SetVertexPosition

	public void SetVertexNormal(int index, Vector3 normal) {
		if (m_normals.Length > 0) { m_normals[index] = normal; }
	} // ~SetVertexNormal

	public void SetVertexTangent(int index, Vector4 tangent) {
		if (m_tangents != null) { m_tangents[index] = tangent; }
	} // ~SetVertexTangent

	public void SetVertexColor(int index, Color32 color) { m_colors[index] = color; }
} // ~class DecalMesh2
