using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.Rendering;

namespace CyleVel.Shared
{
    /// <summary>
    /// Draws an icon for a piece or an item from its model.
    ///
    /// The thing is copied onto a stage far from the world, on a layer nothing else uses, seen by
    /// a camera and lit by a light that only look at that layer, with network setup and terrain
    /// operations held off while the copy exists. Particles, trails and lines are left out of the
    /// framing.
    /// </summary>
    internal static class Icon
    {
        private const int Size = 128;
        private static readonly Vector3 DefaultView = new Vector3(0.42f, 0.28f, -1f);
        private static int _layer = -1;

        /// <summary>
        /// Built pieces, seen from the front three quarters and a little above unless a view is
        /// given; the embedded fallback image if drawing fails.
        /// </summary>
        internal static Sprite Make(GameObject prefab, Vector3? view = null, Action<GameObject> pose = null, string fallback = "icon.png")
        {
            Sprite drawn = null;
            // Any exception while drawing is logged and the fallback is loaded instead, so a
            // caller gets null only when the fallback cannot be loaded either.
            try { drawn = DrawPiece(prefab, view ?? DefaultView, pose); }
            catch (Exception e) { Debug.LogWarning("[" + ModName + "] could not draw the build icon: " + e.Message); }
            return drawn != null ? drawn : LoadSprite(fallback);
        }

        /// <summary>
        /// An item, drawn with an orthographic camera. When setIcon is set, the drawn sprite (or
        /// the fallback) becomes the item's first icon.
        /// </summary>
        /// <param name="look">A rotation to draw the model at, instead of the one worked out from
        /// its shape.</param>
        internal static Sprite MakeItem(GameObject itemPrefab, bool setIcon = false, string fallback = null,
            Quaternion? look = null)
        {
            Sprite drawn = null;
            try { drawn = DrawItem(itemPrefab, look); }
            catch (Exception e)
            {
                Debug.LogWarning("[" + ModName + "] could not draw the icon of " +
                    (itemPrefab != null ? itemPrefab.name : "an item") + ": " + e.Message);
            }
            // A null fallback name gives no sprite, and the item's icons are then left alone.
            Sprite sprite = drawn != null ? drawn : LoadSprite(fallback);
            if (setIcon && sprite != null && itemPrefab != null)
            {
                ItemDrop drop = itemPrefab.GetComponent<ItemDrop>();
                if (drop != null)
                {
                    ItemDrop.ItemData.SharedData shared = drop.m_itemData.m_shared;
                    // With more than one icon, the array is copied, so the other icons are kept
                    // and the shared array is not written in place. With none or one, a new
                    // single-entry array replaces it.
                    Sprite[] icons = shared.m_icons != null && shared.m_icons.Length > 1
                        ? (Sprite[])shared.m_icons.Clone() : new Sprite[1];
                    icons[0] = sprite;
                    shared.m_icons = icons;
                }
            }
            return sprite;
        }

        private static Sprite DrawPiece(GameObject prefab, Vector3 view, Action<GameObject> pose)
        {
            if (prefab == null || !CanDraw)
                return null;
            Transform builtModel = prefab.transform.Find("Model");
            // The Model child alone if there is one; otherwise the whole prefab, stripped of its
            // scripts.
            return Draw(builtModel != null ? builtModel.gameObject : prefab, builtModel == null, Quaternion.identity, pose, (stage, bounds) =>
            {
                Camera camera = AddCamera(stage);
                camera.fieldOfView = 24f;
                camera.nearClipPlane = 0.1f;
                camera.farClipPlane = 60f;
                // Back far enough that the bounding sphere fits at any angle, not just square on.
                float radius = bounds.extents.magnitude;
                // The distance is the radius divided by the sine of half the field of view, plus
                // 2%. With a 24 degree view, sin 12° is about 0.208, so a radius of 1 puts the
                // camera about 4.91 away. The far side then sits at about 5.91 times the radius,
                // so with the far plane at 60, a radius above about 10 is cut off.
                camera.transform.position = bounds.center +
                    view.normalized * (radius / Mathf.Sin(camera.fieldOfView * 0.5f * Mathf.Deg2Rad)) * 1.02f;
                camera.transform.LookAt(bounds.center);
                AddLight(stage, Quaternion.Euler(38f, 28f, 0f), 1.25f);
                return camera;
            }, 0.08f);
        }

