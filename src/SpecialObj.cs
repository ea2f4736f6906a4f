/*
 * Placed object of the special kind. Init copies the type's transparency and jump flags, records
 * type, position and rotation, and registers them with CubeDatabase unless the object is being
 * loaded. Unlike MiniCube, it does no neighbour linking or material setup. Die unregisters the
 * object and destroys it without a mesh sequence.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SpecialObj : MonoBehaviour
{
    public MiniCubeInfoStruct info;

    public bool isTransparent;
    public bool isJumpable;

    bool isLive = true;

    public void Init(int cubeTypeIndexTp, CubeSpawnEnum spawnType)
    {
        if (spawnType == CubeSpawnEnum.user)
        {
        }
        else
        {
            // Only objects placed by the user keep their Animator.
            DestroyImmediate(GetComponent<Animator>());
        }

        isTransparent = CubeDatabase.ins.miniCubeTypes[cubeTypeIndexTp].isTransparent;
        isJumpable = CubeDatabase.ins.miniCubeTypes[cubeTypeIndexTp].isJumpable;
        info.cubeType = cubeTypeIndexTp;
        info.cubePos = transform.localPosition;
        info.cubeRotation = transform.localRotation;

        if (spawnType != CubeSpawnEnum.loading)
        {
            CubeDatabase.ins.AddMiniCube(info);
        }
    }

    public void Die()
    {
        CubeDatabase.ins.RemoveMiniCube(info);
        DestroyImmediate(GetComponent<BoxCollider>());
        isLive = false;
        StartCoroutine(DestroyCube());

        AudioManager.ins.PlayMiniCubeDestroy(info.cubeType);
    }

    private void OnEnable()
    {
        if (!isLive)
        { Destroy(this.gameObject); }
    }

    IEnumerator DestroyCube()
    {
        // Destroy takes effect at the end of the frame, so the sound call in Die still runs on a
        // live object.
        Destroy(this.gameObject);

        yield return null;
    }
}
