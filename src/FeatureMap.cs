/*
 * Reads a texture's colors at world positions on the X/Z plane. Initialize takes the texture,
 * either assigned directly or from a TextureSwitchAndLoad, and measures the world-space X/Z
 * bounding box of the object's mesh. TrySample maps a position inside that box to a pixel,
 * optionally mirrored per axis, and returns either that pixel or a bilinear blend of four. Awake
 * runs Initialize itself only when no TextureSwitchAndLoad is assigned.
 */
using UnityEngine;

[ObfuscatorSkipMonoBehaviour]
public class FeatureMap : MonoBehaviour
{
    public Texture2D Bitmap;
    public TextureSwitchAndLoad TextureSwitchAndLoad;
    protected int rows;
    protected Geometry.Vector2d pixelsPerUnit;
    protected int columns;
    protected Geometry.Vector2d maxCorner;
    protected Geometry.Vector2d minCorner;
    protected Geometry.Vector2d originCopy;
    protected int unusedCounter;
    protected double extentY;
    protected Geometry.Vector2d cellSize;
    protected double extentX;
    /// <summary>
    /// Both default to true. Each mirrors the pixel index on its axis, so the box's min edge maps
    /// to the texture's last column or row.
    /// </summary>
    public bool FlipHorizontal = true;
    public bool FlipVertical = true;
    public string Name = "FeatureMap";
    protected Color outsideColor = new Color(-1f, -1f, -1f);

    /// <summary>
    /// With a TextureSwitchAndLoad assigned, Initialize is not run here, and the bounds stay zero
    /// until other code calls it.
    /// </summary>
    public void Awake()
    {
        if (this.TextureSwitchAndLoad == null)
        {
            this.Initialize();
        }
    }

    /// <summary>
    /// The position's X and Z become the 2D coordinates; Y is ignored.
    /// </summary>
    public bool TrySample(Geometry.Vector3D position, out Color color, bool interpolate = false)
    {
        return this.TrySample(new Geometry.Vector2d(position.X, position.Z), out color, interpolate);
    }

    public bool TrySample(Geometry.Vector2d position, out Color color, bool interpolate = false)
    {
        // When the runtime flag allows missing maps and there is no bitmap, every position samples
        // as opaque white and succeeds.
        if (Core.Globals.IsRuntimeFlagEnabled(App.Serialization.FeatureFlags.AllowMissingFeatureMaps) && this.Bitmap == null)
        {
            color = Color.white;
            return true;
        }
        color = default(Color);
        // The range is half-open: min edges are inside and max edges outside. With all corners
        // still zero, every position fails here.
        if (position.X < this.minCorner.X || position.X >= this.maxCorner.X || position.Y < this.minCorner.Y || position.Y >= this.maxCorner.Y)
        {
            return false;
        }
        // Example: a box spanning X 0 to 100 with 200 columns puts X = 25 at pixel 50.0. With
        // FlipHorizontal this becomes |50 − 199| = 149.
        double pixelX = (position.X - this.minCorner.X) / this.extentX * this.columns;
        double pixelY = (position.Y - this.minCorner.Y) / this.extentY * this.rows;
        if (this.FlipHorizontal)
        {
            pixelX = Scheduling.MathUtil.Abs(pixelX - (double)(this.Bitmap.width - 1));
        }
        if (this.FlipVertical)
        {
            pixelY = Scheduling.MathUtil.Abs(pixelY - (double)(this.Bitmap.height - 1));
        }
        int column = (int)pixelX;
        int row = (int)pixelY;
        if (column < 0 || column >= this.columns || row < 0 || row >= this.rows)
        {
            Core.Globals.ReportError("FeatureMap::GetFeature() bad coords", null);
            return false;
        }
        double fractionX = pixelX - (double)column;
        double fractionY = pixelY - (double)row;
        if (interpolate)
        {
            // samples is indexed [x offset, y offset]. On the last column or row, a missing
            // neighbour repeats an existing sample, so reads clamp to the edge.
            Color[,] samples = new Color[2, 2];
            samples[0, 0] = this.Bitmap.GetPixel(column, row);
            if (column < this.columns - 1)
            {
                samples[1, 0] = this.Bitmap.GetPixel(column + 1, row);
            }
            else
            {
                samples[1, 0] = samples[0, 0];
            }
            if (column < this.columns - 1 && row < this.rows - 1)
            {
                samples[1, 1] = this.Bitmap.GetPixel(column + 1, row + 1);
            }
            else
            {
                samples[1, 1] = samples[1, 0];
            }
            if (row < this.rows - 1)
            {
                samples[0, 1] = this.Bitmap.GetPixel(column, row + 1);
            }
            else
            {
                samples[0, 1] = samples[0, 0];
            }
            // Indices 0 to 3 of Unity's Color are r, g, b and a. Each channel is blended along X
            // first, then along Y, using the fractions left after flipping.
            for (int i = 0; i < 4; i++)
            {
                double bottom = (1.0 - fractionX) * samples[0, 0][i] + fractionX * samples[1, 0][i];
                double top = (1.0 - fractionX) * samples[0, 1][i] + fractionX * samples[1, 1][i];
                color[i] = (float)((1.0 - fractionY) * bottom + fractionY * top);
            }
        }
        else
        {
            color = this.Bitmap.GetPixel(column, row);
        }
        return true;
    }

