/*
 * Builds a disc-shaped progress indicator for the GameObject it sits on and exposes it through
 * Controller once Awake has run. CreateInstance picks one of two controllers from the look
 * settings: DefaultIndicator stacks two disc meshes and trims the front one's triangles to draw a
 * pie slice, and TexSeqIndicator swaps textures on a single quad. Each controller creates its own
 * child GameObject under the host and keeps Progress clamped to 0..1. IndicatorProgressHelper
 * drives any controller from a per-frame Update call, filling it while started, draining it while
 * stopped and raising ProgressDone once it is full.
 */
using System;
using UnityEngine;

/// <summary>
/// Represents radial progress indicator
/// (Use disc mesh)
/// </summary>
public class RadialProgressIndicator : MonoBehaviour
{
    #region Inspector
    public RadialProgressIndicatorLook LookSettings;
    #endregion

    #region Controls
    [NonSerialized]
    public IRadialProgressIndicator Controller;
    #endregion

    #region Interface
    /// <summary>
    /// Any style other than TwoTexturesColored gets the texture-sequence controller, and in the
    /// enum shown that is only TexturesSequence. The caller owns the returned controller, and
    /// calling Dispose destroys the child object it created.
    /// </summary>
    public static IRadialProgressIndicator CreateInstance(GameObject host, RadialProgressIndicatorLook.LookSettings lookSettings)
    {
        IRadialProgressIndicator controller = null;

        if (lookSettings.LookStyle == RadialProgressIndicatorLook.LookStyleType.TwoTexturesColored)
        {
            controller = new DefaultIndicator(host, lookSettings);
        }
        else
        {
            controller = new TexSeqIndicator(host, lookSettings);
        }

        return controller;
    }
    #endregion

    #region Engine
    void Awake()
    {
        // LookSettings must already be assigned when Awake runs, because its Settings are read
        // here.
        Controller = CreateInstance(this.gameObject, LookSettings.Settings);
    }
    #endregion

    /// <summary>
    /// Draws a wire sphere whose diameter is the size the indicator is expected to take. Size 25
    /// gives radius 12.5, which matches DefaultIndicator scaling its radius-1 disc by Size / 2.
    /// </summary>
    public static void DrawGizmos(GameObject host, RadialProgressIndicatorLook.LookSettings lookSettings)
    {
        Gizmos.color = lookSettings.Color1;
        float size = lookSettings.Size;

        if ((lookSettings.Textures.Count > 0) && lookSettings.Textures[0] != null)
        {
            // In sequence mode, or with auto size on user textures, the first texture's pixel
            // width becomes the diameter. A 128 px texture therefore gives a sphere of radius 64.
            if (lookSettings.LookStyle == RadialProgressIndicatorLook.LookStyleType.TexturesSequence || (!lookSettings.AutoTextures && lookSettings.AutoSize))
            {
                size = lookSettings.Textures[0].width;
            }
        }

        Gizmos.DrawWireSphere(host.transform.position, (size / 2.0f));
    }

    void OnDrawGizmosSelected()
    {
        DrawGizmos(this.gameObject, LookSettings.Settings);
    }

    /// <summary>
    /// Not a MonoBehaviour, so its owner must call Update every frame and assign Indicator first.
    /// While Indicator is null, Update does nothing.
    /// </summary>
    public class IndicatorProgressHelper
    {
        /// <summary>
        /// Progress indicator controller
        /// </summary>
        public IRadialProgressIndicator Indicator;

        public AudioSource StepSound;

        public float ProgressTime = 3.0f;
        public float ResetProgressTime = 0.5f;

        public event Action ProgressDone;

        private bool m_isStarted;
        private bool m_isDone;

        /// <summary>
        /// Started progress
        /// </summary>
        public void StartProgress()
        {
            m_isStarted = true;

            // StepSound plays from the start of each call, and it is stopped again by StopProgress
            // or on completion.
            if (StepSound != null)
            {
                this.StepSound.Play();
            }
        }

        /// <summary>
        /// Stop progress
        /// </summary>
        public void StopProgress ()
        {
            m_isStarted = false;

            if (StepSound != null)
            {
                this.StepSound.Stop();
            }
        }

