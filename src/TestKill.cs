/*
 * Destroys every child of CubeGenerator's userWorldRoot at start, logging each child's name and
 * the child count. Destroy is deferred to the end of the frame, so childCount stays the same
 * during the loop and every index is visited.
 */
using UnityEngine;

public class TestKill : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {
        for (int i = 0; i < CubeGenerator.ins.userWorldRoot.childCount; i++)
        {
            Debug.Log(CubeGenerator.ins.userWorldRoot.GetChild(i).name);
            Destroy(CubeGenerator.ins.userWorldRoot.GetChild(i).gameObject);
            Debug.LogWarning(CubeGenerator.ins.userWorldRoot.childCount);
        }
        Debug.LogWarning(CubeGenerator.ins.userWorldRoot.childCount);
    }

    // Update is called once per frame
    void Update()
    {

    }
}
