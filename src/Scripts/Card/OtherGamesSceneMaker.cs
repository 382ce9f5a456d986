/*
 * Builds the other-games screen. On start it asks OtherGamesDataProvider2 to process, then reacts
 * to its events by instantiating one icon per game entry, keyed by Uid, and arranging every icon
 * in the scene into a paged grid. Icons fill rows inside Area; when rows reach the bottom of Area,
 * layout continues on a new page shifted one Area width to the right, and a ScreenScrollHelper is
 * enabled when more than one page results. Textures that arrive later are applied to the icon
 * found by Uid, and the same layout routine also drives an editor gizmo preview built from
 * placeholders.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

[RequireComponent(typeof(AutoSubscriber))]
public class OtherGamesSceneMaker: Singleton<OtherGamesSceneMaker>
{
    /// <summary>
    /// Values used only by OnDrawGizmosSelected to preview the layout in the editor.
    /// </summary>
    [System.Serializable]
    public class EditorSettings
    {
        public Color AreaColor = Color.yellow;
        public Color IconColor = Color.blue;
        public Vector2 PreviewIconSize = new Vector2(128, 128);
        public int IconsCount = 12;
    }

    /// <summary>
    /// Minimal view of something the grid layout can place: a size to space by and a settable
    /// position, so real icons and gizmo placeholders share one layout routine.
    /// </summary>
    private abstract class IconElement
    {
        public abstract Vector2 Size { get; }
        public abstract Vector3 Position { get; set; }
    }

    private class GameIconElement: IconElement
    {
        private OtherGameIcon m_icon;
        public GameIconElement(OtherGameIcon icon)
        {
            m_icon = icon;
        }
        public override Vector2 Size
        {
            get
            {
                // Size is read in pixels from the icon renderer's main texture on each access, so
                // it follows whatever texture is currently assigned.
                return new Vector2(m_icon.Icon.renderer.material.mainTexture.width, m_icon.Icon.renderer.material.mainTexture.height);
            }
        }
        public override Vector3 Position
        {
            get
            {
                return m_icon.transform.position;
            }
            set
            {
                m_icon.transform.position = value;
            }
        }
        public override string ToString()
        {
            return Logs.Fmt("Icon: {0}", m_icon.name);
        }
    }

    /// <summary>
    /// Placeholder with a fixed size that only stores the position assigned by the layout, used for
    /// the gizmo preview.
    /// </summary>
    private class GizmoIconElement: IconElement
    {
        private Vector3 m_position;
        private Vector2 m_size;
        public GizmoIconElement(Vector2 size)
        {
            m_size = size;
        }

        public override Vector2 Size
        {
            get
            {
                return m_size;
            }
        }

        public override Vector3 Position
        {
            get
            {
                return m_position;
            }
            set
            {
                m_position = value;
            }
        }
    }

    #region public members

    public GameObject IconPrefab;

    [System.Serializable]
    public class StatusMarkerEntry
    {
        public OtherGamesDataProvider2.GameStatus Status;
        public Texture2D Texture;
    }

    /// <summary>
    /// Pairs a game status with the texture for that status's marker.
    /// </summary>
    public List<StatusMarkerEntry> StatusMarkers;

    /// <summary>
    /// Texture handed to each new icon until its real image is applied.
    /// </summary>
    public Texture2D LoadingIconStub;
    public GameObject LoadingMarker;

    /// <summary>
    /// Horizontal gap in world units before the first icon of a row and between icons; VSpace is
    /// the vertical gap.
    /// </summary>
    public float HSpace = 50.0f;
    public float VSpace = 50.0f;

    /// <summary>
    /// Layout region of one page; later pages are the same rectangle shifted right by multiples of
    /// its width.
    /// </summary>
    public Rect Area;

    public EditorSettings EdSettings = new EditorSettings();

    #endregion

    #region private members

    /// <summary>
    /// Creation counter, stored on each icon as Index so MakeLayout can sort icons back into
    /// creation order.
    /// </summary>
    private int m_iconIndex = 0;
    /// <summary>
    /// Icons by game Uid, used to route texture updates and to avoid recreating icons already
    /// shown.
    /// </summary>
    private Dictionary<string, OtherGameIcon> m_icons = new Dictionary<string, OtherGameIcon>();

    #endregion

    #region class helper functions
    
    private static IEnumerable<GameObject> GameObjectsOfComponents<T>(IEnumerable<T> components) where T: Component
    {
        foreach (T c in components)
        {
            yield return c.gameObject;
        }
    }

    /// <summary>
    /// Instantiates the prefab, which must carry an OtherGameIcon, registers it by Uid, gives it
    /// the stub texture and assigns the next index. Dictionary.Add throws for a Uid that is already
    /// registered.
    /// </summary>
    private void CreateIconObject(OtherGamesDataProvider2.GameEntry gameEntry)
	{
	    GameObject go = (GameObject)Instantiate(IconPrefab);
        go.name = Logs.Fmt("{0} Icon - {1}", m_iconIndex, gameEntry.Title);
        OtherGameIcon icon = go.GetComponent<OtherGameIcon>();

        m_icons.Add(gameEntry.Uid, icon);

        icon.SetGameData(gameEntry, LoadingIconStub);
        icon.Index = m_iconIndex;
	    ++m_iconIndex;
	}

    #endregion

    #region MonoBehaviour implementation

    private void Start()
    {
        // Starts the provider; icons are created only in response to the events it raises
        // afterwards.
        Singleton<OtherGamesDataProvider2>.Instance.Process();
    }

    #endregion

    #region EventHandler functions

    [GEvents.EventHandler]
    void StartLoading(OtherGamesEvents2.StartLoading ev)
    {
        LoadingMarker.SetActive(true);
    }

    [GEvents.EventHandler]
    void FinishLoading(OtherGamesEvents2.FinishLoading ev)
    {
        LoadingMarker.SetActive(false);
    }

    /// <summary>
    /// Creates icons in list order, so Index order matches list order, then lays out all icons.
    /// </summary>
    void PrepareLayout(List<OtherGamesDataProvider2.GameEntry> games)
    {
        games.ForEach(CreateIconObject);

        MakeLayout();
    }

    [GEvents.EventHandler]
    void HandleGamesDataLoaded(OtherGamesEvents2.GamesDataLoaded ev)
    {
        PrepareLayout(ev.GameEntries);
    }

    [GEvents.EventHandler]
    void HandleGamesIconLoaded(OtherGamesEvents2.GameIconLoaded ev)
    {
        OtherGameIcon icon = null;
        if (!m_icons.TryGetValue(ev.Uid, out icon))
        {
            Debug.LogWarning(Logs.Fmt("Notified that game icon loaded, but game entry isn't exist: '{0}'", ev.Uid));
            return;
        }

        icon.SetIconTexture(ev.TextureIcon);
    }

    [GEvents.EventHandler]
    void HandleFinishInitializeData(OtherGamesEvents2.FinishInitializeData ev)
    {
        int createdCount = 0;
        // Entries not yet shown get a new icon; ones already shown only receive the entry's
        // texture.
        ev.GameEntries.ForEach(entry => {
            OtherGameIcon icon = null;
            if (!m_icons.TryGetValue(entry.Uid, out icon))
            {
                CreateIconObject(entry);
                ++createdCount;
            }
            else
            {
                icon.SetIconTexture(entry.Texture);
            }
        });

        // Re-layout only when new icons were added; texture updates keep existing positions.
        if (createdCount > 0)
            MakeLayout();
    }
    #endregion

    #region Layout helper functions

    /// <summary>
    /// Places elements in rows and pages and returns the page count; an empty array returns 1. The
    /// horizontal and vertical steps use the first element's size for every element.
    /// </summary>
    private int MakeGridMultiScreenLayout(float hSpace, float vSpace, IconElement[] allIcons)
    {
        if (allIcons.Length == 0)
        {
            return 1;
        }

        Vector2 iconSize = allIcons[0].Size;

        int index = 0;
        float halfAreaWidth = Area.width / 2.0f;
        float pageOffset = 0.0f;

        // Only the x extent of the returned bounds is used, for centring; its y and z values are
        // fixed.
        Func<List<IconElement>, Bounds> getRowBounds = row => {
            IconElement first = row[0];
            IconElement last = row[row.Count - 1];

            float minX = first.Position.x - first.Size.x / 2.0f;
            float maxX = last.Position.x + last.Size.x / 2.0f;

            return new Bounds(new Vector3(Mathf.Lerp(minX, maxX, 0.5f), 10.0f, 0), new Vector3(Mathf.Abs(maxX - minX), 10.0f, 10.0f));
        };

        // Fills the next row from index on the current page and centres it on the page; an empty
        // row ends the layout. Example: width 1000, hSpace 50, icons 128 wide give centres -386,
        // -208, -30, 148; the icon placed at 326 is dropped because the following step reaches 504
        // >= 500, and the row of four spans -450..212, so it is shifted by +119 to centre on 0.
        Func< List<IconElement> > getNextRow = () => {
            List<IconElement> ret = new List<IconElement>();

            if (index < allIcons.Length)
            {
                float startOffset = -halfAreaWidth + pageOffset + hSpace;
                Vector2 iconSz = allIcons[index].Size;

                float iconOffset = startOffset + iconSz.x / 2.0f;
                float stepSpace;

                while (index < allIcons.Length)
                {
                    ret.Add(allIcons[index]);

                    allIcons[index].Position = new Vector3(iconOffset, 0);

                    stepSpace = iconSize.x + hSpace;

                    iconOffset += stepSpace;

                    // The test looks at the following slot, so the icon just added is dropped and
                    // index is not advanced; that icon starts the next row.
                    if (iconOffset >= halfAreaWidth + pageOffset)
                    {
                        iconOffset -= stepSpace;
                        ret.RemoveAt(ret.Count - 1);
                        break;
                    }

                    ++index;
                }
            }

            if (ret.Count > 0)
            {
                Bounds rowBounds = getRowBounds(ret);
                float offsetDelta = Area.center.x + pageOffset - rowBounds.center.x;

                // Positions carry x only at this point; the caller adds y after the row is
                // returned.
                ret.ForEach(t=>t.Position = new Vector3(t.Position.x + offsetDelta, 0));
            }

            return ret;
        };

        List<IconElement> row = null;

        // The first row's centre sits VSpace plus half an icon below the top of Area.
        float startOffsetY = Area.yMax - (iconSize.y / 2.0f + VSpace);
        float iconOffsetY = startOffsetY;

        int rowsCount = 0;
        int pagesCount = 1;

        bool pageJustCalculated = false;

        while ((row = getNextRow()).Count > 0)
        {
            // The page count rises only when a row actually lands on the new page, so filling the
            // last page exactly adds no empty page.
            if (pageJustCalculated)
            {
                pageJustCalculated = false;
                ++pagesCount;
            }

            ++rowsCount;

            row.ForEach(i => i.Position = i.Position + new Vector3(0, iconOffsetY, 0));

            iconOffsetY -= iconSize.y + vSpace;

            // Example: yMax 500, yMin -500, icons 128 high, spaces 50 give rows at 386, 208, 30,
            // -148 and -326; the next value, -504, is at or below yMin, so the sixth row starts at
            // 386 on a page one width to the right.
            if (iconOffsetY <= Area.yMin)
            {
                iconOffsetY = startOffsetY;
                pageOffset += Area.width;
                pageJustCalculated = true;
            }
        }

        return pagesCount;
    }

    /// <summary>
    /// Lays out every OtherGameIcon found in the scene, not only those in m_icons, in Index order,
    /// then parents them under this object and sets up paging.
    /// </summary>
    void MakeLayout()
    {
        OtherGameIcon[] icons = (OtherGameIcon[])FindObjectsOfType(typeof(OtherGameIcon));
        Array.Sort(icons, (i0, i1) => i0.Index.CompareTo(i1.Index));

        int totalPages = MakeGridMultiScreenLayout(HSpace, VSpace, FUtils.MapArray(icons, (i) => new GameIconElement(i)));

        foreach (OtherGameIcon icon in icons)
        {
            icon.transform.parent = transform;
        }

        // A single page needs no scrolling, so the helper is left as it is.
        if (totalPages > 1)
        {
            ScreenScrollHelper scrollHelper = (ScreenScrollHelper)FindObjectOfType(typeof(ScreenScrollHelper));

            scrollHelper.PagesCount = totalPages;
            scrollHelper.Enabled = true;
            scrollHelper.InitializeElements();
        }
    }

    /// <summary>
    /// Editor preview: draws Area and runs the real layout on IconsCount placeholders of
    /// PreviewIconSize, so edits to Area, HSpace and VSpace are visible before play.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        Gizmos.color = EdSettings.AreaColor;
        Gizmos.DrawWireCube(Area.center, new Vector3(Area.width, Area.height, 10.0f));

        IconElement[] tempIcons = new IconElement[EdSettings.IconsCount];

        for (int i = 0; i < tempIcons.Length; i++)
        {
            tempIcons[i] = new GizmoIconElement(EdSettings.PreviewIconSize);
        }

        MakeGridMultiScreenLayout(HSpace, VSpace, tempIcons);

        Gizmos.color = EdSettings.IconColor;
        foreach (IconElement icon in tempIcons)
        {
            Gizmos.DrawWireCube(icon.Position, new Vector3(icon.Size.x, icon.Size.y, 10.0f));
        }
    }

    #endregion
}