        public void Update ()
        {
            if (Indicator == null)
            {
                return;
            }

            if (m_isStarted)
            {
                if (!m_isDone)
                {
                    // Progress rises by deltaTime / ProgressTime, so going from 0 to 1 takes
                    // ProgressTime seconds. With the default of 3 s at 60 fps, each frame adds
                    // about 0.0056.
                    Indicator.Progress += (Time.deltaTime * (1.0f / ProgressTime));

                    // The exact comparison works because both controllers clamp Progress with
                    // Clamp01, so the last step that overshoots lands on exactly 1.0. m_isDone
                    // then stops further filling and keeps ProgressDone from firing again while
                    // progress stays full.
                    if (Indicator.Progress == 1.0f)
                    {
                        if (StepSound != null)
                        {
                            StepSound.Stop();
                        }

                        m_isDone = true;

                        if (ProgressDone != null)
                        {
                            ProgressDone();
                        }
                    }
                }
            }
            else
            {
                if (Indicator.Progress > 0.0f)
                {
                    // Drains at 1 / ResetProgressTime per second, so the default of 0.5 s empties
                    // a full indicator in half a second. The controller's clamp stops it at 0.
                    Indicator.Progress -= (Time.deltaTime * (1.0f / ResetProgressTime));
                }
            }

            // Any drop below 1 clears the done flag, so after a stop and a drain, starting again
            // can raise ProgressDone a second time.
            if (Indicator.Progress < 1.0f)
            {
                m_isDone = false;
            }
        }
    }

    #region Internal
    /// <summary>
    /// Both implementations clamp Progress to 0..1 and destroy their GameObject in Dispose.
    /// </summary>
    public interface IRadialProgressIndicator : IDisposable
    {
        GameObject GetGameObject();

        void SetSize(float size);

        float Progress { get; set; }
    }

    /// <summary>
    /// Builds a child object holding two layers that share the same disc mesh data. Progress is
    /// shown by rebuilding the second layer's triangle list from the first ceil(T * p) triangles of
    /// the full list, where T is the triangle count and p the progress.
    /// </summary>
    private class DefaultIndicator : IDisposable, IRadialProgressIndicator
    {
        private GameObject m_obj;
        private Mesh m_mesh;
        private System.Collections.Generic.List<int> m_indices;

        private RadialProgressIndicatorLook.LookSettings m_lookSettings;

        /// <summary>
        /// Starts at -1 so the constructor's first assignment of 0 counts as a change, which builds
        /// the empty mesh, while needPlaySound stays false and the reset sound is not played.
        /// </summary>
        private float m_progress = -1.0f;

        public DefaultIndicator(GameObject host, RadialProgressIndicatorLook.LookSettings lookSettings)
        {
            m_lookSettings = lookSettings;

            m_obj = new GameObject("Progress Indicator", typeof(AudioSource));

            if (host != null)
            {
                m_obj.transform.parent = host.transform;
            }

            m_obj.transform.localPosition = new Vector3(0.0f, 0.0f, -0.1f);

            // Both layers get their meshes from this one MeshData, and the final on-screen size
            // comes only from the parent's scale set by SetSize.
            GeomUtils.MeshData disc = GeomUtils.CreateDiscXYMeshData(1.0f, 30);

            Texture2D firstLayer = null;
            Texture2D secondLayer = null;

            // Auto textures are generated at 64 px from Color1 and Color2 with the configured
            // border. Otherwise the first two entries of Textures are used.
            if (lookSettings.AutoTextures)
            {
                firstLayer = Tools.TextureGenerator.CreateRadialTextureWithBorder(64,
                                                                                  m_lookSettings.Color1,
                                                                                  m_lookSettings.AutoBorderWidth,
                                                                                  m_lookSettings.AutoBorderColor,
                                                                                  true,
                                                                                  false);

                secondLayer = Tools.TextureGenerator.CreateRadialTextureWithBorder(64,
                                                                                    m_lookSettings.Color2,
                                                                                    m_lookSettings.AutoBorderWidth,
                                                                                    m_lookSettings.AutoBorderColor,
                                                                                    true,
                                                                                    false);
            }
            else
            {
                // Logs an error and returns null when the list is too short, so either layer may
                // end up without a texture.
                Func<int, Texture2D> textureAt = (index) =>
                {
                    Texture2D tex = null;

                    if (index > lookSettings.Textures.Count - 1)
                    {
                        Logs.LogE("Incorrect texture array size !");
                    }
                    else
                    {
                        tex = lookSettings.Textures[index];
                    }

                    return tex;
                };

                firstLayer = textureAt(0);
                secondLayer = textureAt(1);
            }

            GameObject firstLayerGo = CreateDiskObject(lookSettings.ElementsMaterial,
                                                       firstLayer,
                                                       lookSettings.Color1,
                                                       disc);

            firstLayerGo.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);


