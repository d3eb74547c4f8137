using Core;
using System.Collections.Generic;
using UnityEngine;

public class LodGrid : MonoBehaviour
{
    public static Transform CameraTransform;

    private Transform single, merged;
    private int offsetX = 0;
    private int offsetY = 0;
    private CellGrid grid = new CellGrid();

    public float CellSize = 100;
    public float HighRadius = 300;
    public float LowRadius = 800;

    private bool isInEditor = false;

    public void RegisterChild(Transform transform)
    {
        var item = new GridEntry();
        item.position = new Vector2(transform.position.x, transform.position.z);
        item.children = new GameObject[transform.childCount];
        item.gameObject = transform.gameObject;

        List<GameObject> tempList = new List<GameObject>();
        for (int i = 0; i < transform.childCount; i++)
        {
            int index = 0;
            Transform child = transform.GetChild(i);
            string indexStr = child.name.Substring(transform.GetChild(i).name.Length - 1, 1);
            if (int.TryParse(indexStr, out index))
            {
                if (index < item.children.Length)
                    item.children[index] = child.gameObject;

                while (tempList.Count < index + 1)
                    tempList.Add(null);

                tempList[index] = child.gameObject;
            }
        }
        if (tempList.Count != transform.childCount)
            item.children = tempList.ToArray();

        if (transform.childCount == 0 && tempList.Count == 0)
        {
            tempList.Add(transform.gameObject);
            item.children = tempList.ToArray();
        }


        int cx = GetCellX(item.position.x);
        int cy = GetCellY(item.position.y);
        if (cx < 0 || cy < 0)
        {
            if (cx < 0)
            {
                grid.SetWidth(grid.GetWidth() - cx);
                grid.Shift(-cx, 0);
                offsetX -= cx;
            }
            if (cy < 0)
            {
                grid.SetHeight(grid.GetHeight() - cy);
                grid.Shift(0, -cy);
                offsetY -= cy;
            }
            cx = GetCellX(item.position.x);
            cy = GetCellY(item.position.y);
        }
        if (cx >= grid.GetWidth())
            grid.SetWidth(cx + 1);
        if (cy >= grid.GetHeight())
            grid.SetHeight(cy + 1);

        var gridItem = grid.GetCell(cx, cy) as LodCell;
        if (gridItem == null)
        {
            gridItem = new LodCell();
            gridItem.lodLevel = 0;
            grid.SetCell(cx, cy, gridItem);
        }
        gridItem.Entries.Add(item);    //add to grid
    }

    public void OnNameSet(string assetBundleName)
    {

    }

    public Vector2 CellCenter(int x, int y)
    {
        float wx = (x - offsetX) * CellSize + CellSize * 0.5f;
        float wy = (y - offsetY) * CellSize + CellSize * 0.5f;
        return new Vector2(wx, wy);
    }

    public float GetCellSize()
    {
        return CellSize;
    }

    //find objects in circle
    public List<GameObject> GetObjectsInRadius(Vector2 pos, float radius)
    {
        List<GameObject> items = new List<GameObject>();

        int x1 = GetCellX(pos.x - radius);
        int x2 = GetCellX(pos.x + radius);

        int y1 = GetCellY(pos.y - radius);
        int y2 = GetCellY(pos.y + radius);

        float radius_sqr = radius * radius;

        for (int x = x1; x <= x2; x++)
            for (int y = y1; y <= y2; y++)
            {
                var gridItem = grid.GetCell(x, y) as LodCell;
                if (gridItem != null)
                {
                    foreach (GridEntry item in gridItem.Entries)
                    {
                        if ((pos - item.position).SqrMagnitude() < radius_sqr)
                            items.Add(item.gameObject);
                    }
                }
            }

        return items;
    }

    public Transform GetMergedRoot()
    {
        return merged;
    }

