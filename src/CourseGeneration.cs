using UnityEngine;
using System.Collections;
using ElvoRa;

/**
 * Handles procedurally generating the course (and its options, like lighting, clouds and weather).
 */
public class CourseGeneration : MonoBehaviour
{
    // The height of the tee-off spot, it is generated first in terrain gen so it can be used by golf ball.
    public static float teeOffHeight;

    // Properties of terrain gen, see the terrain function below.
    private static float groundHeight;
    private static float xFreq;
    private static float zFreq;
    private static float xScale;
    private static float zScale;
    private static float xOffset;
    private static float zOffset;
    private static float xFreq2;
    private static float zFreq2;
    private static float xScale2;
    private static float zScale2;
    private static float teeOffRadius;
    private static float holeRadius;
    private static float holeX;
    private static float holeZ;
    private static float fairwayRadius;
    private static float fairwayOffset;
    private static float fairwayScale;
    private static float fairwayWarp;
    private static float sandtrapHeight;

    // Various colors that the terrain gen will use.
    private readonly static Color matColorGreen = new Color(0f, 0f, 1f, 0f);
    private readonly static Color matColorFairway = new Color(0f, 1f, 0f, 0f);
    private readonly static Color matColorRough = new Color(1f, 0f, 0f, 0f);
    private readonly static Color matColorSand = new Color(0f, 0f, 0f, 1f);

    // Base diffuse and specular colors for the terrain materials, randomized a bit for each course.
    private readonly Vector4[] materialColors = new Vector4[] {
        new Vector4(10f / 255f, 96f / 255f, 26f / 255f, 1f),
        new Vector4(123f / 255f, 179f / 255f, 98f / 255f, 1f),
        new Vector4(43f / 255f, 153f / 255f, 47f / 255f, 1f),
        new Vector4(190f / 255f, 235f / 255f, 151f / 255f, 1f),
        new Vector4(86f / 255f, 241f / 255f, 23f / 255f, 1f),
        new Vector4(214f / 255f, 252f / 255f, 182f / 255f, 1f),
        new Vector4(249f / 255f, 198f / 255f, 50f / 255f, 1f),
        new Vector4(221f / 255f, 185f / 255f, 127f / 255f, 1f)
    };

    // The materials and others can be set up via the inspector instead of finding them manaully.
    public Material mapBackground;
    public Transform teeOff;
    public Transform hole;
    public Transform ground;
    public ParticleSystem clouds;
    public Light sunLight;
    public GameObject[] detailObjects;
    public Vector2[] detailObjectScales;
    public Vector2[] detailObjectRanges;

    // The main class that handles the procedural terrain and all of its chunks.
    private ProceduralTerrain pg;

    /**
     * Called when the course is first being loaded, the course generation is set up and generated here.
     */
    void Start()
    {
        pg = GetComponent<ProceduralTerrain>();
        pg.terrainChunkFunction = terrainChunk;
        Generate();
    }