            GameObject secondLayerGo = CreateDiskObject(lookSettings.ElementsMaterial,
                                                        secondLayer,
                                                        lookSettings.Color2,
                                                        disc);

            // The second layer sits 0.05 further along -z than the first, and it is the layer
            // whose triangles Progress trims.
            secondLayerGo.transform.localPosition = new Vector3(0.0f, 0.0f, -0.05f);

            m_mesh = secondLayerGo.GetComponent<MeshFilter>().mesh;
            // The full triangle index list is kept so that every Progress value can rebuild its
            // subset from the complete disc rather than from an already trimmed mesh.
            m_indices = new System.Collections.Generic.List<int>(disc.triIndices);

            // The scale is half the size because the disc is built with radius 1, so Size 25 gives
            // a scale of 12.5 and a diameter of 25.
            float newSize = lookSettings.Size / 2.0f;

            if (!lookSettings.AutoTextures && lookSettings.AutoSize)
            {
                if ((firstLayer == null) || (secondLayer == null))
                {
                    Logs.LogW("Indicator texture not specified !");
                }
                else
                {
                    int width = firstLayer.width;
                    int height = firstLayer.height;

                    if (width != height)
                    {
                        Logs.LogW("Used non square texure !");
                    }
                    else
                    {
                        // With auto size, the texture's pixel width sets the diameter, so a 128 px
                        // texture gives a scale of 64. Every warning path leaves the Size-based
                        // scale in place.
                        newSize = width / 2.0f;

                        if (secondLayer.width != width || secondLayer.height != height)
                        {
                            Logs.LogW("Indicator texture sizes is different !");
                        }
                    }
                }
            }

            ((IRadialProgressIndicator)this).SetSize(newSize);

            ((IRadialProgressIndicator)this).Progress = 0.0f;
        }

        GameObject IRadialProgressIndicator.GetGameObject()
        {
            return m_obj;
        }

        void IRadialProgressIndicator.SetSize(float size)
        {
            if (m_obj != null)
            {
                m_obj.transform.localScale = new Vector3(size, size, 1.0f);
            }
        }

        float IRadialProgressIndicator.Progress
        {
            get { return m_progress; }
            set
            {
                // After Dispose, assignments are silently ignored. The texture-sequence controller
                // throws in the same case.
                if (m_obj == null)
                {
                    return;
                }

                float newValue = Mathf.Clamp01(value);

                // The mesh is only rebuilt when the clamped value actually changes, so repeated
                // assignments of the same value cost nothing.
                if (m_progress != newValue)
                {
                    // This is false only for the constructor's first assignment, when m_progress
                    // is still -1.
                    bool needPlaySound = m_progress >= 0.0f;

                    m_progress = newValue;

                    int idxCnt = m_indices.Count / 3;
                    // If the index list holds 90 entries (30 triangles) and progress is 0.5,
                    // ceil(15) keeps 15 triangles, which is 45 indices. Any positive progress
                    // shows at least one triangle, and 0 shows none.
                    m_mesh.triangles = (m_indices.GetRange(0, Mathf.CeilToInt(idxCnt * m_progress) * 3).ToArray());

                    // When progress returns to 0 after the first set, a single play of
                    // ProgressResetSound on the "Default" channel is requested through GEvents.
                    if (m_progress == 0.0f)
                    {
                        if (m_lookSettings.ProgressResetSound != null && needPlaySound)
                        {
                            GEvents.FuncEvent<SoundCalls.PlaySingle, AudioSource>.Call(new SoundCalls.PlaySingle()
                            {
                                Channel = "Default",
                                Clip = m_lookSettings.ProgressResetSound
                            });
                        }
                    }
                }
            }
        }

        void IDisposable.Dispose()
        {
            if (m_obj != null)
            {
                UnityEngine.Object.Destroy(m_obj);
                m_obj = null;
            }
        }