    //call rebuild to fix everything or if runmode is changed
    public void Rebuild(bool forceRebuild = false)
    {
        //restore grid from saved state or rebuild
        grid = new CellGrid();
        var childrenToReparent = new List<Transform>();

        for (int i = 0; i < gameObject.transform.childCount; i++)
        {
            var child = gameObject.transform.GetChild(i);
            bool isSpecial = false;

            //get single or merged child
            if (child.name.Equals("single"))
            {
                single = child;
                isSpecial = true;
            }

            if (child.name.Equals("merged"))
            {
                merged = child;

                isSpecial = true;
            }

            //move every child which is not single or merged to temporary list
            if (!isSpecial)
                childrenToReparent.Add(child);

            //just a little house keeping
            var lod = child.gameObject.GetComponent<Lod>();
            if (lod != null)
                DestroyImmediate(lod);

            //just a little house keeping
            var lodg = child.gameObject.GetComponent<LODGroup>();
            if (lodg != null)
                DestroyImmediate(lodg);
        }

        if (single == null)
        {
            var temp = new GameObject("single");
            temp.transform.parent = this.gameObject.transform;
            single = temp.transform;
        }

        if (merged == null)
        {
            var temp = new GameObject("merged");
            temp.transform.parent = this.gameObject.transform;
            merged = temp.transform;
        }

        //move necesairy childs to grid
        int nr_childs_moved = 0;
        foreach (var child in childrenToReparent)
        {
#if UNITY_EDITOR
            if (nr_childs_moved % 50 == 0)
                UnityEditor.EditorUtility.DisplayProgressBar("Building Grid", "Processing Object...", nr_childs_moved / (float)childrenToReparent.Count);      //fancy progress bar
#endif
            if (child.name.StartsWith("grid"))
                child.parent = merged;
            else
                child.parent = single;
            nr_childs_moved++;
        }
#if UNITY_EDITOR
        UnityEditor.EditorUtility.ClearProgressBar();
#endif

        if (!Application.isPlaying && !forceRebuild)
        {
            isInEditor = true;  //editor mode

            CalculateGrid();
        }
        else if (merged.childCount > 0) //if grid already builded
            BuildFromMerged(); //use merged
        else
            CalculateGrid();    //use single
    }

    public void ClearMerged()
    {
        while (merged.childCount > 0)
        {
            DestroyImmediate(merged.GetChild(0).gameObject);
        }
    }

    void CalculateGrid()
    {
        //find max cell range based on single children
        Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
        Vector2 max = new Vector2(float.MinValue, float.MinValue);
        for (int i = single.childCount - 1; i >= 0; i--)
        {
            var child = single.GetChild(i);
            min.x = Mathf.Min(min.x, child.position.x);
            min.y = Mathf.Min(min.y, child.position.z);
            max.x = Mathf.Max(max.x, child.position.x);
            max.y = Mathf.Max(max.y, child.position.z);
        }

        offsetX = (int)(-min.x / CellSize);
        offsetY = (int)(-min.y / CellSize);

        int width = (int)((max.x - min.x) / CellSize) + 1;
        int height = (int)((max.y - min.y) / CellSize) + 1;

        //enlarge grid
        grid.SetWidth(width);
        grid.SetHeight(height);

        //from single to grid
        for (int i = single.childCount - 1; i >= 0; i--)
        {
#if UNITY_EDITOR
            if (isInEditor && i % 50 == 0)
                UnityEditor.EditorUtility.DisplayProgressBar("Calculating Grid", "Processing Object...", 1 - (i / (float)single.childCount));
#endif
            var child = single.GetChild(i);
            RegisterChild(child);
        }

#if UNITY_EDITOR
        if (isInEditor)
            UnityEditor.EditorUtility.ClearProgressBar();
#endif
    }

    void ClearTreeAndSingle()
    {
        while (single.childCount > 0)
        {
            while (single.GetChild(0).childCount > 0)
                DestroyImmediate(single.GetChild(0).GetChild(0).gameObject);
            DestroyImmediate(single.GetChild(0).gameObject);
        }
    }

    void SetSingle(LodCell item, int index)
    {
        if (item.Levels != null && item.Levels.Length > 0)
        {
            for (int lodI = 0; lodI < item.Levels.Length; lodI++)
                for (int i = 0; i < item.Levels[lodI].items.Count; i++)
                {
                    item.Levels[lodI].items[i].renderer.enabled = lodI == index;
                    item.Levels[lodI].items[i].renderer.castShadows = lodI == 0 ? true : false;
                    item.Levels[lodI].items[i].renderer.receiveShadows = false;
                }
        }
        else if (item.Entries != null)
        {
            foreach (GridEntry it in item.Entries)
            {
                for (int j = 0; j < it.children.Length; j++) //structurePartCount
                    if (it.children[j] != null)
                        it.children[j].GetComponent<Renderer>().enabled = j == index;
            }
        }
        else
            Globals.LogDefault("cell contains no single or merged items");
    }

