/*
 * Stores a list of route points and converts them to world coordinates when they are kept relative
 * to this object. It also offers static 2D geometry helpers that work on x and y only. IsInPolygon
 * runs an even-odd crossing test over a point array. FindIntersection solves the line equations of
 * two segments, then checks the result against both segments' bounds through IsInsideLine.
 */
using UnityEngine;

// 路线数据收集器
public class PathCollect : MonoBehaviour
{
    // 路线点集合
    [SerializeField]
    internal Vector3[] m_Path;

    // 是否闭合
    public bool isClosed;

    // 是否局部坐标空
    public bool isLocalPosition = true;

    // 世界坐标下的路线数据
    public Vector3[] worldPath
    {
        get
        {
            // Each read builds a fresh array, so callers should cache it inside loops.
            // MultiplyPoint3x4 applies this transform's position, rotation and scale to every
            // stored point.
            if (isLocalPosition && m_Path != null)
            {
                Vector3[] wPath = new Vector3[m_Path.Length];
                var localToWorldMatrix = transform.localToWorldMatrix;
                for (var i = 0; i < wPath.Length; i++)
                {
                    wPath[i] = localToWorldMatrix.MultiplyPoint3x4(m_Path[i]);
                }

                return wPath;
            }

            // When the points are already in world space, or m_Path is null, the stored array
            // itself (or null) is returned rather than a copy.
            return m_Path;
        }
    }

    //判断点是否在多边形内（是否射线与多边形边相交奇数次）
    public static bool IsInPolygon(Vector3 checkPoint, Vector3[] polygonPoints)
    {
        // Uses the even-odd rule in the x-y plane; z is ignored and an empty array gives false.
        // For the unit square (0,0),(1,0),(1,1),(0,1) and the point (0.5,0.5), only the edge from
        // (1,1) to (1,0) flips the flag, so the result is true.
        bool inside = false;

        var count = polygonPoints.Length;
        Vector3 p1, p2;

        for (int i = 0, j = count - 1; i < count; i++)
        {
            p1 = polygonPoints[i];
            p2 = polygonPoints[j];

            if (checkPoint.y < p2.y)
            {
                if (p1.y <= checkPoint.y)
                {
                    if ((checkPoint.y - p1.y) * (p2.x - p1.x) > (checkPoint.x - p1.x) * (p2.y - p1.y))
                    {
                        inside = !inside;
                    }
                }
            }
            else if (checkPoint.y < p1.y)
            {
                if ((checkPoint.y - p1.y) * (p2.x - p1.x) < (checkPoint.x - p1.x) * (p2.y - p1.y))
                {
                    inside = !inside;
                }
            }

            // j trails i by one, starting at the last point, so every edge is tested, including
            // the closing edge from the last point back to the first.
            j = i;
        }

        return inside;
    }

    public static Vector3 FindIntersection(Vector3 lineAStart, Vector3 lineAEnd, Vector3 lineBStart, Vector3 lineBEnd)
    {
        float xaStart = lineAStart.x;
        float yaStart = lineAStart.y;
        float xaEnd = lineAEnd.x;
        float yaEnd = lineAEnd.y;
        float xbStart = lineBStart.x;
        float ybStart = lineBStart.y;
        float xbEnd = lineBEnd.x;
        float ybEnd = lineBEnd.y;

        // Vector3.zero is the no-result value, both for parallel vertical or horizontal pairs and
        // when the crossing lies outside either segment.
        if (xaStart == xaEnd && xbStart == xbEnd && xaStart == xbStart)
        {
            return Vector3.zero;
        }

        if (yaStart == yaEnd && ybStart == ybEnd && yaStart == ybStart)
        {
            return Vector3.zero;
        }

        if (xaStart == xaEnd && xbStart == xbEnd)
        {
            return Vector3.zero;
        }

        if (yaStart == yaEnd && ybStart == ybEnd)
        {
            return Vector3.zero;
        }

        float x, y;
        if (xaStart == xaEnd)
        {
            float slopeB = (ybEnd - ybStart) / (xbEnd - xbStart);
            float interceptB = -slopeB * xbStart + ybStart;
            x = xaStart;
            y = interceptB + slopeB * xaStart;
        }
        else if (xbStart == xbEnd)
        {
            float slopeA = (yaEnd - yaStart) / (xaEnd - xaStart);
            float interceptA = -slopeA * xaStart + yaStart;
            x = xbStart;
            y = interceptA + slopeA * xbStart;
        }
        else
        {
            float slopeA = (yaEnd - yaStart) / (xaEnd - xaStart);
            float interceptA = -slopeA * xaStart + yaStart;
            float slopeB = (ybEnd - ybStart) / (xbEnd - xbStart);
            float interceptB = -slopeB * xbStart + ybStart;
            // When neither line is vertical, setting the two line equations equal gives x = (bA -
            // bB) / (mB - mA). For A (0,0)-(2,2) and B (0,2)-(2,0): mA = 1, bA = 0, mB = -1, bB =
            // 2, so x = 1 and y = 1, and (1,1,0) is returned.
            x = (interceptA - interceptB) / (slopeB - slopeA);
            y = interceptB + slopeB * x;
        }

        if (IsInsideLine(lineAStart, lineAEnd, x, y) && IsInsideLine(lineBStart, lineBEnd, x, y))
        {
            return new Vector3(x, y, 0);
        }

        return Vector3.zero;
    }

    /// <summary>
    /// An inclusive bounding-box test on the segment from start to end. It relies on the point
    /// already lying on that segment's line.
    /// </summary>
    private static bool IsInsideLine(Vector3 start, Vector3 end, float x, float y)
    {
        return ((x >= start.x && x <= end.x) ||
                (x >= end.x && x <= start.x))
               && ((y >= start.y && y <= end.y) || (y >= end.y && y <= start.y));
    }

}