        /// <summary>
        /// Must be called after m_obj exists, because the new disk is parented to it.
        /// </summary>
        private GameObject CreateDiskObject(Material m, Texture2D tex, Color color, GeomUtils.MeshData meshData)
        {
            GameObject go = new GameObject("disk", typeof(MeshFilter), typeof(MeshRenderer));
            go.transform.parent = m_obj.transform;

            MeshFilter mf = go.GetComponent<MeshFilter>();

            mf.mesh = meshData.MakeMesh();

            MeshRenderer mr = go.GetComponent<MeshRenderer>();

            if (m != null)
            {
                // Reading mr.material after assigning it gives this renderer its own material
                // instance, so the white color and texture set here do not touch the shared
                // ElementsMaterial asset or the other layer. With no material given, the renderer
                // is left without one.
                mr.material = m;
                mr.material.color = Color.white;
                mr.material.mainTexture = tex;
            }

            return go;
        }
    }

    /// <summary>
    /// Shows progress by swapping the texture of a single quad, picking the Textures entry that
    /// matches the current progress.
    /// </summary>
    private class TexSeqIndicator : IDisposable, IRadialProgressIndicator
    {
        private GameObject m_obj;

        private RadialProgressIndicatorLook.LookSettings m_lookSettings;
        private float m_progress = 1.0f;

        public TexSeqIndicator(GameObject host, RadialProgressIndicatorLook.LookSettings lookSettings)
        {
            m_lookSettings = lookSettings;

            m_obj = new GameObject("Progress Indicator (tex)", typeof(MeshRenderer), typeof(MeshFilter));

            if (host != null)
            {
                m_obj.transform.parent = host.transform;
            }

            MeshRenderer mr = m_obj.GetComponent<MeshRenderer>();
            mr.material = lookSettings.ElementsMaterial;

            m_obj.GetComponent<MeshFilter>().mesh = GeomUtils.CreatePlaneMesh(1.0f, 1.0f);

            // Without auto size, the quad gets a fixed Size × Size scale. With auto size, the
            // scale follows each texture's pixel dimensions whenever Progress is set.
            if (!lookSettings.AutoSize)
            {
                ((IRadialProgressIndicator)this).SetSize(lookSettings.Size);
                ((IRadialProgressIndicator)this).Progress = 0.0f;
            }
            else
            {
                ((IRadialProgressIndicator)this).Progress = 0.0f;
            }
        }

        GameObject IRadialProgressIndicator.GetGameObject()
        {
            return m_obj;
        }

        void IRadialProgressIndicator.SetSize(float size)
        {
            SetSize(size, size);
        }

        float IRadialProgressIndicator.Progress
        {
            get { return m_progress; }
            set
            {
                if (m_obj == null)
                {
                    // Unlike DefaultIndicator, setting progress after Dispose throws.
                    throw new InvalidOperationException("Attempt to set progress on uninitialized progress object !");
                }

                m_progress = Mathf.Clamp01(value);

                if (m_lookSettings.Textures != null && m_lookSettings.Textures.Count > 0)
                {
                    // The index is ceil((n - 1) * p), so with 5 textures and p = 0.3 it is
                    // ceil(1.2) = 2. p = 0 picks the first texture and p = 1 the last, and the
                    // clamp keeps the index within the list.
                    int texIdx = Mathf.CeilToInt((m_lookSettings.Textures.Count - 1) * m_progress);

                    Texture2D tex = m_lookSettings.Textures[texIdx];

                    if (tex == null)
                    {
                        // A null entry leaves the previous texture and size in place.
                        Logs.LogW("Progress texture at index [{0}] is null", texIdx);
                    }
                    else
                    {
                        m_obj.renderer.material.mainTexture = tex;

                        if (m_lookSettings.AutoSize)
                        {
                            // The quad is scaled to the texture's pixel width and height, so
                            // non-square textures keep their aspect ratio.
                            SetSize(tex.width, tex.height);
                        }
                    }
                }
            }
        }

        void IDisposable.Dispose()
        {
            if (m_obj != null)
            {
                UnityEngine.Object.Destroy(m_obj);
                m_obj = null;
            }
        }

        private void SetSize(float w, float h)
        {
            m_obj.transform.localScale = new Vector3(w, h, 1.0f);
        }
    }
    #endregion
}
