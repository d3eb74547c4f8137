/*
 * Pairs 3D tree objects with billboard materials by name prefix, starting from either list.
 * GetPairsByTree3D cuts each tree name at its last underscore and takes the first material that
 * starts with that prefix; trees with no match are left out. GetPairsByBillboard does the reverse
 * and keeps unmatched materials, with a null tree.
 */
using UnityEngine;
using System.Collections.Generic;

[ObfuscatorSkipMonoBehaviour]
public class TreeRepo : MonoBehaviour
{
    public struct TreePair
    {
        public GameObject Tree3D;
        public Material BillboardMaterial;
    }

	public List <GameObject> Trees3D;
	public List <Material> TreesBillboard;

	public List <TreePair> GetPairsByTree3D()
	{
		List <TreePair> sorted = new List <TreePair>();

		foreach (GameObject tree3d in Trees3D)
		{
			// Each name needs an underscore, since LastIndexOf returns -1 otherwise. Matching is
			// by prefix only: Oak_LOD0 gives Oak, which also matches a material named
			// OakLarge_Billboard.
			string treeName = tree3d.name.Substring(0, tree3d.name.LastIndexOf('_'));

            foreach (Material tbmat in TreesBillboard)
            {
               if (tbmat.name.StartsWith(treeName))
                {
                    TreePair data = new TreePair { Tree3D = tree3d, BillboardMaterial = tbmat };
                    sorted.Add(data);

                    break;
                }
            }
        }

		return sorted;
	}

	public List <TreePair> GetPairsByBillboard()
	{
		List <TreePair> sorted = new List <TreePair>();

		foreach (Material tbmat in TreesBillboard)
        {
            // Same underscore requirement applies to every billboard material name.
            string treeName = tbmat.name.Substring(0, tbmat.name.LastIndexOf('_'));
            bool found = false; 

            foreach (GameObject tree3d in Trees3D)
			{
				if (tree3d.name.StartsWith(treeName))
				{
                    TreePair data = new TreePair { Tree3D = tree3d, BillboardMaterial = tbmat };

                    found = true;
					sorted.Add(data);
					break;
				}
			}

            if (!found)
            {
                // Unmatched billboards are still returned with Tree3D null, so the result has one
                // entry per material.
                TreePair data = new TreePair { BillboardMaterial = tbmat };
                sorted.Add(data);
            }
        }

 		return sorted;

	}
}
