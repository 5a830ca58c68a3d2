/*
 * Draws an altitude profile graph for a line or a track and keeps it sized to the screen. Each
 * Draw overload builds a Profile from the object's line and passes it to
 * DrawMeshWithDoubleVertices, which fills a coloured strip mesh. The mesh step also sets
 * meshWidth, meshHeight, originX and originY, which DrawGrid and DrawBgRect then read to place the
 * axes and labels, so the mesh must be built first. The last drawn object is kept so that Update
 * can call Draw again when the screen size changes. Hide clears the stored objects.
 */
#define DALVOLIX_DEV

using System.Collections.Generic;
using UnityEngine;
using AssemblyCSharp;
using Vectrosity;
using System.Linq;

/// <summary>
/// Display the graphs for line, track and run properties
/// </summary>
public class MenuControllerProfileWidgetDisplayMenu : MenuController
{
    [Header("ProfileWidgetDisplayMenu")]
    public AudioClip[] sfxAudioClips;

    public Dictionary<string, AudioClip> sfxList = new Dictionary<string, AudioClip>();

    public UILabel labelHeader;
    public UILabel labelXAxis;
    public UILabel labelYAxis;

    public UILabel labelYAxisMinValue;
    public UILabel labelXAxisMaxValue;
    public UILabel labelYAxisMaxValue;

    public UISprite spriteBackground;
    public UISprite spriteXAxis;
    public UISprite spriteYAxis;

    public Transform xAxisEndMarker;
    public Transform yAxisEndMarker;

    public GameObject profileMeshContainer;

    /// <summary>
    /// Both start at 0, so the first Update while the panel is showing always finds a size change
    /// and redraws.
    /// </summary>
    private float storedScreenWidth;
    private float storedScreenHeight;

    private bool firstShowing = true;

    protected static MenuControllerProfileWidgetDisplayMenu _instance;
    public Material profileMaterial;

    private MaterialPalette palette;

    /// <summary>
    /// Doubled to give meshWidth. Draw overwrites it with 0.6 on any device other than a phone.
    /// </summary>
    public float ProportionOfScreenMaxDimension = 1.0f;
    /// <summary>
    /// Multiplies the altitude-to-distance ratio. For example, a 200 m drop over 1000 m with 1.3
    /// gives deltaRatio 0.26, so a mesh 1.2 units wide is 0.312 units high.
    /// </summary>
    public float VerticalExaggeration = 1.3f; //Increase the path height relative to overall left to right length
    private const float orthoScaleFactor = 2;

    private const float positionProportionUp = 0.05f;
    private const float positionProportionRight = 0.03f;

    /// <summary>
    /// DrawMeshWithDoubleVertices overwrites this with -0.9, so the inspector value only lasts
    /// until the first draw.
    /// </summary>
    public float originY = 30;
    public Color gridColor;

    public Vector3 MeshPosition;
    private float meshZPos;

    /// <summary>
    /// meshHeight, meshWidth and originX use the layout space of ConvertToScreen, where 2 units
    /// span the screen height. They are written by the mesh builders and read by DrawGrid and
    /// DrawBgRect.
    /// </summary>
    private float meshHeight;
    private float meshWidth;
    private float originX;

    /// <summary>
    /// The colour builders read this field, so it must be assigned before mesh.colors is set.
    /// </summary>
    private Profile profile;
    private Vector3[] vertices;

    private MeshFilter meshFilter;

    private VectorLine bgRect;
    private VectorLine grid;
    private VectorLine profileLine;

    /// <summary>
    /// After a Draw, only one of these two is meant to drive a redraw. AdaptUIToScreenSize tries
    /// myManagedObject first.
    /// </summary>
    private IManagedObjectUIProxy myManagedObject;
    private TrackManagedObject myTrackManagedObject;

    public override void Show()
    {
        base.Show();

        // Update returns early unless this panel is active, so it must be turned on for resize
        // tracking to work.
        MainMenuPanelGO.SetActive(true);

        if(firstShowing)
        {
            firstShowing = false;
        }
    }

    public override void Hide()
    {
        base.Hide();

        MainMenuPanelGO.SetActive(false);
        mainPanel.gameObject.SetActive(false);

        // With both references cleared, a later resize has nothing to redraw until the next Draw.
        myManagedObject = null;
        myTrackManagedObject = null;
    }

