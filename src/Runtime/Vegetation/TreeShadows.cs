/*
 * Builds one mesh with a collapsed quad per tree instance and keeps the material's blend distances
 * in step with the settings. AddTreeData gathers instances. CreateShadows then keeps those whose
 * Priority passes the Density test, snaps each onto the first ground collider a downward ray hits,
 * and writes four coincident vertices per tree, with UV2 carrying the corner offsets. Update does
 * nothing until tree data exists. After that it copies blend distances from the parent TreeSystem
 * when UseGlobalBlendDistances is set and pushes any changed values to the shared material.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Runtime.Vegetation
{
    [ObfuscatorSkipMonoBehaviour]
    public class TreeShadows : MonoBehaviour
    {
        public string Filename;
        public GameObject Camera;
        public bool UseGlobalBlendDistances = true;
        public float BlendDistanceNear = 15;
        public float BlendDistanceCrossover = 25;
        public float BlendDistanceFar = 35;

        public List <GameObject> GroundCollision;

        /// <summary>
        /// Set only through AddTreeData; while it is null, Update returns early and CreateShadows
        /// cannot iterate it.
        /// </summary>
        protected List <TreeSystem.TreeInstance> mTreeInstances;
        protected TreeSystem mTreeSystem;
        /// <summary>
        /// These hold the last values sent to the material and are compared every frame against the
        /// public fields. They start equal to those fields' defaults, so the defaults alone never
        /// trigger a material update.
        /// </summary>
        protected float mBlendDistanceCrossover = 25;
        protected float mBlendDistanceNear = 15;
        protected float mBlendDistanceFar = 35;
        public float Density = 1.0f;
        public void Start()
        {
        }

        public void Update()
        {
            if (Camera == null)
            {
                Debug.Log("camera is null");
                return;
            }

            if (mTreeInstances == null)
                return;

            if (mTreeSystem == null)
                mTreeSystem = transform.parent.gameObject.GetComponent<TreeSystem>();

            // While the flag is set, the global values overwrite any per-object settings every
            // frame.
            if (mTreeSystem != null && UseGlobalBlendDistances)
            {
                BlendDistanceCrossover = mTreeSystem.BlendCrossover;
                BlendDistanceNear = mTreeSystem.BlendNear;
                BlendDistanceFar = mTreeSystem.BlendFar;
            }


            bool changed = false;
            if (BlendDistanceFar != mBlendDistanceFar)
            {
                mBlendDistanceFar= BlendDistanceFar;
                changed = true;
            }

            // The crossover distance is the value the material receives as _BlendDistFar.
            if (BlendDistanceCrossover != mBlendDistanceCrossover)
            {
                mBlendDistanceCrossover = BlendDistanceCrossover;
                // Requires a MeshRenderer on this object; changing sharedMaterial affects every
                // object that uses that material.
                MeshRenderer mr = GetComponent <MeshRenderer>() as MeshRenderer;
                if (mr.sharedMaterial != null)
                   mr.sharedMaterial.SetFloat("_BlendDistFar", mBlendDistanceCrossover);
                changed = true;
            }

            if (BlendDistanceNear != mBlendDistanceNear)
            {
                mBlendDistanceNear = BlendDistanceNear;
                MeshRenderer mr = GetComponent<MeshRenderer>() as MeshRenderer;
                if (mr.sharedMaterial != null)
                    mr.sharedMaterial.SetFloat("_BlendDistNear", mBlendDistanceNear);
            }
        }

        /// <summary>
        /// Appends rather than replaces, so repeated calls accumulate trees; the mesh changes only
        /// when CreateShadows runs.
        /// </summary>
        public void AddTreeData(List <TreeSystem.TreeInstance> treeInstances)
        {
            if (mTreeInstances == null)
                mTreeInstances = new List<TreeSystem.TreeInstance>();

            mTreeInstances.AddRange(treeInstances);
        }

        public void AddTreeData(TreeSystem.TreeInstance treeInstance)
        {
            if (mTreeInstances == null)
                mTreeInstances = new List<TreeSystem.TreeInstance>();

            mTreeInstances.Add(treeInstance);
        }

        //Create Meshpiece with corresponding material
        public void CreateShadows()
        {
            // Base quad width and height before multiplying by each tree's Scale x and y; for
            // example, Scale (2, 1.5) gives a quad 10 wide and 15 high.
            Vector2 uvScale = new Vector2(5.0f, 10.0f);


            int numTrees = 0;
            foreach (TreeSystem.TreeInstance instance in mTreeInstances)
            {
                // A tree is kept when Priority >= 1 - Density: Density 1 keeps priorities from 0
                // up, while Density 0.3 keeps only those of 0.7 or more.
                if (instance.Priority >= 1.0f - Density)
                    ++numTrees;
            }

            // 16250 trees at 4 vertices each is 65000 vertices, which stays under the 65535 limit
            // of 16-bit mesh indices.
            int maxTrees = 16250;
            if (numTrees > maxTrees)
            {
                Core.Globals.WarnMessage("TreeShadows: too many trees for one mesh: " + numTrees, null);
                numTrees = maxTrees;
            }
            List<Collider> gndCollision = new List<Collider>();
            if (GroundCollision != null)
            {
                foreach (GameObject obj in GroundCollision)
                {
                    Collider col = obj.GetComponent<Collider>();
                    if (col != null)
                        gndCollision.Add(col);
                }
            }

            //create and apply mesh to TreeShadow - meshObject
            MeshFilter meshfilter = GetComponent<MeshFilter>() as MeshFilter;
            Mesh m = new Mesh();
            meshfilter.mesh = m;

            // Sized from the count above; the loop applies the same Priority test and cap, so it
            // fills the slots it counted.
            Vector3[] verts = new Vector3[numTrees * 4];
            Vector3[] normals = new Vector3[numTrees * 4];
            Vector2[] uvs = new Vector2[numTrees * 4];
            Vector2[] uv2s = new Vector2[numTrees * 4];
            int[] tris = new int[numTrees * 6];
            Color[] colors = new Color[numTrees * 4];

            // Both corners start at the origin, so the box always contains (0,0,0) as well as
            // every tree position.
            Vector3 minPoint = Vector3.zero;
            Vector3 maxPoint = Vector3.zero;
            int treeIndex = 0;

            foreach (TreeSystem.TreeInstance instance in mTreeInstances)
            {
                if (instance == null)
                    continue;

                if (instance.Priority < 1.0f - Density)
                    continue;

                // Stops at the cap so the indices stay inside arrays sized for at most maxTrees
                // trees.
                if (treeIndex == maxTrees)
                    break;

                // The bounds use the position from before the ground raycast below moves it.
                if (instance.Position.x < minPoint.x)
                    minPoint.x = instance.Position.x;
                if (instance.Position.y < minPoint.y)
                    minPoint.y = instance.Position.y;
                if (instance.Position.z < minPoint.z)
                    minPoint.z = instance.Position.z;

                if (instance.Position.x > maxPoint.x)
                    maxPoint.x = instance.Position.x;
                if (instance.Position.y > maxPoint.y)
                    maxPoint.y = instance.Position.y;
                if (instance.Position.z > maxPoint.z)
                    maxPoint.z = instance.Position.z;

                int indexVert = treeIndex * 4;
                int indexTri = treeIndex * 6;


                // Only the rotation's up and right axes are needed; size comes from instance.Scale
                // instead.
                Matrix4x4 rotationMatrix = Matrix4x4.TRS(Vector3.zero, instance.Rotation, new Vector3(1,1,1));
                Vector3 rotationUp = rotationMatrix.GetColumn(1);
                Vector3 rotationRight = rotationMatrix.GetColumn(0);

                float angle = Mathf.Atan2(rotationRight.x, rotationRight.y) / (2.0f * Mathf.PI);
                Vector3 normalDir = rotationUp;

                foreach (Collider col in gndCollision)
                {
                    // The ray starts 20 units above the tree and reaches 50 down, so it finds
                    // ground from 20 above to 30 below. The first collider hit wins, and its
                    // normal replaces the rotation's up axis.
                    var ray = new Ray(instance.Position + Vector3.up * 20, Vector3.down);
                    RaycastHit hit;

                    if (col.Raycast(ray, out hit, 50.0f))
                    {
                        // Writes into the stored instance, so the snapped position persists into
                        // later CreateShadows calls.
                        instance.Position = hit.point;
                        normalDir = hit.normal;
                        break;
                    }
                }

                // All four corners share the tree position; they differ only in their uv and uv2
                // values.
                for (int vert = 0; vert < 4; ++vert)
                {
                    verts[indexVert + vert] = instance.Position;
                    normals[indexVert + vert] = normalDir;
                    colors[indexVert + vert] = instance.Shade;
                }

                // Triangles 0-2-1 and 3-2-1 share the edge 2-1 and together cover the quad.
                tris[indexTri + 0] = indexVert + 0;
                tris[indexTri + 1] = indexVert + 2;
                tris[indexTri + 2] = indexVert + 1;
                tris[indexTri + 3] = indexVert + 3;
                tris[indexTri + 4] = indexVert + 2;
                tris[indexTri + 5] = indexVert + 1;

                uvs[indexVert + 0] = new Vector2(1.0f, 0.0f);
                uvs[indexVert + 1] = new Vector2(0.0f, 0.0f);
                uvs[indexVert + 2] = new Vector2(1.0f, 1.0f);
                uvs[indexVert + 3] = new Vector2(0.0f, 1.0f);

                Vector2 treeDimesions = new Vector2(uvScale.x * instance.Scale.x, uvScale.y * instance.Scale.y);

                // uv2 holds each corner's offset from the tree: half the width to either side and
                // the height from 0 upward. For example, Scale (1,1) gives x of ±2.5 and y of 0 or
                // 10.
                uv2s[indexVert + 0] = new Vector2(-treeDimesions.x * 0.5f, 0.0f);
                uv2s[indexVert + 1] = new Vector2(treeDimesions.x * 0.5f, 0.0f);
                uv2s[indexVert + 2] = new Vector2(-treeDimesions.x * 0.5f, treeDimesions.y);
                uv2s[indexVert + 3] = new Vector2(treeDimesions.x * 0.5f, treeDimesions.y);

                ++treeIndex;
            }

            m.vertices = verts;
            m.normals = normals;
            m.triangles = tris;
            m.uv = uvs;
            m.uv2 = uv2s;
            m.colors = colors;

            // Replaces the bounds computed from the vertices with the box tracked in the loop.
            Bounds bounds = new Bounds();
            bounds.SetMinMax(minPoint, maxPoint);
            m.bounds = bounds;
        }
    }
}
