/*
 * One block of the world. Init records the block's type, position and rotation, and registers them
 * with CubeDatabase unless the block is being rebuilt from a save. It then raycasts in its six
 * axis directions to link neighbours in both directions. A block surrounded by six opaque
 * neighbours hides its renderer after 0.25 s and shows it again when one goes away. Die
 * unregisters the block, unlinks it from its neighbours and plays a mesh sequence and particles
 * before the object is destroyed.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MiniCube : MonoBehaviour
{
    public MiniCubeInfoStruct info;

    public List<MiniCube> neighbors;
    public bool isTransparent;

    /// <summary>
    /// Cleared by Die. OnEnable checks it.
    /// </summary>
    bool isLive = true;

    public void Init(int cubeTypeIndexTp, CubeSpawnEnum spawnType)
    {
        if (spawnType == CubeSpawnEnum.user)
        {
            AudioManager.ins.PlayMiniCubeAdd(cubeTypeIndexTp);
        }
        else
        {
            // Only blocks placed by the user keep their Animator.
            DestroyImmediate(GetComponent<Animator>());
        }

        isTransparent = CubeDatabase.ins.miniCubeTypes[cubeTypeIndexTp].isTransparent;
        transform.GetChild(0).GetComponent<Renderer>().sharedMaterial = CubeDatabase.ins.miniCubeTypes[cubeTypeIndexTp].mat;
        info.cubeType = cubeTypeIndexTp;
        info.cubePos = transform.localPosition;
        info.cubeRotation = transform.localRotation;

        // Blocks rebuilt from a save are already in the database.
        if (spawnType != CubeSpawnEnum.loading)
        {
            CubeDatabase.ins.AddMiniCube(info);
        }

        CastAround(transform.forward);
        CastAround(transform.up);
        CastAround(transform.right);
        CastAround(transform.forward * -1);
        CastAround(transform.up * -1);
        CastAround(transform.right * -1);


    }

    void CastAround(Vector3 dirTp)
    {
        RaycastHit hitLocTp;
        // The ray is one cubeSize long, the spacing between neighbouring cell centres, so it
        // reaches only adjacent blocks.
        if (Physics.Raycast(transform.position, dirTp, out hitLocTp, CubeGenerator.ins.CubeSize))
        {
            // Linking both sides here lets the existing neighbour count the new block too. The
            // Contains check stops the same pair from being linked twice.
            if (hitLocTp.transform.GetComponent<MiniCube>() != null && !neighbors.Contains(hitLocTp.transform.GetComponent<MiniCube>()))
            {
                hitLocTp.transform.GetComponent<MiniCube>().LinkMe(this);
                LinkMe(hitLocTp.transform.GetComponent<MiniCube>());
            }
        }
    }

    public void LinkMe(MiniCube miniCubeTp)
    {
        neighbors.Add(miniCubeTp);

        // Only opaque neighbours count, so a block touching any transparent block stays visible.
        if (VisibleNeighborCount == 6)
        {
            Invoke("HideCube", 0.25f);
        }
    }

    void HideCube()
    {
        transform.GetChild(0).GetComponent<Renderer>().enabled = false;
    }

    public void UnLinkMe(MiniCube miniCubeTp)
    {
        neighbors.Remove(miniCubeTp);

        if (VisibleNeighborCount < 6)
        {
            // Cancels a pending HideCube in case the block was about to hide.
            CancelInvoke();
            transform.GetChild(0).GetComponent<Renderer>().enabled = true;
        }

    }

    public void Die()
    {
        CubeDatabase.ins.RemoveMiniCube(info);
        CubeDatabase.ins.MiniCubeChange();

        foreach (var oneNeighbor in neighbors)
        {
            oneNeighbor.UnLinkMe(this);
        }
        // The collider is removed at once, so raycasts, including new blocks' neighbour casts,
        // stop finding the dying block.
        DestroyImmediate(GetComponent<BoxCollider>());
        isLive = false;
        StartCoroutine(DestroyCube());

        AudioManager.ins.PlayMiniCubeDestroy(info.cubeType);
        Transform brokenParticle = Instantiate(CubeDatabase.ins.CubeBreakingParticles, transform.position, Quaternion.identity, transform.parent);
        brokenParticle.GetComponent<CubeBreakParticalControl>().Burst(info.cubeType);
        brokenParticle.localScale = new Vector3(0.015f, 0.015f, 0.015f);
    }

    /// <summary>
    /// Deactivating the object stops its coroutines. A dead block that is re-enabled is destroyed
    /// here instead of staying half-destroyed.
    /// </summary>
    private void OnEnable()
    {
        if (!isLive)
        { Destroy(this.gameObject); }
    }

    IEnumerator DestroyCube()
    {
        int index = 0;
        // Shows each mesh in miniCubeMeshs for destroyTimeLength seconds, then destroys the
        // object.
        while (index < CubeDatabase.ins.miniCubeMeshs.Length)
        {
            transform.GetChild(0).GetComponent<MeshFilter>().mesh = CubeDatabase.ins.miniCubeMeshs[index];
            index += 1;
            yield return new WaitForSeconds(CubeDatabase.ins.destroyTimeLength);
        }
        Destroy(this.gameObject);
    }

    int VisibleNeighborCount
    {
        get
        {
            int visCount = 0;
            foreach (var oneNeighbor in neighbors)
            {
                if (!oneNeighbor.isTransparent) { visCount += 1; }
            }
            return visCount;
        }
    }
}
