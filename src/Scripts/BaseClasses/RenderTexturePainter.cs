/*
 * Paints into a Texture2D canvas held on the CPU and shown through the object's Renderer. Init
 * sizes the canvas from the source texture, from the mesh bounds at 100 pixels per unit, or to
 * 512x512. It also records the local rectangle (m_Min, m_Size) that ScreenToUV maps to 0–1.
 * ClickDraw stamps the pen into m_Pixels, blending colour, or lowering alpha when a source texture
 * is set, and Apply uploads the whole array. ResetCanvas refills the canvas from the source
 * texture and ClearCanvas makes it transparent. Textures this class creates are destroyed in
 * OnDestroy.
 */
using UnityEngine;

public class RenderTexturePainter : MonoBehaviour
{
    private const float PIXELS_PER_UNIT = 100f;

    public float brushScale = 1f;
    public Texture sourceTexture;
    public bool useSourceTexSize;
    [SerializeField] private Texture m_PenTex;

    private Texture2D m_Canvas;
    private Texture2D m_DefaultPen;
    private Color[] m_Pixels;
    private Vector2 m_Min;
    private Vector2 m_Size;

    public Texture penTex
    {
        get
        {
            if (m_PenTex) return m_PenTex;
            // The default round pen of 96 pixels is made once and reused until the object is
            // destroyed.
            if (!m_DefaultPen) m_DefaultPen = CreateRoundPen(96);
            return m_DefaultPen;
        }
        set { m_PenTex = value; }
    }

    public Texture2D canvasTexture
    {
        get
        {
            // The canvas is created the first time anything asks for it.
            if (!m_Canvas) Init();
            return m_Canvas;
        }
    }

    public void Init()
    {
        var mf = GetComponent<MeshFilter>();
        var mesh = mf ? mf.sharedMesh : null;
        int w = 512, h = 512;
        if (useSourceTexSize && sourceTexture)
        {
            w = sourceTexture.width;
            h = sourceTexture.height;
        }
        else if (mesh)
        {
            // A mesh 2.56 by 1.28 units across gives a 256x128 canvas, with at least 1 pixel on
            // each side.
            w = Mathf.Max(1, Mathf.RoundToInt(mesh.bounds.size.x * PIXELS_PER_UNIT));
            h = Mathf.Max(1, Mathf.RoundToInt(mesh.bounds.size.y * PIXELS_PER_UNIT));
        }

        // When the size comes from the source texture, the mesh bounds are not used for mapping.
        // The rectangle is rebuilt from the pixel size and centred on the local origin.
        if (mesh && !useSourceTexSize)
        {
            m_Size = mesh.bounds.size;
            m_Min = (Vector2)mesh.bounds.center - m_Size * 0.5f;
        }
        else
        {
            // For example, 512 pixels make 5.12 units, so m_Min is -2.56 on that axis.
            m_Size = new Vector2(w / PIXELS_PER_UNIT, h / PIXELS_PER_UNIT);
            m_Min = m_Size * -0.5f;
            if (mf)
            {
                // The mesh's bounds are set to the same rectangle, and an empty mesh is created
                // first if the filter has none.
                if (!mesh) mf.sharedMesh = mesh = new Mesh();
                mesh.bounds = new Bounds(Vector3.zero, new Vector3(m_Size.x, m_Size.y, 0));
            }
        }

        // Calling Init again replaces the canvas, so the old texture is destroyed first instead of
        // being left behind.
        if (m_Canvas) Destroy(m_Canvas);
        m_Canvas = new Texture2D(w, h, TextureFormat.RGBA32, false);
        m_Canvas.name = name + "_canvas";
        var r = GetComponent<Renderer>();
        if (r)
        {
            // A property block sets _MainTex for this renderer alone, without changing its shared
            // material.
            var block = new MaterialPropertyBlock();
            r.GetPropertyBlock(block);
            block.SetTexture("_MainTex", m_Canvas);
            r.SetPropertyBlock(block);
        }
        // m_Canvas exists by now, so ResetCanvas fills the pixels and does not call back into
        // Init.
        ResetCanvas();
    }

    internal Vector2 ScreenToUV(Vector3 screenPos, Camera camera)
    {
        if (!m_Canvas) Init();
        var cam = camera ? camera : Camera.main;
        // Without a camera the result is (-1,-1), which lies outside the 0–1 range.
        if (!cam) return new Vector2(-1, -1);
        Vector3 world = cam.ScreenToWorldPoint(screenPos);
        Vector3 pos = transform.position, scale = transform.lossyScale;
        // The world point is moved into local space by undoing position and lossy scale, without
        // rotation, and then normalised against the rectangle. With the object at the origin,
        // scale 1, m_Min -2.56 and size 5.12, world x 0 gives u 0.5.
        return new Vector2(((world.x - pos.x) / scale.x - m_Min.x) / m_Size.x,
                           ((world.y - pos.y) / scale.y - m_Min.y) / m_Size.y);
    }

