/*
 * Pushes a mask texture, a blend texture and a blend amount into this sprite's material through a
 * MaterialPropertyBlock, so shader values change per renderer without editing the shared material.
 * Each setter reads the current block first, so values set by one setter survive calls to the
 * others.
 */
using UnityEngine;

public class BreadController : MonoBehaviour
{
  SpriteRenderer m_sr;

  void Start()
  {
    m_sr = GetComponent<SpriteRenderer>();
  }

  public void SetMask(Texture2D t)
  {
    // Setters may run before Start, so the renderer is fetched on demand here.
    if (m_sr == null)
    {
      m_sr = GetComponent<SpriteRenderer>();
    }

    if (m_sr && t)
    {
      MaterialPropertyBlock block = new MaterialPropertyBlock();
      m_sr.GetPropertyBlock(block);
      block.SetTexture("_MaskTex", t);
      m_sr.SetPropertyBlock(block);
    }
  }

  public void SetBlendTex(Texture2D t)
  {
    if (m_sr == null)
    {
      m_sr = GetComponent<SpriteRenderer>();
    }

    if (m_sr && t)
    {
      MaterialPropertyBlock block = new MaterialPropertyBlock();
      m_sr.GetPropertyBlock(block);
      block.SetTexture("_BlendTex", t);
      m_sr.SetPropertyBlock(block);
    }
  }

  public void SetBlendValue(float value)
  {
    if (m_sr == null)
    {
      m_sr = GetComponent<SpriteRenderer>();
    }

    if (m_sr)
    {
      MaterialPropertyBlock block = new MaterialPropertyBlock();
      m_sr.GetPropertyBlock(block);
      block.SetFloat("_Blend", value);
      m_sr.SetPropertyBlock(block);
    }
  }
}
