// Stand-in for the sprite mask plugin (CodingHUI.SpriteMask2) and the Topping namespace that ServeStep imports: the mask keeps its rectangle and renderers.
using System.Collections.Generic;
using UnityEngine;

namespace CodingHUI
{
    public class SpriteMask2 : MonoBehaviour
    {
        public Rect maskSize;
        public List<Renderer> maskRenderer = new List<Renderer>();
    }
}

namespace Topping
{
    internal static class ImportedByServeStep { }
}