    public void ClickDraw(Vector3 screenPos, Camera camera, Texture pen, float scale)
    {
        if (!pen) pen = penTex;
        var uv = ScreenToUV(screenPos, camera);
        // m_Canvas is set here because ScreenToUV has already run Init if it was needed.
        int w = m_Canvas.width, h = m_Canvas.height;
        var penPixels = pen is Texture2D ? ((Texture2D)pen).GetPixels() : null;
        int pw = pen.width, ph = pen.height;
        // A 96-pixel pen at scale 0.5 makes a 48-pixel stamp. At u 0.5 on a 512-wide canvas it
        // starts at x 256 - 24 = 232.
        int dw = Mathf.Max(1, Mathf.RoundToInt(pw * scale)), dh = Mathf.Max(1, Mathf.RoundToInt(ph * scale));
        int x0 = Mathf.RoundToInt(uv.x * w - dw * 0.5f), y0 = Mathf.RoundToInt(uv.y * h - dh * 0.5f);
        // Having a source texture switches the pen from painting to erasing.
        bool erase = sourceTexture != null;
        bool changed = false;
        for (int dy = 0; dy < dh; dy++)
        {
            int y = y0 + dy;
            if (y < 0 || y >= h) continue;
            for (int dx = 0; dx < dw; dx++)
            {
                int x = x0 + dx;
                if (x < 0 || x >= w) continue;
                // The pen is sampled by nearest neighbour at the stamp's size. A pen that is not a
                // Texture2D stamps solid white.
                var c = penPixels != null ? penPixels[(dy * ph / dh) * pw + dx * pw / dw] : new Color(1, 1, 1, 1);
                if (c.a <= 0) continue;
                int i = y * w + x;
                var d = m_Pixels[i];
                if (erase)
                {
                    // Erasing multiplies alpha by 1 minus the pen alpha: pen alpha 1 clears the
                    // pixel, and 0.5 halves it.
                    d.a *= 1 - c.a;
                }
                else
                {
                    // This is standard over compositing with the colour divided by the resulting
                    // alpha. a is never zero, because pen pixels with alpha 0 were skipped above.
                    float a = c.a + d.a * (1 - c.a);
                    d.r = (c.r * c.a + d.r * d.a * (1 - c.a)) / a;
                    d.g = (c.g * c.a + d.g * d.a * (1 - c.a)) / a;
                    d.b = (c.b * c.a + d.b * d.a * (1 - c.a)) / a;
                    d.a = a;
                }
                m_Pixels[i] = d;
                changed = true;
            }
        }
        // The texture is uploaded only when at least one pixel changed.
        if (changed) Apply();
    }

    public void ClearCanvas()
    {
        if (!m_Canvas) Init();
        // A new Color array is all zeros, which is transparent black.
        m_Pixels = new Color[m_Canvas.width * m_Canvas.height];
        Apply();
    }

    public void ResetCanvas()
    {
        // Init ends by calling ResetCanvas, so returning here avoids filling the canvas twice.
        if (!m_Canvas)
        {
            Init();
            return;
        }
        int w = m_Canvas.width, h = m_Canvas.height;
        m_Pixels = new Color[w * h];
        var src = sourceTexture as Texture2D;
        if (src)
        {
            var sp = src.GetPixels();
            int sw = src.width, sh = src.height;
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    m_Pixels[y * w + x] = sp[(y * sh / h) * sw + x * sw / w];
        }
        Apply();
    }

    public void ShowScribbleComplete()
    {
        ClearCanvas();
    }

    private void Apply()
    {
        // Every call uploads the whole pixel array, not just the changed area.
        m_Canvas.SetPixels(m_Pixels);
        m_Canvas.Apply();
    }

    private static Texture2D CreateRoundPen(int size)
    {
        var pen = new Texture2D(size, size, TextureFormat.RGBA32, false);
        var pixels = new Color[size * size];
        float r = size * 0.5f;
        for (int y = 0; y < size; y++)
            for (int x = 0; x < size; x++)
            {
                // A pixel is opaque when its centre lies within radius size/2 of the texture's
                // centre, which gives a hard-edged disc.
                float dx = x + 0.5f - r, dy = y + 0.5f - r;
                pixels[y * size + x] = new Color(1, 1, 1, dx * dx + dy * dy <= r * r ? 1 : 0);
            }
        pen.SetPixels(pixels);
        pen.Apply();
        return pen;
    }

    void OnDestroy()
    {
        if (m_Canvas) Destroy(m_Canvas);
        if (m_DefaultPen) Destroy(m_DefaultPen);
    }
}
