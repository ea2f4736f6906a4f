/*
 * Keyboard test of the facing choice used for special objects. Pressing 1 turns this object so
 * that its up matches refTp.up and its forward is whichever refTp axis points most nearly toward
 * fakeCam. Each axis that improves the best angle is logged, and the winner is drawn as a red ray
 * for one second.
 */
using UnityEngine;

public class SpecialPlaceTest : MonoBehaviour
{
    public Transform refTp;
    public Transform fakeCam;

    void Start()
    {

    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Alpha1))
        {
            Match();
        }
    }

    void Match()
    {
        Vector3 tempup = refTp.up;
        Vector3 dirTp = fakeCam.position - transform.position;
        float tempMag = dirTp.magnitude;
        // Direction from this object to fakeCam, scaled to unit length.
        Vector3 dirNormalTp = dirTp / tempMag;

        FindNear(dirNormalTp, tempup);
    }

    void FindNear(Vector3 dir, Vector3 tempUp)
    {
        // An axis must be within 100° of the direction to qualify.
        float nearestAngle = 100;
        Vector3 nearestDir = Vector3.zero;
        Vector3 normalTp = Vector3.zero;

        // tempUp is refTp.up, so up and down are always skipped and the choice falls among right,
        // left, forward and back. Of each opposite pair, one is within 90°, so a direction is
        // always found.
        if (Vector3.Angle(refTp.up, dir) < nearestAngle && refTp.up != tempUp && refTp.up != tempUp * -1)
        {
            nearestDir = refTp.up;
            nearestAngle = Vector3.Angle(refTp.up, dir);
            Debug.Log("nearest up " + nearestAngle);
        }
        if (Vector3.Angle(refTp.up * -1, dir) < nearestAngle && refTp.up * -1 != tempUp && refTp.up * -1 != tempUp * -1)
        {
            nearestDir = refTp.up * -1;
            nearestAngle = Vector3.Angle(refTp.up * -1, dir);
            Debug.Log("nearest Down " + nearestAngle);
        }
        if (Vector3.Angle(refTp.right, dir) < nearestAngle && refTp.right != tempUp && refTp.right != tempUp * -1)
        {
            nearestDir = refTp.right;
            nearestAngle = Vector3.Angle(refTp.right, dir);
            Debug.Log("nearest right " + nearestAngle);
        }
        if (Vector3.Angle(refTp.right * -1, dir) < nearestAngle && refTp.right * -1 != tempUp && refTp.right * -1 != tempUp * -1)
        {
            nearestDir = refTp.right * -1;
            nearestAngle = Vector3.Angle(refTp.right * -1, dir);
            Debug.Log("nearest Left " + nearestAngle);
        }
        if (Vector3.Angle(refTp.forward, dir) < nearestAngle && refTp.forward != tempUp && refTp.forward != tempUp * -1)
        {
            nearestDir = refTp.forward;
            nearestAngle = Vector3.Angle(refTp.forward, dir);
            Debug.Log("nearest forward " + nearestAngle);
        }
        if (Vector3.Angle(refTp.forward * -1, dir) < nearestAngle && refTp.forward * -1 != tempUp && refTp.forward * -1 != tempUp * -1)
        {
            nearestDir = refTp.forward * -1;
            nearestAngle = Vector3.Angle(refTp.forward * -1, dir);
            Debug.Log("nearest Back " + nearestAngle);
        }

        Debug.DrawRay(transform.position, nearestDir, Color.red, 1);
        // Forward follows the chosen axis and up follows refTp.up.
        transform.rotation = Quaternion.LookRotation(nearestDir, tempUp);
    }

}