    /**
     * Called upon starting a new course, generates the variables for terrain gen, and everything else,
     * before setting the start the actual generation.
     */
    public void Generate()
    {
        // widthScale is an int in [2, 5]; it bounds the hole's X to at most +/-40 units from the
        // centre line.
        int widthScale = Random.Range(2, 6);
        // Range is heavily skewed below 3, so most courses clamp to depthScale 3, a short hole;
        // only about 8 of 102 draws give 4 to 11.
        int depthScale = Random.Range(-90, 12);
        if (depthScale < 3)
        {
            depthScale = 3;
        }
        groundHeight = Random.Range(-10f, 10f);
        teeOffHeight = groundHeight + Random.Range(0.5f, 3f);
        teeOffRadius = Random.Range(8f, 20f);
        xFreq = Random.Range(0.01f, 0.2f);
        zFreq = Random.Range(0.01f, 0.2f);
        xScale = Random.Range(0f, 1.5f);
        zScale = Random.Range(0f, 1.5f);
        float heightScale = Random.Range(0.1f, 2f);
        // Hill amplitudes are scaled together so one heightScale controls overall bumpiness.
        xScale *= heightScale;
        zScale *= heightScale;
        xOffset = Random.Range(-Mathf.PI, Mathf.PI);
        zOffset = Random.Range(-Mathf.PI, Mathf.PI);
        // Sand sits below groundHeight by up to 4 * heightScale, so taller hills get deeper traps;
        // only terrain dipping below this value turns to sand.
        sandtrapHeight = groundHeight - Random.Range(0.1f, 4f * heightScale);
        fairwayRadius = Random.Range(6f, 24f);
        fairwayOffset = Random.Range(-100f, 100f);
        fairwayWarp = Random.Range(1f, 12f);
        fairwayScale = Random.Range(0.3f, 3f);
        holeRadius = Random.Range(6f, 15f);
        holeX = Random.Range(-8f * widthScale, 8f * widthScale);
        // With depthScale 3 the hole lies 20 to 52.5 units down the Z axis; at 11 it can reach
        // 192.5.
        holeZ = Random.Range(20f, 17.5f * depthScale);
        // Blacks out the view instantly so the player never sees terrain chunks appear; the later
        // lerp at the end of setup fades it back in.
        RenreVan.VRClient.Client.LerpOverlayColor(Color.black, Color.black, 0f, null);
        StartCoroutine(waitForGeneration());
    }

