/*
 * The stand-in's way to print the scene: every object of the active scene with its world position,
 * the text of its TMP label and the size of its renderer's texture, indented under its parent.
 */
using System.IO;
using System.Linq;
using TMPro;

namespace UnityEngine
{
    public static partial class Engine
    {
        public static void Dump(TextWriter writer)
        {
            foreach (GameObject root in Objects<GameObject>().Where(g => g.transform.parent == null && !g._dontDestroyOnLoad))
            {
                Dump(writer, root.transform, 0);
            }
        }

        private static void Dump(TextWriter writer, Transform node, int depth)
        {
            string line = new string(' ', depth * 2) + node.name + " " + node.position;
            TMP_Text label = node.GetComponent<TMP_Text>();
            if (label != null)
            {
                line += " text \"" + label.text + "\"";
            }
            Renderer renderer = node.GetComponent<Renderer>();
            Texture texture = renderer != null && renderer.sharedMaterial != null ? renderer.sharedMaterial.mainTexture : null;
            if (texture != null)
            {
                line += " texture " + texture.width + "x" + texture.height;
            }
            writer.WriteLine(line);
            for (int i = 0; i < node.childCount; i++)
            {
                Dump(writer, node.GetChild(i), depth + 1);
            }
        }
    }
}
