/*
 * Shows a self-destroying effect of four ring primitives with staggered starts, each growing and
 * fading over 1.1 s. Play only creates the object; Awake builds the rings, and Update animates
 * them until none is active.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Alranix.REPO.Repo64
{
    /// <summary>
    /// Holographic expanding rings from the painting the player touched. Spawned once per
    /// vote and destroyed when the last ring has faded.
    /// </summary>
    internal sealed class Repo64Ripple : MonoBehaviour
    {
        /// <summary>
        /// The three lists are parallel: entry i of each belongs to ring i.
        /// </summary>
        private readonly List<Transform> _rings = new List<Transform>();
        private readonly List<Material> _materials = new List<Material>();
        private readonly List<float> _delays = new List<float>();
        private float _time;

        public static void Play(Vector3 position, Quaternion rotation)
        {
            GameObject go = new GameObject("Repo64 Ripple");
            go.transform.position = position;
            go.transform.rotation = rotation;
            go.AddComponent<Repo64Ripple>();
        }

        private void Awake()
        {
            for (int i = 0; i < 4; i++)
            {
                GameObject ring = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
                ring.name = "Ring";
                Collider collider = ring.GetComponent<Collider>();
                if (collider != null)
                {
                    Destroy(collider);
                }

                ring.transform.SetParent(transform, false);
                ring.transform.localPosition = Vector3.zero;
                ring.transform.localScale = Vector3.one * 0.6f;

                // Each ring gets its own material so its alpha can fade independently.
                Material material = Repo64Materials.CreateRippleMaterial();
                ring.GetComponent<Renderer>().sharedMaterial = material;

                _rings.Add(ring.transform);
                _materials.Add(material);
                // Delays are 0, 0.16, 0.32 and 0.48 s, so the last ring ends at 0.48 + 1.1 = 1.58
                // s.
                _delays.Add(i * 0.16f);
            }
        }

        private void Update()
        {
            _time += Time.deltaTime;
            bool alive = false;

            for (int i = 0; i < _rings.Count; i++)
            {
                float local = _time - _delays[i];
                // A ring still waiting counts as alive so the object is not destroyed before it
                // starts.
                if (local < 0f)
                {
                    alive = true;
                    continue;
                }

                float life = local / 1.1f;
                if (life >= 1f)
                {
                    continue;
                }

                alive = true;
                // X and Y scale grow from 0.6 to 7 while Z stays 1, and alpha falls from 0.7 to 0;
                // life 0.5 gives scale 3.8 and alpha 0.35.
                float scale = Mathf.Lerp(0.6f, 7f, life);
                _rings[i].localScale = new Vector3(scale, scale, 1f);

                Color fade = new Color(0.6f, 0.85f, 1f, Mathf.Clamp01(1f - life) * 0.7f);
                // Each color property is written only when the material has it.
                if (_materials[i].HasProperty("_TintColor"))
                {
                    _materials[i].SetColor("_TintColor", fade);
                }

                if (_materials[i].HasProperty("_Color"))
                {
                    _materials[i].color = fade;
                }
            }

            if (!alive)
            {
                // Destroying the root also destroys its ring children.
                Destroy(gameObject);
            }
        }

        // The rings' materials and their textures were made at runtime for this effect alone.
        private void OnDestroy()
        {
            foreach (Material material in _materials)
            {
                Destroy(material.mainTexture);
                Destroy(material);
            }
        }
    }
}