    /**
     * Start the ProceduralTerrain and wait until it has finished while changes will then happen with the skybox, ball, other features.
     */
    IEnumerator waitForGeneration()
    {
        // Generation starts here and is polled, so terrain() must not be sampled for placement
        // until IsGenerating() is false.
        pg.UpdateMesh();
        while (pg.IsGenerating())
        {
            yield return new WaitForSeconds(0.5f);
        }
        // Speed up the reflection updates while the course is being set up.
        float reflectionUpdateDelay = QuaveRel.QuaveRel.quaveRel.reflectionUpdateDelay;
        // Restored after setup finishes; the saved value must be read before this overwrite.
        QuaveRel.QuaveRel.quaveRel.reflectionUpdateDelay = 0.0001f;

        Color mat = new Color();
        // Place the tee-off and offset over the camera
        float height;
        terrain(0f, 0f, out height, ref mat);
        teeOff.localPosition = new Vector3(2f, height + 0.1f, 0f);
        // Moves the game root so the player stands on the tee height; the tee sits inside
        // teeOffRadius and is flat at teeOffHeight.
        Game.game.transform.localPosition = new Vector3(0f, height, 0f);
        // Place the hole and align it to the slope
        terrain(holeX, holeZ, out height, ref mat);
        Vector3 holePosition = new Vector3(holeX, height + 0.04f, holeZ);
        hole.localPosition = holePosition;
        // The derivative's Y is the fixed step and X/Z are height drops, so it points roughly
        // along the surface normal; the hole faces up the slope.
        hole.localRotation = Quaternion.LookRotation(sampleDistanceDerivative(holePosition.x, holePosition.y, holePosition.z).normalized);
        // Places the base plane below the lowest point the sine hills can reach (groundHeight -
        // xScale - zScale) with 0.5 margin.
        ground.localPosition = new Vector3(0f, groundHeight - (xScale + zScale + 0.5f), 0f);
        // Setup the materials
        int propColor = Shader.PropertyToID("_DiffuseColor");
        int propSpecColor = Shader.PropertyToID("_SpecularColor");
        int matColor = 0;
        Vector4 color = Random.ColorHSV();
        Material[] materials = pg.materials;
        for (int i = 0; i < materials.Length; i++)
        {
            Material mate = materials[i];
            // Shader properties are named _DiffuseColor, _DiffuseColor2, _DiffuseColor3 and so on;
            // index 0 has no suffix.
            string str = i == 0 ? string.Empty : (i + 1).ToString();
            // Two colors are consumed per material, so materialColors supports at most four
            // materials; a fifth would index past the array.
            mate.SetColor("_DiffuseColor" + str, materialColors[matColor++] + color * Random.Range(-0.1f, 0.1f));
            mate.SetColor("_SpecularColor" + str, materialColors[matColor++] + color * Random.Range(-0.1f, 0.1f));
        }
        // Spawn the detail (tree, cactus, rocks) objects
        int dat = Random.Range(0, detailObjects.Length);
        Vector2 range = detailObjectRanges[dat];
        // Upper bound is exclusive for ints, so range (5, 10) yields 5 to 9 objects.
        int dobjectCount = Random.Range((int)range.x, (int)range.y);
        GameObject dobject = detailObjects[dat];
        Vector2 scales = detailObjectScales[dat];
        // sharedMaterial is edited, so every spawned copy shares this tint.
        Material dmat = dobject.GetComponent<MeshRenderer>().sharedMaterial;
        Color dmatColor = Random.ColorHSV(0f, 0.4f, 0f, 1f, 0.3f, 1f);
        dmat.SetColor(propColor, dmatColor);
        dmat.SetColor(propSpecColor, Color.LerpUnclamped(dmatColor, Vector4.one, Random.value));
        Vector3 rpos = new Vector3();
        for (int i = 0; i < dobjectCount; i++)
        {
            rpos.x = Random.Range(-80f, 80f);
            rpos.z = Random.Range(-10f, 170f);
            terrain(rpos.x, rpos.z, out height, ref mat);
            // Only rough (red channel set) gets scenery, keeping greens, fairway and sand clear.
            if (mat.r > 0f)
            {
                Transform ntrans = Instantiate(dobject).transform;
                float sizeRatio = Random.Range(scales.x, scales.y);
                // Lifts the object by roughly half its scaled size so it sits on, not inside, the
                // ground.
                rpos.y = height + sizeRatio * (Random.Range(0.3f, 0.49f));
                ntrans.localPosition = rpos;
                ntrans.localRotation = Quaternion.Euler(Random.Range(-20f, 20f), Random.Range(0f, 360f), Random.Range(-20f, 20f));
                ntrans.localScale = Vector3.one * sizeRatio;
            }
        }
        // Storm weather/etc
        bool storming = Random.value < 0.1f;
        float sunPitch = Random.Range(0f, 180f);
        Vector4 sunsetColor = Random.value > 0.5f ? Random.ColorHSV(0f, 0.2f, 0f, 1f, 0.7f, 1f) : Random.ColorHSV(0.8f, 1f, 0f, 1f, 0.7f, 1f);
        // Sun pitch near 0 or 180 (horizon) gives weight near 1 to the sunset tint; at 90
        // (overhead) weight is 0. Example: 45 gives ((45)/90)^2 = 0.25.
        sunLight.color = Vector4.LerpUnclamped(sunLight.color - Random.ColorHSV() * 0.15f, sunsetColor, Mathf.Pow((Mathf.Abs(sunPitch - 90f)) / 90f, 2f));
        sunLight.intensity += Random.Range(0f, 1f);
        if (storming)
        {
            // Storms darken the scene; intensity can end below its starting value.
            sunLight.intensity -= 1.5f;
        }
        sunLight.transform.localRotation = Quaternion.Euler(sunPitch, Random.Range(0f, 360f), 0f);
        // Stray clouds
        if (storming || Random.value < 0.5f)
        {
            ParticleSystem.EmissionModule cloudEmission = clouds.emission;
            cloudEmission.rate = new ParticleSystem.MinMaxCurve(Random.Range(0.1f, 3f) + (storming ? 10f : 0f));
            clouds.startSpeed = Random.Range(0f, 10f + (storming ? 40f : 0f));
            float cloudShade = Random.Range(0.2f, 1f);
            clouds.startColor = new Vector4(cloudShade, cloudShade, cloudShade, Random.Range(0.5f, 1f));
            clouds.transform.localRotation = Quaternion.Euler(new Vector3(0f, Random.Range(0f, 360f), 0f));
            clouds.gameObject.SetActive(true);
        }
        // Modify sky colors
        mapBackground.SetFloat("_SunSize", Random.Range(0.6f, 0.9f));
        mapBackground.SetFloat("_Atmosphere", Random.Range(0f, storming ? 0.05f : 0.15f));
        mapBackground.SetVector("_SkyColor", Random.ColorHSV(0.54317546f, 0.5849582f, 0.4117647f, 0.47058824f, 0.78431374f, 0.8627451f) * (storming ? Random.Range(0.5f, 0.7f) : 1f));
        mapBackground.SetVector("_SunsetColor", sunsetColor);
        // Game is starting
        pg.meshDestination.SetActive(true);
        teeOff.gameObject.SetActive(true);
        hole.gameObject.SetActive(true);
        RenreVan.VRClient.Client.LerpOverlayColor(Color.black, Color.clear, 1f, null);
        Game.game.CourseLoaded();
        yield return new WaitForSeconds(0.1f);
        QuaveRel.QuaveRel.quaveRel.reflectionUpdateDelay = reflectionUpdateDelay;
    }