    /// <summary>
    /// ManagedMenu for profile-related displays. (Singleton Accessor)
    /// </summary>
    public static MenuControllerProfileWidgetDisplayMenu instance
    {
        get
        {
            if(_instance == null)
            {
                // The scene search runs only while the cache is empty. If no instance exists, the
                // getter logs a warning and returns null.
                _instance = FindObjectOfType(typeof(MenuControllerProfileWidgetDisplayMenu)) as MenuControllerProfileWidgetDisplayMenu;
                if(_instance == null)
                {
                    Debug.Log("Warning: there should always be an instance of MenuControllerProfileWidgetDisplayMenu in the scene.");
                }
            }
            return _instance;
        }
    }

    /// <summary>
    /// The currently-loaded profile colour palette.
    /// </summary>
    public MaterialPalette Palette
    {
        get {
            // The palette is built on first access, so ProfileManager must be available by then.
            if(palette == null) LoadPalette();
            return palette;
        }
    }

    // Use this for initialization
    void Start()
    {
    }

    /// <param name="managedObject">The device being drawn in the profile graph.</param>
    public void Draw(IManagedObjectUIProxy managedObject)
    {
        // The menu is shown first so that the panel is active before the mesh and labels are laid
        // out.
        if(!IsShowing())
        {
            Show();
        }

        if(managedObject != null)
        {
            myManagedObject = managedObject;

            // If there is no default line, only a log entry is written, and the mesh and labels
            // from the previous draw stay in place.
            Line line = managedObject.GetDefaultLine();

            if(line != null)
            {
                profile = new Profile(line);
                // For example, on a non-phone device the mesh becomes 0.6 × 2 = 1.2 units wide
                // before any landscape scaling.
                if(DisplayManager.instance.Device != DisplayManager.DeviceType.Phone)
                {
                    ProportionOfScreenMaxDimension = 0.6f;
                }
                // The order matters: the mesh step sets the origin and size fields that DrawGrid
                // and DrawBgRect read.
                DrawMeshWithDoubleVertices(profile);

                DrawGrid();
                DrawBgRect(managedObject);
            }
            else
            {
                Debug.Log("!!!!!!!!!!!!!!!!managedPiste or line for piste missing, check error!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
            }        
        }
    }

    /// <param name="managedTrack">The track being drawn in the profile graph.</param>
    public void Draw(TrackManagedObject managedTrack)
    {
        if(!IsShowing())
        {
            Show();
        }

        if(managedTrack != null)
        {
            // Any stored managed object is cleared, because AdaptUIToScreenSize checks it first.
            myManagedObject = null;
            myTrackManagedObject = managedTrack;

            if(managedTrack != null && managedTrack.Line != null)
            {
                profile = new Profile(managedTrack.Line);
                if(DisplayManager.instance.Device != DisplayManager.DeviceType.Phone)
                {
                    ProportionOfScreenMaxDimension = 0.6f;
                }
                // DrawMeshWithDoubleVertices stores the Profile it receives in the profile field,
                // replacing the one assigned just above.
                DrawMeshWithDoubleVertices(new Profile(managedTrack.Line));

                DrawGrid();
                DrawBgRect(managedTrack);
            }
            else
            {
                Debug.Log("!!!!!!!!!!!!!!!!managedTrack or line for track missing, check error!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
            }
        }
    }

    private void LoadPalette()
    {
        // Built from the profile manager's gradient material. The Palette getter calls this
        // lazily.
        palette = new MaterialPalette(Terrascope.Instance.ProfileManager.GradientMaterial, 9);
    }

    private void DrawBgRect(IManagedObjectUIProxy managedObject)
    {
        if(bgRect != null)
        {
            VectorLine.Destroy(ref bgRect);
        }

        const int count = 2;
        Vector2[] points = new Vector2[count];

        float widthOffset = 1.05f;
        float heightOffset = 1.1f;
        // Both points sit above originY at half of the mesh height scaled by 1.1. The second point
        // reaches 1.05 times the mesh width.
        points[0] = NGUIUtilities.NguiToScreen(ConvertToScreen (new Vector2(originX, originY + meshHeight * heightOffset * 0.5f)));
        points[1] = NGUIUtilities.NguiToScreen(ConvertToScreen (new Vector2(originX + meshWidth * widthOffset, originY + meshHeight * heightOffset * 0.5f)));

        labelHeader.text = managedObject.Name;
        // Only the y value of the first point is used: the header sits 20 units above it, keeping
        // its own x and z.
        labelHeader.transform.localPosition = new Vector3(labelHeader.transform.localPosition.x, points[0].y + 20, labelHeader.transform.localPosition.z);

        // The length labels the end of the x-axis. The start altitude labels the top of the y-axis
        // and the end altitude labels the bottom.
        AbstractManagedObjectUIProxy<PisteManagedObject>.LineProperties lineProperties = new AbstractManagedObjectUIProxy<PisteManagedObject>.LineProperties(managedObject.GetDefaultLine());

        labelXAxisMaxValue.text = lineProperties.Display_Length;
        labelYAxisMinValue.text = lineProperties.Display_EndAltitudeWithoutUnit;
        labelYAxisMaxValue.text = lineProperties.Display_StartAltitudeWithoutUnit;

    }

    /// The same as above but for track instead.
    private void DrawBgRect(TrackManagedObject managedTrack)
    {
        if(bgRect != null)
        {
            VectorLine.Destroy(ref bgRect);
        }

        const int count = 2;
        Vector2[] points = new Vector2[count];

        float widthOffset = 1.05f;
        float heightOffset = 1.1f;
        points[0] = NGUIUtilities.NguiToScreen(ConvertToScreen (new Vector2 (originX, originY + meshHeight * heightOffset * 0.5f)));
        points[1] = NGUIUtilities.NguiToScreen(ConvertToScreen (new Vector2 (originX + meshWidth * widthOffset, originY + meshHeight * heightOffset * 0.5f)));

        // The track overload takes the same steps but reads the name, length and altitudes from
        // the Track itself.
        labelHeader.text = managedTrack.Track.Name;
        labelHeader.transform.localPosition = new Vector3(labelHeader.transform.localPosition.x, points[0].y + 20, labelHeader.transform.localPosition.z);

        labelXAxisMaxValue.text = managedTrack.Track.GetDisplay_TotalLength(false, false);
        labelYAxisMinValue.text = managedTrack.Track.GetDisplay_EndAltitude (false, false);
        labelYAxisMaxValue.text = managedTrack.Track.GetDisplay_StartAltitude (false, false);

    }

    private void DrawGrid()
    {
        if (grid != null)
            VectorLine.Destroy(ref grid);

        // Points 0 to 1 run down the y-axis from 1.1 times the mesh height to originY. Points 2 to
        // 3 run along the x-axis to 1.05 times the mesh width, so the axes extend slightly past
        // the mesh.
        Vector2[] points = new Vector2[4];

        float widthOffset = 1.05f;
        float heightOffset = 1.1f;
        points[0] = NGUIUtilities.NguiToScreen(ConvertToScreen (new Vector2(originX, originY + meshHeight * heightOffset)));

        //Add another point for the very bottom of the vertical line
        points[1] = NGUIUtilities.NguiToScreen(ConvertToScreen (new Vector2(originX, originY)));

        //Add a point for the left side of the horizontal line
        points[2] = NGUIUtilities.NguiToScreen(ConvertToScreen (new Vector2(originX, originY)));
        points[3] = NGUIUtilities.NguiToScreen(ConvertToScreen (new Vector2(originX + meshWidth * widthOffset, originY)));

        // Only the local y of the y-axis sprite changes; x and z are kept.
        spriteYAxis.transform.localPosition = new Vector3(spriteYAxis.transform.localPosition.x, -0.2f, spriteYAxis.transform.localPosition.z);
    }

    /// Alternates two grey tones between neighbouring segments of the profile.
    private Color[] CreateVertexColours(Mesh mesh)
    {
        // Colours the two-vertex layout from DrawMesh. Each Segments[i].x is a point index, and
        // point p owns vertices 2p and 2p+1. For example, with x values 0, 5 and 9, vertices 0 to
        // 9 get dark grey (i = 1) and vertices 10 to 17 get light grey (i = 2). Vertices outside
        // the first and last mark keep the default clear colour.
        Color[] colors = new Color[mesh.vertices.Length];

        float segmentSize = 1.0f / profile.Segments.Count;
        float yMark = segmentSize;

        for(int i = 1; i < profile.Segments.Count; i++)
        {
            int start = (int)profile.Segments[i-1].x;
            int end = (int)profile.Segments[i].x;

            for(int j = start * 2; j < end * 2; j++)
            {
                //Alternate colours for segmentation graph
                if(i % 2 != 0)
                {
                    colors[j] = new Color(0.5f, 0.5f, 0.5f, 0.8f);
                }
                else
                {
                    colors[j] = new Color(0.95f, 0.95f, 0.95f, 0.8f);
                }
            }

            yMark += segmentSize;
        }

        return colors;
    }

    private Color[] CreateDoubleVertexColours(Mesh mesh)
    {
        // Uses the four-vertex layout, where the gap between points i and i+1 owns vertices 4i to
        // 4i+3. One colour per gap gives sharp colour changes between gaps with no blending.
        Color[] colors = new Color[mesh.vertices.Length];

        //iterate through the set of points and assign them individual colours based on their slope (normal)
        for(int i = 0; i < profile.Points.Count - 1; i++)
        {
            //Assign colours according to gradient of track
            var normalAngle = profile.Points[i+1].z;
            // The z value of the point ending the gap is used as an angle in degrees. A negative
            // angle maps to 1; otherwise the cosine is used. For example, 30° gives about 0.866.
            var angleValue 	= normalAngle < 0 ? 1 : Mathf.Cos(normalAngle * Mathf.Deg2Rad);

            // The greyscale branch receives the raw angle, not its cosine.
            var col = Terrascope.Instance.ProfileManager.UseColour ?
                Palette.GetColour(angleValue, Terrascope.Instance.ProfileManager.Alpha) :
                GetGreyScaleGradientColour(normalAngle);

            colors[i*4+0] = col;
            colors[i*4+1] = col;
            colors[i*4+2] = col;
            colors[i*4+3] = col;
        }

        return colors;
    }

    private Color[] CreateDoubleVertexColoursWithSegmentation(Mesh mesh)
    {
        Color[] colors = new Color[mesh.vertices.Length];

        // Each SegmentsV2 entry holds the point index that ends the segment in x and its gradient
        // in y. Entries are walked in order, starting from point 0.
        var segments = profile.SegmentsV2;

        int point = 0;
        for(int seg = 0; seg < segments.Count; seg++)
        {
            var nextPoint = (int)segments[seg].x;

            Color col = GetGreyScaleGradientColour(segments[seg].y);

            // For example, entries (3, 10) and (7, 40) colour vertices 0 to 11 (gaps 0 to 2) and
            // then vertices 12 to 27 (gaps 3 to 6). Vertices past the last entry keep the default
            // clear colour.
            for(int i = point * 4; i < nextPoint * 4; i++)
            {
                colors[i] = col;
            }

            point = nextPoint;
        }

        return colors;
    }

    private Color GetGreyScaleGradientColour(float gradient)
    {
        float lowBound = 0.3f;
        // Maps gradient 0 to 0.7, 27.5 to 0.35 and 55 to 0, so steeper segments are darker. Values
        // outside 0 to 55 are not clamped here.
        var gs = 1 - (lowBound + (1 - lowBound) * (gradient / 55));
        return new Color(gs, gs, gs, Terrascope.Instance.ProfileManager.Alpha);
    }

    private Color GetColourGradientColour(float gradient)
    {
        return new Color();
    }

    private Vector2 ConvertToScreen(Vector2 position)
    {
        // Scales so that 2 units equal the screen height on both axes. For example, (0.6, -0.9) on
        // a 1000-pixel-high screen becomes (300, -450).
        return new Vector2((position.x / 2) * Screen.height,
                           (position.y / 2) * Screen.height);
    }

    /// <summary>
    /// Draw the mesh between the points given in the profile parameter
    /// </summary>
    /// <param name="profile">Profile is a list of points (Vector3) and segmentations (int)</param>
    private void DrawMesh(Profile profile)
    {
        this.profile = profile;

        Mesh mesh = new Mesh();

        //numvertices corresponds to the number of points in the profile * 2 (some vertices are duplicate, as the same point can have mutually exclusive material properties)
        var numVertices = profile.Points.Count * 2;
        // Point i gives vertex 2i at the baseline and vertex 2i+1 at its scaled altitude.
        // Neighbouring gaps share these vertices, so their colours blend.
        vertices = new Vector3[numVertices];

        Vector2[] uvs = new Vector2[numVertices];

        Vector3[] profilePoints = profile.Points.ToArray();

        float maxAltitude = profilePoints.Max(item => { return item.y;});

        float minAltitude = profilePoints.Min(item => { return item.y;});

        float deltaAltitude = maxAltitude - minAltitude;
        float totalHorizontalDistance = profile.HorizontalLength;

        // For example, 0.6 gives 1.2. In landscape at 2048×1536 this becomes 1.6.
        meshWidth = ProportionOfScreenMaxDimension * 2;

        if (Screen.width > Screen.height)
        {
            //If landscape mode, rotate the proportions, e.g. for an iPad look sideways at it for the correct proportions
            meshWidth *= (float)Screen.width / (float)Screen.height;
        }

        // Height follows the real altitude-to-distance ratio times VerticalExaggeration, so the
        // mesh keeps its shape as the width changes.
        float deltaRatio = deltaAltitude * VerticalExaggeration / totalHorizontalDistance;

        meshHeight = meshWidth * deltaRatio;

        //Texture coordinates are within the 0-1 range, a bit like per cent
        for(int i = 0; i < profilePoints.Length; i++)
        {
            //get the texture coordinate as the relative distance across the horizontal component of the profile path
            float proportion = profilePoints[i].x / totalHorizontalDistance;
            vertices[i*2]	= new Vector3(proportion * meshWidth, 0, 0);
            uvs[i*2]		= new Vector2(proportion, 0);
            float proportionUp = ((profilePoints[i].y - minAltitude) / deltaAltitude);
            vertices[i*2+1]	= new Vector3(proportion * meshWidth, proportionUp * meshHeight, 0);
            uvs[i*2+1]		= new Vector2(proportion, proportionUp);
        }

        mesh.name = profileMeshContainer.name + "_Mesh";
        mesh.vertices = vertices;
        mesh.triangles = GetTriangles(profile.Points.Count);
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();


        // Segment colouring here assumes the two-vertices-per-point layout built above.
        mesh.colors = CreateVertexColours(mesh);

        MeshFilter meshFilter = profileMeshContainer.GetComponent<MeshFilter>();

        if(meshFilter != null)
        {
            meshFilter.sharedMesh = mesh;
        }

        profileMeshContainer.GetComponent<Renderer>().material = profileMaterial;

        // For example, at 2048×1536 the aspect ratio is about 1.333, so originX is about -1.253.
        originX = -((float)Screen.width/(float)Screen.height) * 0.94f; 
    }

    private void DrawMeshWithDoubleVertices(Profile profile)
    {
        this.profile = profile;

        Mesh mesh = new Mesh();

        // Each gap between neighbouring points gets its own four vertices. For example, 3 points
        // give 8 vertices.
        var numVertices = (profile.Points.Count-1) * 4;

        vertices = new Vector3[numVertices];

        Vector3[] profilePoints = profile.Points.ToArray();

        float maxAltitude = profilePoints.Max(item => { return item.y;});

        float minAltitude = profilePoints.Min(item => { return item.y;});

        // If all points share one altitude, deltaAltitude is 0. Then meshHeight is 0 and
        // proportionUp is a float division by zero.
        float deltaAltitude = maxAltitude - minAltitude;
        float totalHorizontalDistance = profile.HorizontalLength;

        meshWidth = ProportionOfScreenMaxDimension * 2;

        if (Screen.width > Screen.height)
        {
            //If landscape mode, rotate the proportions, e.g. for an iPad look sideways at it for the correct proportions
            meshWidth *= (float)Screen.width / (float)Screen.height;
        }

        float deltaRatio = deltaAltitude * VerticalExaggeration / totalHorizontalDistance;

        meshHeight = meshWidth * deltaRatio;

        // For each point, x is its share of the horizontal length scaled to meshWidth, and y is
        // its altitude within the min–max range scaled to meshHeight.
        for(int i = 0; i < profilePoints.Length; i++)
        {
            //get the texture coordinate as the relative distance across the horizontal component of the profile path
            float proportion = profilePoints[i].x / totalHorizontalDistance;
            float proportionUp = ((profilePoints[i].y - minAltitude) / deltaAltitude);

            // A middle point is written twice: at 4i-2 and 4i-1 as the end of gap i-1, and at 4i
            // and 4i+1 as the start of gap i. The first point writes only 0 and 1, and the last
            // writes only the final two slots. For example, with 3 points the slots are 0, 1; 2,
            // 3, 4, 5; 6, 7.
            bool addIn = true;
            int subtractFromEnd = -2;
            if(i == 0) {
                addIn = false;
                subtractFromEnd = 0;
            } else if (i == profilePoints.Length-1) {
                addIn = false;
            }
            vertices[i*4+subtractFromEnd]  = new Vector3(proportion * meshWidth, 0, 0);
            if (addIn) vertices[i*4+subtractFromEnd+2]  = new Vector3(proportion * meshWidth, 0, 0);
            vertices[i*4+subtractFromEnd+1]  = new Vector3(proportion * meshWidth, proportionUp * meshHeight, 0);
            if (addIn) vertices[i*4+subtractFromEnd+3]  = new Vector3(proportion * meshWidth, proportionUp * meshHeight, 0);
        }


        mesh.name = profileMeshContainer.gameObject.name + "_Mesh";
        mesh.vertices = vertices;
        mesh.triangles = GetTrianglesWithDoubleVertices(profile.Points.Count);
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();


        // The profile manager's setting chooses between one colour per SegmentsV2 range and one
        // colour per gap.
        if(Terrascope.Instance.ProfileManager.UseSegmentation)
        {
            mesh.colors = CreateDoubleVertexColoursWithSegmentation(mesh);
        }
        else
        {
            mesh.colors = CreateDoubleVertexColours(mesh);
        }

        MeshFilter meshFilter = profileMeshContainer.GetComponent<MeshFilter>();

        if(meshFilter != null)
        {
            meshFilter.sharedMesh = mesh;
        }

        profileMeshContainer.GetComponent<Renderer>().material = profileMaterial;

        originX = -((float)Screen.width/(float)Screen.height) * 0.94f; 

        // After this, the grid and header labels are drawn from this fixed origin rather than the
        // inspector value.
        originY = -0.9f;
        profileMeshContainer.transform.localPosition = new Vector3(originX + 0.1f, originY + 1.5f, meshZPos);
        // On phones the container gets a fixed uniform scale: 181 in landscape and 308 in
        // portrait. Other devices keep their current scale.
        if(DisplayManager.instance.Device == DisplayManager.DeviceType.Phone)
        {
            if(Screen.width > Screen.height)
            {
                profileMeshContainer.transform.localScale = new Vector3(181, 181, 1);
            }
            else
            {
                profileMeshContainer.transform.localScale = new Vector3(308, 308, 1);
            }
        }

        // The markers are placed at the container position plus the renderer's world width or
        // height. PositionProfile reads the y marker.
        xAxisEndMarker.position = new Vector3(profileMeshContainer.transform.position.x + profileMeshContainer.GetComponent<Renderer>().bounds.size.x, 0, 0);
        yAxisEndMarker.position = new Vector3(0,profileMeshContainer.transform.position.y + profileMeshContainer.GetComponent<Renderer>().bounds.size.y, 0);

        Debug.Log ("orthoScaleFactor:" + orthoScaleFactor);

        PositionProfile();

        // Runs PositionProfile again half a second later, so the panel placement is worked out
        // again from the marker positions at that time.
        Invoke("PositionProfile", 0.5f);
    }

    private void PositionProfile()
    {
        //Automatic Height placement
        var moveToY = yAxisEndMarker.transform.localPosition.y * -1 - 60; //use original widget UI-element position to position profile

        Debug.Log ("PositionProfile(),targetY:" + moveToY);

        // Moves the panel left by half the mesh's world width. Its world y and z are set to 0, and
        // the next lines then replace the local y.
        instance.MainMenuPanelGO.transform.position = new Vector3(-profileMeshContainer.GetComponent<Renderer>().bounds.size.x / 2, 0, 0); //automatic

        Vector3 currentLocation = instance.MainMenuPanelGO.transform.localPosition;
        instance.MainMenuPanelGO.transform.localPosition = new Vector3(currentLocation.x, moveToY, currentLocation.z);
    }

    public static Bounds GetMeshBoundingBox(Transform transform)
    {
        GameObject obj = transform.gameObject;

        // Collects the MeshRenderers on this object and its children.
        MeshRenderer[] renderers = obj.GetComponentsInChildren<MeshRenderer>();

        if (renderers.Length > 0)
        {
            // Starts from the first bounds and grows to include the rest. With no renderers, a
            // zero-size Bounds at the origin is returned.
            Bounds bounds = renderers[0].bounds;

            for (int i = 1; i < renderers.Length; i++)
            {
                bounds.Encapsulate(renderers[i].bounds);
            }

            return bounds;
        }

        return new Bounds();
    }

    private int[] GetTriangles(int numPoints)
    {
        // Two triangles, six indices, for each gap between neighbouring points. For example, gap 0
        // gives (1, 2, 0) and (3, 2, 1), using the bottom and top vertices of points 0 and 1.
        int[] triangles = new int[(numPoints - 1) * 6];

        int j = 0;
        for(int i = 0; i < numPoints - 1; i++)
        {
            int vertexIndex = i * 2;

            triangles[j + 0] = vertexIndex + 1;
            triangles[j + 1] = vertexIndex + 2;
            triangles[j + 2] = vertexIndex + 0;

            triangles[j + 3] = vertexIndex + 3;
            triangles[j + 4] = vertexIndex + 2;
            triangles[j + 5] = vertexIndex + 1;

            j += 6;
        }

        return triangles;
    }

    private int[] GetTrianglesWithDoubleVertices(int numPoints)
    {
        int[] triangles = new int[(numPoints - 1) * 6];

        int j = 0;
        for(int i = 0; i < numPoints - 1; i++)
        {
            // Uses the same index pattern with a stride of 4, so each gap uses only its own copies
            // (4k to 4k+3) and never shares vertices with its neighbours.
            int vertexIndex = i * 4;

            triangles[j + 0] = vertexIndex + 1;
            triangles[j + 1] = vertexIndex + 2;
            triangles[j + 2] = vertexIndex + 0;

            triangles[j + 3] = vertexIndex + 3;
            triangles[j + 4] = vertexIndex + 2;
            triangles[j + 5] = vertexIndex + 1;

            j += 6;
        }

        return triangles;
    }

    /// <summary>
    /// Reverses winding order of all mesh triangles - for mesh face orientation correction.
    /// </summary>
    /// <param name="mesh">The mesh to reverse winding order for.</param>
    private void ReverseTriangleWindings(Mesh mesh)
    {
        int[] triangles = mesh.triangles;

        // Swapping the second and third index of each triple flips which side faces forward. For
        // example, (1, 2, 0) becomes (1, 0, 2).
        for(int i = 0; i < triangles.Length; i += 3)
        {
            int swap = triangles[i + 1];

            triangles[i + 1] = triangles[i + 2];
            triangles[i + 2] = swap;
        }

        // The array is written back because mesh.triangles returns a copy. Normals are then
        // recalculated to match the new facing.
        mesh.triangles = triangles;
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
    }

    private void AdaptUIToScreenSize()
    {
        // If both references are set, the managed object wins, which is why the track Draw clears
        // it.
        if(myManagedObject != null)
        {
            Draw(myManagedObject);
        }
        else if(myTrackManagedObject != null)
        {
            Draw(myTrackManagedObject);
        }
        else
        {
            Debug.LogError("Unknown object");
        }
    }

    private void OnScreenResize()
    {
        AdaptUIToScreenSize();
    }

    // Update is called once per frame
    void Update()
    {
        // No resize work is done while the panel is missing, inactive or hidden. A size change
        // that happens while hidden is picked up on the first frame after showing.
        if(!MainMenuPanelGO || !MainMenuPanelGO.activeSelf || !IsShowing())
        {
            return;
        }

        //iOS7 code -> track screen size to initiate a resize of the widget and description elements when it's resized.
        //this is currently implemented to watch for an orientation change on the iPad.
        if(storedScreenWidth != Screen.width || storedScreenHeight != Screen.height)
        {
            OnScreenResize();

            // The new size is stored only after the redraw, so each change triggers exactly one
            // redraw.
            storedScreenWidth = Screen.width;
            storedScreenHeight = Screen.height;
        }
    }
}