    public void Initialize()
    {
        GameObject gameObject = base.gameObject;
        if (this.TextureSwitchAndLoad != null)
        {
            this.Bitmap = this.TextureSwitchAndLoad.Texture;
        }
        if (this.Bitmap == null)
        {
            Core.Globals.AssertFail("FeatureMap: Bitmap is missing");
            return;
        }
        this.columns = this.Bitmap.width;
        this.rows = this.Bitmap.height;
        // Returning early here leaves the corners as they were before the call.
        MeshFilter component = gameObject.GetComponent<MeshFilter>();
        if (component == null)
        {
            Core.Globals.AssertFail("FeatureMap: mapObject doesn't contain a MeshFilter");
            return;
        }
        // The first vertex, transformed to world space, seeds both corners. Every later vertex can
        // then widen the X/Z box.
        Geometry.Vector3D vertex = new Geometry.Vector3D(gameObject.transform.TransformPoint(component.sharedMesh.vertices[0]));
        this.minCorner.X = (this.maxCorner.X = vertex.X);
        this.minCorner.Y = (this.maxCorner.Y = vertex.Z);
        for (int i = 1; i < component.sharedMesh.vertices.Length; i++)
        {
            vertex = new Geometry.Vector3D(gameObject.transform.TransformPoint(component.sharedMesh.vertices[i]));
            if (vertex.X > this.maxCorner.X)
            {
                this.maxCorner.X = vertex.X;
            }
            if (vertex.X < this.minCorner.X)
            {
                this.minCorner.X = vertex.X;
            }
            if (vertex.Z > this.maxCorner.Y)
            {
                this.maxCorner.Y = vertex.Z;
            }
            if (vertex.Z < this.minCorner.Y)
            {
                this.minCorner.Y = vertex.Z;
            }
        }
        this.originCopy = this.minCorner;
        // These are the world size of one pixel and its inverse. Example: a 100-unit extent over
        // 200 pixels gives 0.5 units per pixel and 2 pixels per unit.
        this.cellSize.X = (this.maxCorner.X - this.minCorner.X) / (double)this.Bitmap.width;
        this.cellSize.Y = (this.maxCorner.Y - this.minCorner.Y) / (double)this.Bitmap.height;
        this.pixelsPerUnit.X = 1.0 / this.cellSize.X;
        this.pixelsPerUnit.Y = 1.0 / this.cellSize.Y;
        this.extentX = this.maxCorner.X - this.minCorner.X;
        this.extentY = this.maxCorner.Y - this.minCorner.Y;
    }
}