    void SetCells(Vector2 camPos, Vector2 camDir, bool prepBuild = false)
    {
        float hrSqr = (HighRadius + GetCellSize() * 0.5f) * (HighRadius + GetCellSize() * 0.5f);  //half cell offset
        float lrSqr = (LowRadius + GetCellSize() * 0.5f) * (LowRadius + GetCellSize() * 0.5f);    //different quadratic distances are needed

        for (int i = 0; i < grid.GetWidth(); i++)
        {
            for (int j = 0; j < grid.GetHeight(); j++)
            {
                var item = grid.GetCell(i, j) as LodCell;

                if (item == null)
                    continue;

                Vector2 cellPos = CellCenter(i, j);

                float distSqr = (camPos - cellPos).SqrMagnitude();

                int newState = 0;

                if (distSqr > hrSqr)//far away
                    newState = distSqr > lrSqr ? 2 : 1;

                if (item.Levels != null && item.Levels.Length == 1)
                    newState = distSqr > lrSqr ? 1 : 0;

                //back face culling
                float dot = Vector2.Dot(camDir, cellPos - camPos);

                if (dot < -CellSize * 1.5)
                    newState = 2;

                if (item.lodLevel != newState || prepBuild)
                {
                    item.lodLevel = newState;
                    SetSingle(item, newState);
                }
            }
        }
    }

    int GetCellX(float x)
    {
        return (int)(x / CellSize) + offsetX;
    }

    int GetCellY(float y)
    {
        return (int)(y / CellSize) + offsetY;
    }

    void BuildFromMerged()
    {
        List<CellItemInfo> mergedLods = new List<CellItemInfo>();

        Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
        Vector2 max = new Vector2(float.MinValue, float.MinValue);

        int maxLods = 0;

        for (int i = merged.childCount - 1; i >= 0; i--)
        {
            var mergedLod = ParseCellName(merged.GetChild(i).gameObject);
            if (mergedLod == null)
            {
                Globals.ReportError("error, could not parse merged cell name " + merged.GetChild(i).name, null);
                continue;
            }
            min.x = Mathf.Min(min.x, mergedLod.gameObject.GetComponent<Renderer>().bounds.center.x - CellSize * 0.5f);
            min.y = Mathf.Min(min.y, mergedLod.gameObject.GetComponent<Renderer>().bounds.center.z - CellSize * 0.5f);
            max.x = Mathf.Max(max.x, mergedLod.gameObject.GetComponent<Renderer>().bounds.center.x + CellSize * 0.5f);
            max.y = Mathf.Max(max.y, mergedLod.gameObject.GetComponent<Renderer>().bounds.center.z + CellSize * 0.5f);
            maxLods = System.Math.Max(maxLods, mergedLod.levelIndex + 1);
            mergedLods.Add(mergedLod);
        }

        offsetX = (int)(-min.x / CellSize);
        offsetY = (int)(-min.y / CellSize);

        int width = (int)((max.x - min.x) / CellSize) + 1;
        int height = (int)((max.y - min.y) / CellSize) + 1;
        //enlarge grid
        grid.SetWidth(width);
        grid.SetHeight(height);
        
        int nrAdded = 0;
        foreach (var mergedLod in mergedLods)
        {
#if UNITY_EDITOR
            if (isInEditor && nrAdded % 50 == 0)
                UnityEditor.EditorUtility.DisplayProgressBar("Building Grid", "Processing Object...", 1 - (nrAdded / (float)mergedLods.Count));
#endif
            //calculate grid points based on cell name and add
            int index_x = mergedLod.cellX;
            int index_y = mergedLod.cellY;
            var item = grid.GetCell(index_x, index_y) as LodCell;

            if (item == null)
            {
                item = new LodCell();
                item.Levels = new LodLevel[maxLods];
                for (int i = 0; i < maxLods; i++)
                {
                    item.Levels[i] = new LodLevel();
                    item.Levels[i].items = new List<GameObject>();
                }
                item.lodLevel = 0;
            }

            item.Levels[mergedLod.levelIndex].items.Add(mergedLod.gameObject);
            grid.SetCell(index_x, index_y, item);
            nrAdded++;
        }

#if UNITY_EDITOR
        if (isInEditor)
           UnityEditor.EditorUtility.ClearProgressBar();
#endif
    }

