/*
 * Accumulates surface samples into a state, a summed normal vector, a grid of depth flags per axis
 * and a running average colour. combine folds a sample in only when its state matches.
 * NormalDirection is derived from the summed vector on first read and then cached, so later
 * combine calls leave it unchanged unless the setter resets it. ToString packs the state, the
 * direction and the depth bits of the direction's axis into a string key.
 */
using UnityEngine;

public class WorldInfo
{
    /// <summary>
    /// A value of zero is treated as not yet computed and filled by the getter.
    /// </summary>
    private NormalDirectionT normalDirection;
    private Vector3 normalVector;
    /// <summary>
    /// Row is the axis (0 for x, 1 for y, 2 for z) and column a depth value 0 to 2 seen on that
    /// axis; any depth outside 0 to 2 throws when stored.
    /// </summary>
    public bool[,] Depth;
    public WorldStateT state;
    public Color color;
    /// <summary>
    /// Number of colours averaged so far; stays 0 for objects built without a colour.
    /// </summary>
    private int colorCombiningCount;

    public NormalDirectionT NormalDirection
    {
        get
        {
            if (normalDirection == 0)
            {
                normalDirection = GetNormalDirectionT(ref normalVector);
            }
            return normalDirection;
        }
        set
        {
            normalDirection = value;
        }
    }

    public WorldInfo(WorldStateT state)
    {
        this.state = state;
    }

    public WorldInfo(WorldStateT state, Vector3 normal)
    {
        this.state = state;
        this.normalVector = normal;
    }

    /// <summary>
    /// Starts the colour average at one sample, with the given colour as its value.
    /// </summary>
    public WorldInfo(WorldStateT state, Vector3 normal, int[] depth, Color color)
    {
        this.state = state;
        this.normalVector = normal;
        this.Depth = new bool[3, 3];

        this.Depth[0, depth[0]] = true;
        this.Depth[1, depth[1]] = true;
        this.Depth[2, depth[2]] = true;

        this.color = color;
        this.colorCombiningCount = 1;
    }

    /// <summary>
    /// Picks the axis with the largest absolute component, and its sign gives plus or minus.
    /// Example: for (0.2, -0.9, 0.5), max is 0.5 and min is -0.9; the absolute value of min is
    /// larger, so max becomes -0.9, which matches y and gives YMinus. Ties go to x, then y, then z;
    /// a zero vector gives XMinus.
    /// </summary>
    private NormalDirectionT GetNormalDirectionT(ref Vector3 normalVector)
    {
        NormalDirectionT normalDirectionT = NormalDirectionT.None;
        float max = Mathf.Max(normalVector.x, normalVector.y, normalVector.z);
        float min = Mathf.Min(normalVector.x, normalVector.y, normalVector.z);
        if (Mathf.Abs(max) < Mathf.Abs(min))
        {
            max = min;
        }

        if (normalVector.x == max)
        {
            if (max > 0)
            {
                normalDirectionT = NormalDirectionT.XPlus;
            }
            else
            {
                normalDirectionT = NormalDirectionT.XMinus;
            }
            return normalDirectionT;
        }
        if (normalVector.y == max)
        {
            if (max > 0)
            {
                normalDirectionT = NormalDirectionT.YPlus;
            }
            else
            {
                normalDirectionT = NormalDirectionT.YMinus;
            }
            return normalDirectionT;
        }

        if (normalVector.z == max)
        {
            if (max > 0)
            {
                normalDirectionT = NormalDirectionT.ZPlus;
            }
            else
            {
                normalDirectionT = NormalDirectionT.ZMinus;
            }
            return normalDirectionT;
        }

        return NormalDirectionT.None;
    }

    /// <summary>
    /// Samples with a different state are ignored entirely. Normals are summed rather than
    /// averaged, since only the direction of the sum is used.
    /// </summary>
    public void combine(WorldStateT state, Vector3 normalVector, int[] depth, Color color)
    {
        if (this.state != state)
        {
            return;
        }
        this.normalVector += normalVector;

        if (Depth == null)
        {
            this.Depth = new bool[3, 3];
        }
        Depth[0, depth[0]] = true;
        Depth[1, depth[1]] = true;
        Depth[2, depth[2]] = true;

        colorCombiningCount++;
        // Incremental mean: old is (n-1)/n, so the new colour weighs 1/n. Example: the second
        // sample gives n=2 and old=0.5, so the result is the midpoint. For an object built without
        // a colour the count goes from 0 to 1, old is 0 and the incoming colour replaces the
        // default. The three-argument Color sets alpha to 1.
        float old = 1f * (colorCombiningCount - 1) / colorCombiningCount;

        this.color = new Color(this.color.r * old + color.r * (1 - old),
                               this.color.g * old + color.g * (1 - old),
                               this.color.b * old + color.b * (1 - old));
    }

    /// <summary>
    /// The key is the state number, then the direction number, then a 0 to 7 mask of depths seen on
    /// the direction's axis (1 for depth 0, 2 for depth 1, 4 for depth 2). Example: state 1,
    /// direction 3 and depths 0 and 2 give "135". Reading NormalDirection here may compute and
    /// cache it.
    /// </summary>
    public override string ToString()
    {
        switch (NormalDirection)
        {
            case NormalDirectionT.None:
                return "" + (int)state + "" + (int)NormalDirection + "0";
            case NormalDirectionT.XPlus:
            case NormalDirectionT.XMinus:
                return "" + (int)state + "" + (int)NormalDirection + "" + ((Depth[0, 0] ? 1 : 0) + (Depth[0, 1] ? 2 : 0) + (Depth[0, 2] ? 4 : 0)).ToString();
            case NormalDirectionT.YPlus:
            case NormalDirectionT.YMinus:
                return "" + (int)state + "" + (int)NormalDirection + "" + ((Depth[1, 0] ? 1 : 0) + (Depth[1, 1] ? 2 : 0) + (Depth[1, 2] ? 4 : 0)).ToString();
            case NormalDirectionT.ZPlus:
            case NormalDirectionT.ZMinus:
                return "" + (int)state + "" + (int)NormalDirection + "" + ((Depth[2, 0] ? 1 : 0) + (Depth[2, 1] ? 2 : 0) + (Depth[2, 2] ? 4 : 0)).ToString();
            default:
                return "" + (int)state + "" + (int)NormalDirection + "0";
        }
    }

    /// <summary>
    /// The depth grid is copied into a new array, so the clone's flags change independently. The
    /// cached direction is not copied, so the clone recomputes it from the copied normal on first
    /// read.
    /// </summary>
    public WorldInfo Clone()
    {
        WorldInfo worldInfo = new WorldInfo(state);
        worldInfo.normalVector = normalVector;
        worldInfo.color = color;
        worldInfo.colorCombiningCount = colorCombiningCount;
        worldInfo.Depth = new bool[3, 3];
        for (int i = 0; i < 3; i++)
        {
            for (int j = 0; j < 3; j++)
            {
                worldInfo.Depth[i, j] = Depth[i, j];
            }
        }
        return worldInfo;
    }
}