        private static Sprite DrawItem(GameObject itemPrefab, Quaternion? look)
        {
            if (itemPrefab == null || !CanDraw)
                return null;
            Transform attached = itemPrefab.transform.Find("attach");
            // The attach child, if there is one, is drawn turned as it sits in the prefab.
            return Draw(attached != null ? attached.gameObject : itemPrefab, true,
                attached != null ? attached.localRotation : Quaternion.identity, null, (stage, bounds) =>
            {
                Camera camera = AddCamera(stage);
                camera.orthographic = true;
                // Looked at along its thinnest axis: from above when it is flat, otherwise from
                // the side it is narrowest on.
                Vector3 size = bounds.size;
                Quaternion rotation;
                if (look.HasValue)
                    rotation = look.Value;
                else if (size.y <= size.x * 1.15f && size.y <= size.z * 1.15f)
                    rotation = Quaternion.LookRotation(Vector3.down, Vector3.forward);
                else if (size.x <= size.z)
                    rotation = Quaternion.LookRotation(Vector3.right, Vector3.up);
                else
                    rotation = Quaternion.LookRotation(Vector3.forward, Vector3.up);
                // And turned 45 degrees about the view, so it lies slanting in the square.
                if (!look.HasValue)
                    rotation *= Quaternion.Euler(0f, 0f, 45f);
                camera.transform.rotation = rotation;
                // The corners of the bounds measured in the camera's frame after the turn, for
                // the size of the view and the clip planes.
                Vector3 low = Vector3.positiveInfinity;
                Vector3 high = Vector3.negativeInfinity;
                for (int corner = 0; corner < 8; corner++)
                {
                    // Bits 0, 1 and 2 of corner pick the sign on x, y and z, so the eight values
                    // give all eight corners.
                    Vector3 point = bounds.center +
                        Vector3.Scale(bounds.extents, new Vector3((corner & 1) == 0 ? -1 : 1,
                            (corner & 2) == 0 ? -1 : 1, (corner & 4) == 0 ? -1 : 1));
                    Vector3 seen = Quaternion.Inverse(rotation) * (point - bounds.center);
                    low = Vector3.Min(low, seen);
                    high = Vector3.Max(high, seen);
                }
                Vector3 centre = (low + high) * 0.5f;
                // This is half the larger span with an 8% margin, never below 0.01. Spans of 2 by
                // 1 give a size of 1.08.
                camera.orthographicSize = Mathf.Max(0.01f, Mathf.Max(high.x - low.x, high.y - low.y) * 0.5f * 1.08f);
                float depth = high.z - low.z;
                // Centred on what is seen, one unit in front of its nearest point.
                camera.transform.position = bounds.center + rotation *
                    new Vector3(centre.x, centre.y, low.z - 1f);
                camera.nearClipPlane = 0.01f;
                camera.farClipPlane = depth + 2f;
                // Lit roughly along the view, from above and to one side.
                Vector3 toward = rotation * new Vector3(0.4f, -0.5f, 1f);
                AddLight(stage, Quaternion.LookRotation(toward, rotation * Vector3.up), 1.3f);
                return camera;
            }, 0.02f);
        }

        // --- The copy and the drawing ---

