/*
 * Measures how much of a texture's opaque area a brush has covered, on a grid of 8-pixel cells.
 * SetDataByTexture marks the cells whose centre pixel is opaque and stores the pen and brush
 * scale. ClickDraw maps a screen point to UV through the RenderTexturePainter on the same object
 * and marks the opaque cells under the pen. Progress is the share of marked cells, and Reset
 * either clears the marks or drops all data, depending on canResetData.
 */
using System;
using UnityEngine;

public class PaintCompleteChecker : MonoBehaviour
{
    private const int CELL = 8;

    public bool canResetData;

    private bool[] m_Opaque;
    private bool[] m_Bitten;
    private int m_Cols, m_Rows, m_Total, m_Count;
    private int m_TexW, m_TexH;
    private Color[] m_Pen;
    private int m_PenW, m_PenH;
    private float m_BrushScale;

    public float Progress
    {
        // Gives 0 rather than dividing by zero when the texture has no opaque cells or the data
        // has been dropped.
        get { return m_Total > 0 ? (float)m_Count / m_Total : 0f; }
    }

    public void SetDataByTexture(Texture2D texture, Texture penTex, float brushScale)
    {
        m_TexW = texture.width;
        m_TexH = texture.height;
        // This is ceiling division, so partial edge cells count. A texture 100 pixels wide gives
        // (100+7)/8 = 13 columns, and the last one covers pixels 96 to 99.
        m_Cols = (m_TexW + CELL - 1) / CELL;
        m_Rows = (m_TexH + CELL - 1) / CELL;
        m_Opaque = new bool[m_Cols * m_Rows];
        m_Bitten = new bool[m_Cols * m_Rows];
        m_Total = m_Count = 0;
        var pixels = texture.GetPixels();
        for (int r = 0; r < m_Rows; r++)
            for (int c = 0; c < m_Cols; c++)
            {
                // The sample point is clamped so a partial edge cell is tested inside the texture:
                // column 12's centre would be x 100, which is clamped to 99.
                int x = Math.Min(c * CELL + CELL / 2, m_TexW - 1), y = Math.Min(r * CELL + CELL / 2, m_TexH - 1);
                // A cell counts as opaque only when its centre pixel has alpha above 0.1.
                // Transparent cells are never counted, so Progress can reach 1.
                if (pixels[y * m_TexW + x].a > 0.1f)
                {
                    m_Opaque[r * m_Cols + c] = true;
                    m_Total++;
                }
            }
        // Pen pixels are read only from a Texture2D. With any other texture, m_Pen stays null and
        // the whole brush rectangle counts.
        m_Pen = penTex is Texture2D ? ((Texture2D)penTex).GetPixels() : null;
        // Without a pen the brush is 1x1 pixels before scaling.
        m_PenW = penTex ? penTex.width : 1;
        m_PenH = penTex ? penTex.height : 1;
        m_BrushScale = brushScale;
    }

    public void ClickDraw(Vector3 screenPos)
    {
        var painter = GetComponent<RenderTexturePainter>();
        if (m_Opaque == null || !painter) return;
        var uv = painter.ScreenToUV(screenPos, null);
        float w = m_PenW * m_BrushScale, h = m_PenH * m_BrushScale;
        float x0 = uv.x * m_TexW - w * 0.5f, y0 = uv.y * m_TexH - h * 0.5f;
        // The loops walk only the cells that overlap the brush rectangle, whose lower-left corner
        // is (x0, y0) in texture pixels. Clamping the start to 0 keeps a brush hanging off the
        // edge inside the grid.
        for (int r = Math.Max(0, (int)(y0 / CELL)); r < m_Rows && r * CELL <= y0 + h; r++)
            for (int c = Math.Max(0, (int)(x0 / CELL)); c < m_Cols && c * CELL <= x0 + w; c++)
            {
                int i = r * m_Cols + c;
                if (!m_Opaque[i] || m_Bitten[i]) continue;
                // px and py give the cell centre's position inside the brush rectangle, from 0 to
                // 1. Cells whose centre lies outside it are skipped.
                float px = (c * CELL + CELL * 0.5f - x0) / w, py = (r * CELL + CELL * 0.5f - y0) / h;
                if (px < 0 || px >= 1 || py < 0 || py >= 1) continue;
                // A cell is marked only if the pen pixel at that relative spot has alpha of at
                // least 0.5, so a round pen leaves its corners unmarked.
                if (m_Pen != null && m_Pen[(int)(py * m_PenH) * m_PenW + (int)(px * m_PenW)].a < 0.5f) continue;
                // Each cell is counted at most once, because marked cells are skipped above.
                m_Bitten[i] = true;
                m_Count++;
            }
    }

    public void Reset()
    {
        m_Count = 0;
        if (canResetData && m_Bitten != null)
        {
            Array.Clear(m_Bitten, 0, m_Bitten.Length);
        }
        else
        {
            // With canResetData false, all data is dropped. ClickDraw then returns early and
            // Progress reads 0 until SetDataByTexture is called again.
            m_Opaque = m_Bitten = null;
            m_Total = 0;
        }
    }
}
