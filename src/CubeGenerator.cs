/*
 * Builds and edits the block world under userWorldRoot, one small cube per grid cell.
 * GenerateBaseCube fills a cubePerLine³ grid with a layered random pattern, and GenerateLoadedCube
 * rebuilds blocks from CubeDatabase records; both run as coroutines that spread the spawning over
 * physics steps. Both paths, and user placement in SpownHitCube, go through SpawnCube, which looks
 * the type up in CubeDatabase.miniCubeTypes and initializes the spawned object. The isGenerating
 * flag, raised and cleared through GenerateStateChange, blocks placement and the highlight preview
 * while a build is running. Listeners on generatingCubeStateChange receive the same flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class CubeGenerator : MonoBehaviour
{

    /// <summary>
    /// Set in Awake and read through ins; the last CubeGenerator to wake is the one returned.
    /// </summary>
    private static CubeGenerator s_ins;
    public Transform userWorldRoot;
    public Transform defaultCubeRef;

    bool isGenerating = false;
    /// <summary>
    /// Edge length of one cell in userWorldRoot space, used both as the spacing between cells and
    /// as each block's scale. Awake recomputes it from cubePerLine.
    /// </summary>
    float cubeSize = 0.3f;
    /// <summary>
    /// Local coordinate of the first cell's centre on each axis. Cells start here and step by
    /// cubeSize.
    /// </summary>
    float initCorner = 0.0f;
    int cubePerLine = 12;
    /// <summary>
    /// Running spawn cursor shared by the generation loops. InitBaseCubeSize resets it to the
    /// corner.
    /// </summary>
    Vector3 massGeneratePos = Vector3.zero;

    public Callback<bool> generatingCubeStateChange;
    /// <summary>
    /// Index into CubeDatabase.miniCubeTypes used for user placement and for the highlight preview
    /// texture.
    /// </summary>
    int currSelectCubeType = 3;//default
    public Callback<int> OnBlockTypeSwitch;

    public Transform highlightCube;
    public Material highlightCubeMaterial;

    void Awake()
    {
        Application.targetFrameRate = 60;
        s_ins = this;

        // The whole grid spans 0.0721 units per side, so with 12 cells per line each cell is
        // 0.0721 / 12 ≈ 0.006008.
        cubeSize = 0.0721f / cubePerLine;
    }

    public static CubeGenerator ins
    {
        get
        {
            return s_ins;
        }
    }

    public float CubeSize
    {
        get
        {
            return cubeSize;
        }
    }

    void Start()
    {
        // A disabled collider is ignored by physics raycasts, so the preview block never blocks
        // hits on the real blocks.
        highlightCube.GetComponent<Collider>().enabled = false;
        highlightCube.GetComponent<MiniCube>().enabled = false;
        highlightCube.GetComponentInChildren<Renderer>().material = highlightCubeMaterial;

        HideHighlightCube();
    }

    void InitBaseCubeSize()
    {
        cubeSize = 0.0721f / cubePerLine;
        // 0.03605 is half of 0.0721, which puts the grid's centre at the local origin. With 12
        // cells: -0.03605 + 0.003004 = -0.033046 for the first centre.
        initCorner = -0.03605f + cubeSize / 2;

        massGeneratePos.x = massGeneratePos.y = massGeneratePos.z = initCorner;
    }

    /// <summary>
    /// Only changes the size settings. Existing blocks keep their scale until the world is
    /// regenerated.
    /// </summary>
    public void UpdateCount(int newCubePerLine)
    {
        cubePerLine = newCubePerLine;
        InitBaseCubeSize();
    }

    [ContextMenu("Generate Base Cube")]
    public void GenerateBaseCube()
    {
        // Resets the cursor to the corner. Without this, a second generation would start where the
        // last one ended.
        InitBaseCubeSize();

        // The flag goes up before any clearing, so user input is refused during the whole rebuild.
        GenerateStateChange(true);
        StartCoroutine(KillOldCubeAndCreateNew());
    }

    IEnumerator KillOldCubeAndCreateNew()
    {
        CubeDatabase.ins.ClearCurrentCube();
        Debug.LogWarning("KillOldCubeAndBuildNew in CubeDatabase");
        // Waits one fixed step between clearing and spawning, so the clearing can take effect
        // first.
        yield return new WaitForFixedUpdate();
        StartCoroutine(GenerateBaseCubeAction());
    }

    IEnumerator GenerateBaseCubeAction()
    {
        yield return new WaitForFixedUpdate();

        int creatCount = 0;
        int massGenCubeType = 3;

        // Cells are filled z-layer by z-layer, y-row by row, x along each row. That gives
        // cubePerLine³ blocks in total, for example 1728 for 12.
        for (int z = 0; z < cubePerLine; z++)
        {
            for (int y = 0; y < cubePerLine; y++)
            {
                for (int x = 0; x < cubePerLine; x++)
                {
                    // The outermost shell (index 0 or cubePerLine-1 on any axis) is always type 3.
                    if (z < 1 || z > (cubePerLine - 2) || y < 1 || y > (cubePerLine - 2) || x < 1 || x > (cubePerLine - 2))
                    {
                        massGenCubeType = 3;//near outer raw use stone
                    }
                    else if (z == 1 || z == (cubePerLine - 2) || y == 1 || y == (cubePerLine - 2) || x == 1 || x == (cubePerLine - 2))
                    {
                        // Random.Range(0, 100) returns 0 to 99. Twenty of those values are
                        // divisible by 5, so this second shell is type 8 with 20% odds and type 2
                        // otherwise.
                        if (Random.Range(0, 100) % 5 == 0)
                        {
                            massGenCubeType = 8;
                        }
                        else
                        {
                            massGenCubeType = 2;//near inner raw use soil
                        }
                    }
                    else
                    {
                        // Values 0 to 9 each come up 10% of the time. The remaps below give types
                        // 2, 5 and 6 20% each, and types 1, 3, 4 and 8 10% each. Types 0, 7 and 9
                        // never appear in the core.
                        massGenCubeType = Random.Range(0, 100) % 10;
                        if (massGenCubeType == 0)
                        {
                            massGenCubeType = 2;//and no hard core or glass at middle
                        }
                        if (massGenCubeType == 7)
                        {
                            massGenCubeType = 5;
                        }
                        if (massGenCubeType == 9)
                        {
                            massGenCubeType = 6;
                        }
                    }

                    SpawnCube(massGeneratePos, massGenCubeType, CubeSpawnEnum.generate, Quaternion.identity);
                    creatCount += 1;

                    massGeneratePos.x += cubeSize;
                }

                massGeneratePos.y += cubeSize;
                // After each row, x returns to the corner and y steps up by one cell.
                massGeneratePos.x = initCorner;
            }

            // One full z-layer (cubePerLine² blocks) is spawned per fixed step, which spreads the
            // work across frames.
            yield return new WaitForFixedUpdate();

            massGeneratePos.z += cubeSize;
            // Starting a new layer resets y. x was already reset by the last row.
            massGeneratePos.y = initCorner;
        }
        Debug.LogWarning("Total Created : " + creatCount);
        // Clears the flag and notifies listeners. DigDictator re-enables controls in response.
        GenerateStateChange(false);
        Resources.UnloadUnusedAssets();

        yield return null;
    }

    public void GenerateLoadedCube()
    {
        GenerateStateChange(true);
        StartCoroutine(GenerateLoadedCubeProcess());
    }

    /// <summary>
    /// Uses the current cubeSize for scale and does not reset the cursor, since positions come from
    /// the saved records. It yields once every 100 blocks, so 250 records take two pauses.
    /// </summary>
    IEnumerator GenerateLoadedCubeProcess()
    {
        int creatCount = 0;
        foreach (var oneBlock in CubeDatabase.ins.miniCubes.miniCubeInfos)
        {
            creatCount += 1;
            // The loading spawn type tells MiniCube and SpecialObj not to add the record to
            // CubeDatabase again.
            SpawnCube(oneBlock.cubePos, oneBlock.cubeType, CubeSpawnEnum.loading, oneBlock.cubeRotation);

            if (creatCount % 100 == 0)
            {
                yield return new WaitForFixedUpdate();
            }
        }
        Debug.LogWarning("Total Created : " + creatCount);
        GenerateStateChange(false);

        Resources.UnloadUnusedAssets();
        yield return null;
    }

    void SpawnCube(Vector3 posTp, int cubeTypeIndexTp, CubeSpawnEnum spawnType, Quaternion rotationTp)
    {
        // The type index must be valid for miniCubeTypes. A type with no prefab uses
        // defaultCubeRef.
        Transform prefabToSpawn = CubeDatabase.ins.miniCubeTypes[cubeTypeIndexTp].prefab;
        if (prefabToSpawn == null)
        {
            prefabToSpawn = defaultCubeRef;
        }
        Transform newCube = Instantiate(prefabToSpawn, userWorldRoot);
        newCube.localPosition = posTp;
        newCube.localRotation = rotationTp;
        // Position and rotation are local to userWorldRoot, and each block is scaled by the same
        // step used for spacing.
        newCube.localScale = Vector3.one * cubeSize;
        // Blocks of type cube and special are initialized and marked static. Animal types are only
        // instantiated.
        switch (CubeDatabase.ins.miniCubeTypes[cubeTypeIndexTp].objType)
        {
            case ObjTypeEnum.cube:
                newCube.GetComponent<MiniCube>().Init(cubeTypeIndexTp, spawnType);
                newCube.gameObject.isStatic = true;
                break;
            case ObjTypeEnum.animal:
                break;
            case ObjTypeEnum.special:
                newCube.GetComponent<SpecialObj>().Init(cubeTypeIndexTp, spawnType);
                newCube.gameObject.isStatic = true;
                break;
        }
    }

    public void SetCubeType(int newTypeTp)
    {
        // This is the type later used by SpownHitCube and ShowHighlightCube. Listeners on
        // OnBlockTypeSwitch are then told of the change.
        currSelectCubeType = newTypeTp;
        if (OnBlockTypeSwitch != null) { OnBlockTypeSwitch(newTypeTp); }
    }

    public int GetCurrentCubeType()
    {
        return currSelectCubeType;
    }

    public void SpownHitCube(Transform hitCube, Vector3 normal)
    {
        if (!isGenerating && !CubeDatabase.ins.isDoingSaveLoad)
        {
            Debug.LogWarning("Spown Cube at " + hitCube.position);
            Quaternion rotCandid = Quaternion.identity;
            // Only special objects get a facing. Plain cubes keep the identity rotation.
            if (CubeDatabase.ins.miniCubeTypes[currSelectCubeType].objType == ObjTypeEnum.special)
            {
                // SpawnRotationMatch returns a world rotation. Multiplying by the inverse of the
                // root's rotation turns it into the local rotation that SpawnCube assigns.
                rotCandid = Quaternion.Inverse(userWorldRoot.rotation) * SpawnRotationMatch(hitCube, normal);
            }
            // The new block sits one block width off the hit block along the face normal, in the
            // world root's space.
            SpawnCube(hitCube.localPosition + cubeSize * userWorldRoot.InverseTransformDirection(normal), currSelectCubeType, CubeSpawnEnum.user, rotCandid);
            // Called only after a successful spawn, so a refused placement reports no change.
            CubeDatabase.ins.MiniCubeChange();
        }
    }

    /// <summary>
    /// Among the six axes of the hit object, picks the one pointing most nearly toward the main
    /// camera, skipping the two parallel to the face normal. The strict comparison keeps the
    /// earlier axis on a tie. When the normal equals one axis, the angles of each remaining
    /// opposite pair add up to 180°, so one of each pair is within 90° of the camera direction and
    /// beats the 100° start value.
    /// </summary>
    Quaternion SpawnRotationMatch(Transform objToMatch, Vector3 normal)
    {
        Vector3 camDirTp = Camera.main.transform.position - objToMatch.position;
        float dirMagTp = camDirTp.magnitude;
        Vector3 dirNormalTp = camDirTp / dirMagTp;

        float nearestAngle = 100;
        Vector3 nearestDir = Vector3.zero;

        if (Vector3.Angle(objToMatch.up, dirNormalTp) < nearestAngle && objToMatch.up != normal && objToMatch.up != normal * -1)
        {
            nearestDir = objToMatch.up;
            nearestAngle = Vector3.Angle(objToMatch.up, dirNormalTp);
        }
        if (Vector3.Angle(objToMatch.up * -1, dirNormalTp) < nearestAngle && objToMatch.up * -1 != normal && objToMatch.up * -1 != normal * -1)
        {
            nearestDir = objToMatch.up * -1;
            nearestAngle = Vector3.Angle(objToMatch.up * -1, dirNormalTp);
        }
        if (Vector3.Angle(objToMatch.right, dirNormalTp) < nearestAngle && objToMatch.right != normal && objToMatch.right != normal * -1)
        {
            nearestDir = objToMatch.right;
            nearestAngle = Vector3.Angle(objToMatch.right, dirNormalTp);
        }
        if (Vector3.Angle(objToMatch.right * -1, dirNormalTp) < nearestAngle && objToMatch.right * -1 != normal && objToMatch.right * -1 != normal * -1)
        {
            nearestDir = objToMatch.right * -1;
            nearestAngle = Vector3.Angle(objToMatch.right * -1, dirNormalTp);
        }
        if (Vector3.Angle(objToMatch.forward, dirNormalTp) < nearestAngle && objToMatch.forward != normal && objToMatch.forward != normal * -1)
        {
            nearestDir = objToMatch.forward;
            nearestAngle = Vector3.Angle(objToMatch.forward, dirNormalTp);
        }
        if (Vector3.Angle(objToMatch.forward * -1, dirNormalTp) < nearestAngle && objToMatch.forward * -1 != normal && objToMatch.forward * -1 != normal * -1)
        {
            nearestDir = objToMatch.forward * -1;
            nearestAngle = Vector3.Angle(objToMatch.forward * -1, dirNormalTp);
        }

        // The result's up points out of the hit face, and its forward points along the chosen
        // axis.
        return Quaternion.LookRotation(nearestDir, normal);
    }

    public void ShowHighlightCube(Transform hitCube, Vector3 normal, bool showNext)
    {
        if (!isGenerating && !CubeDatabase.ins.isDoingSaveLoad)
        {
            highlightCube.gameObject.SetActive(true);
            if (showNext)
            {
                // Uses the same neighbour-cell offset as SpownHitCube, converted back to world
                // space, so the preview lands where a block would be placed.
                highlightCube.position = userWorldRoot.TransformPoint(hitCube.localPosition + cubeSize * userWorldRoot.InverseTransformDirection(normal));
            }
            else
            {
                highlightCube.position = hitCube.position;
            }
            highlightCube.localRotation = Quaternion.identity;
            highlightCube.localScale = Vector3.one * cubeSize;

            // This writes to the shared material, so every renderer using that material shows the
            // new texture.
            highlightCube.GetChild(1).GetComponent<Renderer>().sharedMaterial.mainTexture = CubeDatabase.ins.miniCubeTypes[currSelectCubeType].mat.mainTexture;
        }

        // This branch runs even while generating, so the preview colour follows the current
        // command whenever the method is called.
        if (DigDictator.instance.digInputController.currentCommand == InputCommand.DESTROY)
        {
            // Start assigned this material to the preview, so destroy mode tints it red and hides
            // child 1, the textured part.
            highlightCubeMaterial.SetColor("_EmissionColor", Color.red);
            if (highlightCube.GetChild(1).gameObject.activeInHierarchy)
            {
                highlightCube.GetChild(1).gameObject.SetActive(false);
            }
        }
        else
        {
            highlightCubeMaterial.SetColor("_EmissionColor", Color.white);
            if (!highlightCube.GetChild(1).gameObject.activeInHierarchy)
            {
                highlightCube.GetChild(1).gameObject.SetActive(true);
            }
        }
    }

    public void HideHighlightCube()
    {
        highlightCube.gameObject.SetActive(false);
    }

    void GenerateStateChange(bool isGeneratingTp)
    {
        // The flag is stored before listeners run, so they see the new state.
        isGenerating = isGeneratingTp;
        if (generatingCubeStateChange != null) { generatingCubeStateChange(isGeneratingTp); }
    }
}