    public CellItemInfo ParseCellName(GameObject merged)
    {
        CellItemInfo outputInfo = new CellItemInfo();

        string[] split = merged.name.Split('_');
        if (split.Length != 4)
        {
            Globals.ReportError("naming does not match convention", null);
            return null;
        }
        string[] coords = split[0].Substring(5, (split[0].Length - 6)).Split('-');
        string variant = split[1].Remove(0, 3);
        string part = split[2].Remove(0, 4);
        string lod = split[3].Remove(0, 3);

        if (!int.TryParse(coords[0], out outputInfo.cellX)) return null;
        if (!int.TryParse(coords[1], out outputInfo.cellY)) return null;
        if (!int.TryParse(variant, out outputInfo.variant)) return null;
        if (!int.TryParse(part, out outputInfo.part)) return null;
        if (!int.TryParse(lod, out outputInfo.levelIndex)) return null;
        outputInfo.gameObject = merged;
        return outputInfo;
    }

    //no LODS, only simple activate/deactivation
    public void SetRenderersEnabled(bool state)
    {
        for (int i = 0; i < grid.GetWidth(); i++)
        {
            for (int j = 0; j < grid.GetHeight(); j++)
            {
                var item = grid.GetCell(i, j) as LodCell;

                if (item == null)
                    continue;

                if (item.Entries == null)
                    continue;

                item.lodLevel = 0;


                foreach (GridEntry it in item.Entries)
                {
                    for (int childIndex = 0; childIndex < it.children.Length; childIndex++)
                        if (it.children[childIndex] != null)
                        {
                            it.children[childIndex].GetComponent<Renderer>().enabled = childIndex == 0 ? state : false;
                        }
                }
            }
        }
    }

    public class LodCell
    {
        public LodLevel[] Levels;
        public int lodLevel;
        public List<GridEntry> Entries = new List<GridEntry>();
    }

    public class CellItemInfo
    {
        public GameObject gameObject;
        public int levelIndex;
        public int variant;
        public int part;
        public int cellX;
        public int cellY;
    }

    public class CellGrid
    {
        private List<List<object>> cells;
        private int width;
        private int height;

        public CellGrid()
        {
            cells = new List<List<object>>();
            width = 0;
            height = 0;
        }

        public object GetCell(int x, int y)
        {
            if (x >= 0 && y >= 0 && x < width && y < height)
                return cells[x][y];

            Globals.ReportError("Grid.Get() coordinates " + x + "/" + y + "out of bounds (" + width + "/" + height + ")", null);
            return null;
        }

        public int GetWidth()
        {
            return width;
        }

        public int GetHeight()
        {
            return height;
        }

        public void Shift(int dx, int dy)
        {
            for (int y = 0; y < height; y++)
                if (dx > 0)
                {
                    for (int x = width - 1; x >= dx; x--)
                        cells[x][y] = cells[x - dx][y];
                    for (int x = 0; x < dx && x < width; x++)
                        cells[x][y] = null;
                }
                else if (dx < 0)
                {
                    for (int x = 0; x < width + dx; x++)
                        cells[x][y] = cells[x - dx][y];
                }

            for (int x = 0; x < width; x++)
                if (dy > 0)
                {
                    for (int y = height - 1; y >= dy; y--)
                        cells[x][y] = cells[x][y - dy];
                    for (int y = 0; y < dy && y < height; y++)
                        cells[x][y] = null;
                }
                else if (dy < 0)
                {
                    for (int y = 0; y < height + dy; y++)
                        cells[x][y] = cells[x][y - dy];
                }
        }

        public void SetWidth(int value)
        {
            if (value < 0)
                return;

            if (value > width)
            {
                cells.Capacity = value;
                for (int x = width; x < value; x++)
                {
                    cells.Add(new List<object>());
                    cells[x].Capacity = height;
                    for (int y = 0; y < height; y++)
                        cells[x].Add(null);
                }
            }
            else if (value < width)
                cells.RemoveRange(value, width - value);

            width = value;
        }

        public void SetHeight(int value)
        {
            if (value < 0)
                return;

            if (value > height)
            {
                for (int x = 0; x < width; x++)
                {
                    cells[x].Capacity = value;
                    for (int y = height; y < value; y++)
                        cells[x].Add(null);
                }
            }
            else if (value < height)
            {
                for (int x = 0; x < width; x++)
                    cells[x].RemoveRange(value, height - value);
            }

            height = value;
        }

        public void SetCell(int x, int y, object value)
        {
            if (x >= 0 && y >= 0 && x < width && y < height)
                cells[x][y] = value;
            else
                Globals.ReportError("Grid.Set coordinates out of bounds", null);
        }
    }

    public struct LodLevel
    {
        public List<GameObject> items;
    }

    public struct GridEntry
    {
        public GameObject[] children;
        public GameObject gameObject;
        public Vector2 position;
    }
}