        /// <summary>
        /// Draws a copy of the source on its own layer and returns what came out, or null if
        /// nothing was drawn or the picture does not look fine.
        /// </summary>
        /// <param name="source">What is copied.</param>
        /// <param name="bare">True strips the copy's scripts and turns off its colliders and
        /// rigidbodies; false turns all of its renderers on instead.</param>
        /// <param name="turn">The rotation of the copy on the stage.</param>
        /// <param name="pose">Optionally changes the copy before it is measured.</param>
        /// <param name="frame">Places the camera, given the stage (to put its own children in)
        /// and the bounds of what is drawn.</param>
        /// <param name="minCover">How much of the square the drawing must cover.</param>
        private static Sprite Draw(GameObject source, bool bare, Quaternion turn, Action<GameObject> pose,
            Func<GameObject, Bounds, Camera> frame, float minCover)
        {
            int layer = Layer;
            // The two flags and the active render texture are saved here and put back in finally,
            // whichever way this returns.
            bool savedInit = ZNetView.m_forceDisableInit;
            bool savedOps = TerrainOp.m_forceDisableTerrainOps;
            RenderTexture savedTarget = RenderTexture.active;
            RenderTexture target = null;
            Camera camera = null;
            // The stage starts inactive, so the copy made under it does not wake its scripts until
            // the stage is turned on, which happens after Strip and the layer change.
            GameObject stage = new GameObject(ModName + "IconStage");
            stage.SetActive(false);
            // Far below anywhere anyone can stand.
            stage.transform.position = new Vector3(0f, -3000f, 0f);
            try
            {
                // The copy's ZNetViews are kept from setting themselves up on the network.
                ZNetView.m_forceDisableInit = true;
                // And its terrain operations from changing the ground.
                TerrainOp.m_forceDisableTerrainOps = true;
                GameObject copy = UnityEngine.Object.Instantiate(source, stage.transform);
                copy.transform.localPosition = Vector3.zero;
                copy.transform.localRotation = turn;
                copy.SetActive(true);
                if (bare)
                    Strip(copy);

                // Inactive children are included, so every part of the copy is on the icon layer
                // if it is turned on later.
                foreach (Transform t in copy.GetComponentsInChildren<Transform>(true))
                    t.gameObject.layer = layer;
                if (!bare)
                    foreach (Renderer r in copy.GetComponentsInChildren<Renderer>(true))
                        r.enabled = true;

                stage.SetActive(true);
                if (pose != null)
                    pose(copy);

                Bounds bounds = default(Bounds);
                bool any = false;
                // Only active, enabled renderers count toward the bounds. With none, nothing is
                // drawn and null is returned.
                foreach (Renderer r in copy.GetComponentsInChildren<Renderer>())
                {
                    if (!r.enabled || IsParticles(r))
                        continue;
                    if (!any) { bounds = r.bounds; any = true; }
                    else bounds.Encapsulate(r.bounds);
                }
                if (!any)
                    return null;

                camera = frame(stage, bounds);
                // This is set again here, so whatever camera frame returns sees only the icon
                // layer.
                camera.cullingMask = 1 << layer;

                target = RenderTexture.GetTemporary(256, 256, 24, RenderTextureFormat.ARGB32);
                camera.targetTexture = target;
                camera.Render();

                RenderTexture.active = target;
                Texture2D tex = new Texture2D(target.width, target.height, TextureFormat.RGBA32, false);
                tex.ReadPixels(new Rect(0f, 0f, target.width, target.height), 0, 0);
                tex.Apply();
                if (LooksFine(tex, minCover))
                    return Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f), 100f);
                // A picture that fails the check has its texture destroyed rather than left
                // behind.
                UnityEngine.Object.Destroy(tex);
                return null;
            }
            finally
            {
                ZNetView.m_forceDisableInit = savedInit;
                TerrainOp.m_forceDisableTerrainOps = savedOps;
                RenderTexture.active = savedTarget;
                if (camera != null)
                    camera.targetTexture = null;
                if (target != null)
                    RenderTexture.ReleaseTemporary(target);
                // DestroyImmediate frees the stage now rather than at the end of the frame.
                UnityEngine.Object.DestroyImmediate(stage);
            }
        }

        /// <summary>
        /// Particles, trails and lines, which are left out of the bounds.
        /// </summary>
        private static bool IsParticles(Renderer r)
        {
            // The particle renderer is recognised by type name, so no reference to its type is
            // needed here.
            return r is TrailRenderer || r is LineRenderer || r.GetType().Name == "ParticleSystemRenderer";
        }

        /// <summary>Transparent background, disabled so it only renders when asked, and seeing only the icon layer.</summary>
        private static Camera AddCamera(GameObject stage)
        {
            GameObject go = new GameObject("IconCamera");
            go.transform.SetParent(stage.transform, false);
            Camera camera = go.AddComponent<Camera>();
            // The camera is disabled, so it draws only when Render is called.
            camera.enabled = false;
            camera.clearFlags = CameraClearFlags.SolidColor;
            camera.backgroundColor = new Color(0f, 0f, 0f, 0f);
            camera.allowHDR = false;
            camera.allowMSAA = false;
            camera.cullingMask = 1 << Layer;
            return camera;
        }

        private static void AddLight(GameObject stage, Quaternion rotation, float intensity)
        {
            GameObject go = new GameObject("IconLight");
            go.transform.SetParent(stage.transform, false);
            go.transform.rotation = rotation;
            Light light = go.AddComponent<Light>();
            light.type = LightType.Directional;
            light.intensity = intensity;
            light.shadows = LightShadows.None;
            light.cullingMask = 1 << Layer;
        }

        /// <summary>
        /// Removes every script on each object that no other script left there requires through
        /// RequireComponent, in up to four passes so that whole chains go, then turns off the
        /// colliders and makes the rigidbodies kinematic.
        /// </summary>
        private static void Strip(GameObject copy)
        {
            foreach (Transform t in copy.GetComponentsInChildren<Transform>(true))
            {
                List<MonoBehaviour> scripts = new List<MonoBehaviour>(t.GetComponents<MonoBehaviour>());
                // A pass removes only scripts that no remaining script requires, so each pass can
                // free the ones those scripts required. A chain longer than four may leave some
                // behind.
                for (int pass = 0; pass < 4 && scripts.Count > 0; pass++)
                {
                    // The list is walked backwards, so RemoveAt does not skip the next entry.
                    for (int i = scripts.Count - 1; i >= 0; i--)
                    {
                        // Entries that compare equal to null are dropped from the list, so they
                        // keep nothing else alive.
                        if (scripts[i] == null)
                        {
                            scripts.RemoveAt(i);
                            continue;
                        }
                        if (Needed(scripts[i], scripts))
                            continue;
                        UnityEngine.Object.DestroyImmediate(scripts[i]);
                        scripts.RemoveAt(i);
                    }
                }
            }
            foreach (Collider c in copy.GetComponentsInChildren<Collider>(true))
                c.enabled = false;
            foreach (Rigidbody rb in copy.GetComponentsInChildren<Rigidbody>(true))
            {
                rb.isKinematic = true;
                rb.detectCollisions = false;
            }
        }

        private static bool Needed(MonoBehaviour script, List<MonoBehaviour> others)
        {
            Type type = script.GetType();
            foreach (MonoBehaviour other in others)
            {
                if (other == null || other == script)
                    continue;
                // Inherited attributes count. Because of IsAssignableFrom, a requirement of a base
                // type also keeps scripts derived from it.
                foreach (RequireComponent require in other.GetType().GetCustomAttributes(typeof(RequireComponent), true))
                {
                    if (Is(require.m_Type0, type) || Is(require.m_Type1, type) || Is(require.m_Type2, type))
                        return true;
                }
            }
            return false;
        }

        private static bool Is(Type required, Type type)
        {
            return required != null && required.IsAssignableFrom(type);
        }

        /// <summary>
        /// Whether the drawing covers enough of the square and is not too dark, sampling every
        /// seventh pixel.
        /// </summary>
        /// <param name="minCover">The share of the samples that must be covered.</param>
        private static bool LooksFine(Texture2D tex, float minCover)
        {
            Color32[] pixels = tex.GetPixels32();
            int covered = 0;
            long brightness = 0;
            // Every seventh pixel is sampled, and an alpha above 40 counts as covered.
            for (int i = 0; i < pixels.Length; i += 7)
            {
                Color32 p = pixels[i];
                if (p.a <= 40)
                    continue;
                covered++;
                brightness += p.r + p.g + p.b;
            }
            // This matches the number of samples taken. For 256 × 256 = 65536 pixels, that is 9362
            // + 1 = 9363. With minCover 0.08, more than 749 must be covered; with 0.02, more than
            // 187.
            int samples = pixels.Length / 7 + 1;
            // Brightness is the mean of r + g + b over the covered samples, which runs from 0 to
            // 765. It is integer-divided and must exceed 60, so a grey of 20, 20, 20 fails.
            return covered > samples * minCover && brightness / Math.Max(1, covered) > 60;
        }

        private static int Layer
        {
            get
            {
                // The highest unnamed layer from 31 down to 8 is found once and cached. If all are
                // named, 31 is used.
                if (_layer < 0)
                {
                    _layer = 31;
                    for (int candidate = 31; candidate >= 8; candidate--)
                    {
                        if (string.IsNullOrEmpty(LayerMask.LayerToName(candidate)))
                        {
                            _layer = candidate;
                            break;
                        }
                    }
                }
                return _layer;
            }
        }

        private static bool CanDraw
        {
            // With no graphics device nothing can be rendered, so the draw methods return null and
            // the fallback is used.
            get { return SystemInfo.graphicsDeviceType != GraphicsDeviceType.Null; }
        }

        private static string ModName
        {
            // This name tags the log messages and the stage object.
            get { return typeof(Icon).Assembly.GetName().Name; }
        }

        // ImageConversion lives in its own module, so it is found by name rather than referenced.
        private static readonly MethodInfo LoadImageMethod =
            Type.GetType("UnityEngine.ImageConversion, UnityEngine.ImageConversionModule")
                ?.GetMethod("LoadImage", new[] { typeof(Texture2D), typeof(byte[]) });

        private static bool LoadImage(Texture2D tex, byte[] data)
        {
            // This is false when ImageConversion could not be found, so embedded images then load
            // as nothing.
            return LoadImageMethod != null && (bool)LoadImageMethod.Invoke(null, new object[] { tex, data });
        }

        internal static Texture2D LoadEmbedded(string name)
        {
            // This is null for an empty name, a missing resource or an image that does not decode.
            if (string.IsNullOrEmpty(name))
                return null;
            using (Stream stream = typeof(Icon).Assembly.GetManifestResourceStream(name))
            {
                if (stream == null)
                    return null;
                byte[] data = new byte[stream.Length];
                stream.Read(data, 0, data.Length);
                // The 2 × 2 size is replaced by the image's own when LoadImage succeeds.
                Texture2D tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                return LoadImage(tex, data) ? tex : null;
            }
        }

        internal static Sprite LoadSprite(string name)
        {
            Texture2D tex = LoadEmbedded(name);
            return tex == null ? null : Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f), 100f);
        }
    }
}
