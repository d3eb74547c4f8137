/*
 * Buckets a triangle mesh into a uniform grid over X and Z, ignoring Y, to find candidate
 * triangles for box and segment queries. Build computes each triangle's bounds and the root
 * bounds, sizes the grid from gridResolution, and packs the per-cell triangle lists flat: the
 * triangles of cell c lie in mCellItems from cellsXstart[c] up to cellsXstart[c+1]. Protobuf
 * stores the bounds and grid sizes as members. Serialization hooks pack the vertices and the three
 * index arrays into one byte blob and unpack them afterwards. triangleBounds is null both after
 * Build and after deserialization, so queries then return every triangle in the touched cells
 * without a per-triangle test.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Core;
using dp;
using Point3 = Geometry.Vector3D;
using ProtoBuf;

namespace SpatialGrid
{
    [ProtoContract]
    public class TriangleGrid
    {
        /// <summary>
        /// Holds the packed arrays only while serialization or deserialization is in progress.
        /// </summary>
        [ProtoMember(1)]
        private byte[] serializedData;
        private Point3[] _vertexArray;
        private Box3[] triangleBounds;
        private Int32[] mCellItems;
        /// <summary>
        /// Start offsets into mCellItems, one per cell plus a final end offset.
        /// </summary>
        private Int32[] cellsXstart;
        private TriangleIndices[] _indexArray;
        /// <summary>
        /// Three vertex indices per triangle, stored flat in triangle order.
        /// </summary>
        internal Int32[] TriangleVertexIndices;
        [ProtoMember(6)]
        internal Box3 RootBounds;
        [ProtoMember(7)]
        private UInt16 cellsX;
        [ProtoMember(8)]
        private UInt16 cellsZ;
        [ProtoMember(9)]
        private double gridWidth;
        [ProtoMember(10)]
        private double gridHeight;
        /// <summary>
        /// Cell edge length in world units, applied on both X and Z.
        /// </summary>
        [ProtoMember(11)]
        private double gridResolution = 5d;

        public TriangleGrid()
        {
        }

        public TriangleGrid(Point3[] vertexArray, TriangleIndices[] indexArray, double gridResolution)
        {
            this.gridResolution = gridResolution;

            this.CopyInputs(vertexArray, indexArray);
            this.Build();
        }

        public Box3 GetBounds() => RootBounds;

        /// <summary>
        /// Drops every array; RootBounds and the grid sizes are kept.
        /// </summary>
        public void Clear()
        {
            _vertexArray = null;
            triangleBounds = null;
            _indexArray = null;
            cellsXstart = null;
            mCellItems = null;
            TriangleVertexIndices = null;
        }

        /// <summary>
        /// The inputs are copied into fresh arrays that Build reads.
        /// </summary>
        public void CopyInputs(Point3[] vertexArray, TriangleIndices[] indexArray)
        {
            _vertexArray = new Point3[vertexArray.Length];
            vertexArray.CopyTo(_vertexArray, 0);

            _indexArray = new TriangleIndices[indexArray.Length];
            indexArray.CopyTo(_indexArray, 0);
        }

        /// <summary>
        /// use the vertices & triangle indices to construct the grid
        /// </summary>
        public void Build()
        {
            // Each triangle's box is the per-axis min and max of its three vertices.
            triangleBounds = new Box3[_indexArray.Length];

            // The root box starts inverted at ±infinity so the first triangle sets it.
            RootBounds = new Box3(new Point3(double.PositiveInfinity, double.PositiveInfinity, double.PositiveInfinity), new Point3(double.NegativeInfinity, double.NegativeInfinity, double.NegativeInfinity));

            for (var i = 0; i < _indexArray.Length; i++)
            {
                Point3.Min(ref _vertexArray[_indexArray[i].I1], ref _vertexArray[_indexArray[i].I2], out triangleBounds[i].Min);
                Point3.Min(ref _vertexArray[_indexArray[i].I0], ref triangleBounds[i].Min, out triangleBounds[i].Min);

                Point3.Max(ref _vertexArray[_indexArray[i].I1], ref _vertexArray[_indexArray[i].I2], out triangleBounds[i].Max);
                Point3.Max(ref _vertexArray[_indexArray[i].I0], ref triangleBounds[i].Max, out triangleBounds[i].Max);

                Point3.Min(ref RootBounds.Min, ref triangleBounds[i].Min, out RootBounds.Min);
                Point3.Max(ref RootBounds.Max, ref triangleBounds[i].Max, out RootBounds.Max);
            }

            gridWidth = RootBounds.Max.X - RootBounds.Min.X;
            gridHeight = RootBounds.Max.Z - RootBounds.Min.Z;

            // Truncated cell count plus one. A width of 23 at resolution 5 gives 4 + 1 = 5 cells.
            // GetCell emits UInt16 cell ids, so cellsX × cellsZ has to fit in 65536 for the ids to
            // stay distinct.
            cellsX = (UInt16)((Int32)(gridWidth / gridResolution) + 1);
            cellsZ = (UInt16)((Int32)(gridHeight / gridResolution) + 1);

            List<GridCell> grid = new List<GridCell>();
            var numCells = cellsX * cellsZ;

            for (var i = 0; i < numCells; i++)
                grid.Add(new GridCell());

            UInt16[] cell;
            var cellsPerTriangle = 0;

            this.TriangleVertexIndices = new Int32[_indexArray.Length * 3];

            // Each triangle is listed in every cell its X/Z box overlaps, so one triangle can
            // appear in several cells.
            for (var i = 0; i < _indexArray.Length; i++)
            {
                cellsPerTriangle = GetCell(ref triangleBounds[i], out cell);
                for (var j = 0; j < cellsPerTriangle; j++)
                {
                    grid[cell[j]].Entries.Add(i);
                }

                TriangleVertexIndices[i * 3] = _indexArray[i].I0;
                TriangleVertexIndices[i * 3 + 1] = _indexArray[i].I1;
                TriangleVertexIndices[i * 3 + 2] = _indexArray[i].I2;
            }

            var cellTriangles = 0;
            for (var i = 0; i < grid.Count; i++)
            {
                if (grid[i].Entries.Count > 0)
                    cellTriangles += grid[i].Entries.Count;
            }

            mCellItems = new int[cellTriangles];
            // Prefix offsets. Cells holding 2, 0 and 3 triangles give cellsXstart 0, 2, 2, 5, and
            // an empty cell has equal start and end.
            cellsXstart = new int[grid.Count + 1];

            var helpIndex = 0;

            for (var i = 0; i < grid.Count; i++)
            {
                cellsXstart[i] = helpIndex;

                if (grid[i].Entries.Count > 0)
                {
                    for (var j = 0; j < grid[i].Entries.Count; j++)
                    {
                        mCellItems[helpIndex] = grid[i].Entries[j];
                        helpIndex++;
                    }
                }
            }

            cellsXstart[cellsXstart.Length - 1] = helpIndex;

            grid.Clear();
            grid = null;

            // Once the grid is packed the index array and triangle boxes are released, so queries
            // skip the per-triangle test.
            _indexArray = null;
            triangleBounds = null;
        }

        /// <summary>
        /// determines the cells of a given bounding box
        /// 
        /// </summary>
        /// <param name="bounds"></param>
        /// <param name="cells"></param>
        /// <returns>number of cells the box is in</returns>
        private Int32 GetCell(ref Box3 bounds, out UInt16[] cells)
        {
            cells = null;

            var minCellX = (Int32)((bounds.Min.X - RootBounds.Min.X) / gridResolution);
            var maxCellX = (Int32)((bounds.Max.X - RootBounds.Min.X) / gridResolution);
            var minCellZ = (Int32)((bounds.Min.Z - RootBounds.Min.Z) / gridResolution);
            var maxCellZ = (Int32)((bounds.Max.Z - RootBounds.Min.Z) / gridResolution);

            minCellX = Math.Max(minCellX, 0);
            minCellZ = Math.Max(minCellZ, 0);

            maxCellX = Math.Min(maxCellX, cellsX - 1);
            maxCellZ = Math.Min(maxCellZ, cellsZ - 1);

            var cellcount = 0;

            var numCells = (maxCellZ + 1 - minCellZ) * (maxCellX + 1 - minCellX);

            if (numCells > 0)
            {
                cells = new UInt16[numCells];

                for (var i = minCellZ; i <= maxCellZ; i++)
                {
                    for (var j = minCellX; j <= maxCellX; j++)
                    {
                        cells[cellcount] = (UInt16)(i * cellsX + j);
                        cellcount++;
                    }
                }
            }

            return cellcount;
        }

        /// <summary>
        /// fills a list with triangles. the triangles are determined by the grid-cells.
        /// </summary>
        /// <param name="triindexlist"></param>
        /// <param name="boundingbox"></param>
        /// <returns></returns>
        public Int32 QueryBounds(List<Int32> triindexlist, ref Box3 boundingbox)
        {
            if (mCellItems.Length == 0)
                return 0;

            var addedTriangles = 0;

            UInt16[] cells;
            var numCells = GetCell(ref boundingbox, out cells);

            if (numCells <= 0)
                return 0;

            foreach (var cellID in cells)
            {
                // Skips ids at or past the final offset slot.
                if (cellID >= cellsXstart.Length - 1)
                    continue;

                var startIndex = cellsXstart[cellID];
                // Despite its name this holds the cell's triangle count, not an end index.
                var endIndex = cellsXstart[cellID + 1] - cellsXstart[cellID];
                for (var i = 0; i < endIndex; i++)
                {
                    if (triangleBounds != null)
                    {
                        if (triangleBounds[mCellItems[startIndex + i]].Contains(ref boundingbox) != ContainmentType.Disjoint)
                        {
                            triindexlist.Add(mCellItems[startIndex + i]);
                            addedTriangles++;
                        }
                    }
                    else
                    {
                        triindexlist.Add(mCellItems[startIndex + i]);
                        addedTriangles++;
                    }
                }
            }

            return addedTriangles;
        }

        /// <summary>
        /// Builds the axis-aligned box spanning point to point + direction and walks its cells like
        /// QueryBounds. When triangle boxes are present, a triangle counts only if its box meets
        /// that segment.
        /// </summary>
        public Int32 QueryBox(List<Int32> triindexlist, Point3 point, Point3 direction)
        {
            if (mCellItems.Length == 0)
                return 0;

            var addedTriangles = 0;
            var boundingbox = new Box3();

            // create new boundingbox/cube between two points
            var p2 = point + direction;
            if (point.X < p2.X)
            {
                boundingbox.Min.X = point.X;
                boundingbox.Max.X = p2.X;
            }
            else
            {
                boundingbox.Min.X = p2.X;
                boundingbox.Max.X = point.X;
            }

            if (point.Y < p2.Y)
            {
                boundingbox.Min.Y = point.Y;
                boundingbox.Max.Y = p2.Y;
            }
            else
            {
                boundingbox.Min.Y = p2.Y;
                boundingbox.Max.Y = point.Y;
            }

            if (point.Z < p2.Z)
            {
                boundingbox.Min.Z = point.Z;
                boundingbox.Max.Z = p2.Z;
            }
            else
            {
                boundingbox.Min.Z = p2.Z;
                boundingbox.Max.Z = point.Z;
            }

            UInt16[] cells;
            var numCells = GetCell(ref boundingbox, out cells);

            if (numCells <= 0)
                return 0;

            foreach (var cellID in cells)
            {
                if (cellID >= cellsXstart.Length - 1)
                    continue;

                var startIndex = cellsXstart[cellID];
                var endIndex = cellsXstart[cellID + 1] - cellsXstart[cellID];
                for (var j = 0; j < endIndex; j++)
                {
                    if (triangleBounds != null)
                    {
                        if (triangleBounds[mCellItems[startIndex + j]].SegmentIntersect(ref point, ref direction))
                        {
                            triindexlist.Add(mCellItems[startIndex + j]);
                            addedTriangles++;
                        }
                    }
                    else
                    {
                        triindexlist.Add(mCellItems[startIndex + j]);
                        addedTriangles++;
                    }
                }
            }

            return addedTriangles;
        }

        /// <summary>
        /// No bounds check; the index must lie within the vertex array.
        /// </summary>
        public Point3 GetVertex(Int32 vertexIndex) => _vertexArray[vertexIndex];

        public void GetVertex(Int32 vertexIndex, out Point3 vertex)
        {
            vertex = _vertexArray[vertexIndex];
        }

        #region Serialized

        /// <summary>
        /// Three entries per triangle, so 30 entries give 10 triangles.
        /// </summary>
        public Int32 GetTriangleCount() => TriangleVertexIndices.Length / 3;

        #region Serialization Helpers

        /// <summary>
        /// Reads an Int32 count followed by that many X, Y, Z doubles of 8 bytes each, in
        /// BitConverter's byte order, and advances offset past them.
        /// </summary>
        private static Point3[] DeserializeVertexArray(byte[] data, ref Int32 offset)
        {
            var size = BitConverter.ToInt32(data, offset);
            offset += sizeof(Int32);

            var array = new Point3[size];
            var fieldSize = 8 + 8 + 8;
            for (var i = 0; i < array.Length; i++)
            {
                array[i].X = BitConverter.ToDouble(data, offset + 0);
                array[i].Y = BitConverter.ToDouble(data, offset + 8);
                array[i].Z = BitConverter.ToDouble(data, offset + 16);

                offset += fieldSize;
            }

            return array;
        }

        /// <summary>
        /// Reads an Int32 count followed by that many raw Int32 values copied in one block.
        /// </summary>
        private static Int32[] DeserializeIntArray(byte[] data, ref Int32 offset)
        {
            var fieldSize = 4;
            var count = BitConverter.ToInt32(data, offset);
            offset += fieldSize;

            var array = new Int32[count];
            Buffer.BlockCopy(data, offset, array, 0, fieldSize * count);
            offset += fieldSize * count;

            return array;
        }

        /// <summary>
        /// Writes the same layout that DeserializeVertexArray reads: a count, then 24 bytes per
        /// vertex.
        /// </summary>
        private static void SerializeVertexArray(Point3[] src, byte[] data, ref Int32 offset)
        {
            var sInt = 4;
            // num elem
            Array.Copy(BitConverter.GetBytes(src.Length), 0, data, offset, sInt);
            offset += sInt;

            if (src.Length > 0)
            {
                for (var i = 0; i < src.Length; i++)
                {
                    // x
                    var tmp = BitConverter.GetBytes(src[i].X);
                    Buffer.BlockCopy(tmp, 0, data, offset, tmp.Length);
                    offset += tmp.Length;

                    // y
                    tmp = BitConverter.GetBytes(src[i].Y);
                    Buffer.BlockCopy(tmp, 0, data, offset, tmp.Length);
                    offset += tmp.Length;
                    // z
                    tmp = BitConverter.GetBytes(src[i].Z);
                    Buffer.BlockCopy(tmp, 0, data, offset, tmp.Length);
                    offset += tmp.Length;
                }
            }
        }

        /// <summary>
        /// Writes the same layout that DeserializeIntArray reads: a count, then 4 bytes per value.
        /// </summary>
        private static void SerializeIntArray(Int32[] src, byte[] data, ref Int32 offset)
        {
            var sInt = 4;

            // no elements
            Array.Copy(BitConverter.GetBytes(src.Length), 0, data, offset, sInt);
            offset += sInt;

            if (src.Length > 0)
            {
                var sizeInt = 4;
                Buffer.BlockCopy(src, 0, data, offset, sizeInt * src.Length);
                offset += sizeInt * src.Length;
            }
        }

        /// <summary>
        /// 4 bytes of count plus the payload; 10 vertices take 244 bytes and 10 ints take 44.
        /// </summary>
        private static Int32 SerializedSize(Point3[] src) => 24 * src.Length + 4;

        private static Int32 SerializedSize(Int32[] src) => 4 * src.Length + 4;

        #endregion

        /// <summary>
        /// Serializer callbacks fill serializedData just before it is written and clear it once
        /// writing finishes.
        /// </summary>
        [OnSerializing]
        private void SerializeOnSerializing()
        {
            this.serializedData = Serialize();
        }

        [OnSerialized]
        private void SerializeOnSerialized()
        {
            serializedData = null;
        }

        [OnDeserialized]
        private void SerializeOnDeserialized()
        {
            // Logs the blob size in megabytes before it is unpacked and released.
            Globals.TraceCategoryMessage(LogCat.PHYSICS, "JGrid Size: " + serializedData.Length / (1024 * 1024f) + "MB", null);

            Deserialize(this.serializedData);
            this.serializedData = null;
        }

        /// <summary>
        /// The write order here (vertices, cell items, cell offsets, triangle indices) is the order
        /// Deserialize reads back, so both must change together.
        /// </summary>
        private Byte[] Serialize()
        {
            Int32 size = SerializedSize(_vertexArray);
            size += SerializedSize(mCellItems);
            size += SerializedSize(cellsXstart);
            size += SerializedSize(TriangleVertexIndices);

            Byte[] data = new Byte[size];

            Int32 offset = 0;
            SerializeVertexArray(_vertexArray, data, ref offset);

            SerializeIntArray(mCellItems, data, ref offset);
            SerializeIntArray(cellsXstart, data, ref offset);
            SerializeIntArray(TriangleVertexIndices, data, ref offset);

            return data;
        }

        private void Deserialize(byte[] data)
        {
            Int32 offset = 0;

            _vertexArray = DeserializeVertexArray(data, ref offset);

            mCellItems = DeserializeIntArray(data, ref offset);
            cellsXstart = DeserializeIntArray(data, ref offset);
            TriangleVertexIndices = DeserializeIntArray(data, ref offset);
        }

        #endregion

        /// <summary>
        /// Triangle list for one cell, used only while Build packs the grid.
        /// </summary>
        private class GridCell
        {
            public List<int> Entries = new List<int>();
        }
    }
}