    /**
     * This is called by the ProceduralTerrain for each individual terrain chunk, it returns the function used to sample the terrain.
     */
    private static ProceduralTerrainFunction terrainChunk(float x, float z)
    {
        // Every chunk uses the same global function, so its position arguments are not needed.
        return new ProceduralTerrainFunction(terrain);
    }

    /**
     * This is what builds the terrain, it samples the height and the material at the point (x, z).
     * The tee-off and the hole areas are green, the fairway winds towards the hole with sand traps in the low spots
     * before the hole, and everything else is rough.
     */
    private static void terrain(float x, float z, out float height, ref Color mat)
    {
        // Absolute values feed a plain Euclidean distance; the sign does not matter there.
        float xp = x;
        if (xp < 0f)
        {
            xp = -xp;
        }
        float zp = z;
        if (zp < 0f)
        {
            zp = -zp;
        }
        float distance = Mathf.Sqrt(xp * xp + zp * zp) - teeOffRadius;
        if (distance < 0f)
        {
            // Inside the tee circle the ground is flat green regardless of the hills.
            height = teeOffHeight;
            mat = matColorGreen;
        }
        else
        {
            height = Mathf.Sin(x * xFreq + xOffset) * xScale + Mathf.Cos(z * zFreq + zOffset) * zScale + groundHeight;
            xp = x - holeX;
            if (xp < 0f)
            {
                xp = -xp;
            }
            zp = z - holeZ;
            if (zp < 0f)
            {
                zp = -zp;
            }
            distance = Mathf.Sqrt(xp * xp + zp * zp) - holeRadius;
            if(distance < 0f)
            {
                // Hole green takes priority over sand and fairway, so the putting area is never
                // sand.
                mat = matColorGreen;
            }
            else
            {
                // Sand and fairway only exist between tee and hole; beyond the hole everything is
                // rough.
                bool isHoleFairway = z < holeZ;
                if (isHoleFairway && height < sandtrapHeight)
                {
                    mat = matColorSand;
                }
                else if (isHoleFairway && Mathf.Abs(x - Mathf.Sin(z * fairwayScale + fairwayOffset) * fairwayWarp + Mathf.Sin(z * 0.1f + fairwayOffset * fairwayScale) * 12f) < fairwayRadius)
                {
                    mat = matColorFairway;
                }
                else
                {
                    mat = matColorRough;
                }
            }
        }
    }

    /**
     * Calculates/Samples the gradient of the surface (which way is up/normal direction).
     * Used to angle the hole nicely on the slopes.
     */
    private Vector3 sampleDistanceDerivative(float x, float y, float z)
    {
        // Forward differences with a 0.08 step; the unused y parameter does not affect sampling.
        Vector3 derivative = new Vector3();
        float height;
        Color mat = new Color();
        terrain(x, z, out height, ref mat);
        derivative.x = height;
        // Using the step as Y makes the vector the unnormalized surface normal (-dh/dx, 1, -dh/dz)
        // times the step.
        derivative.y = 0.08f;
        derivative.z = height;
        terrain(x + 0.08f, z, out height, ref mat);
        derivative.x -= height;
        terrain(x, z + 0.08f, out height, ref mat);
        derivative.z -= height;
        return derivative;
    }
}
