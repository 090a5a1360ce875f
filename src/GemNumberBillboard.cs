/*
 * Turns an object to face the camera, refreshed on every "CameraDrag" message and skipped entirely
 * at lowest quality. Yaw comes from a look rotation plus rotationOffset, and pitch is zeroed
 * unless rotateInX is set. In that default mode the object also gets a roll and a small local
 * offset. Both grow with horizontal distance from the camera and shrink with depth. With
 * rotateInX, only the local height is adjusted, unless noModifyStars is set.
 */
using UnityEngine;

public class GemNumberBillboard : MonoBehaviour
{
    public Transform cameraTransform;
    public float rotationOffset = 0.0f;
    public bool rotateInX = false;		// For unlock stars

    public bool noModifyStars = false; // Se usa para bosses y se moveran segun el GameSnowgies

    private Vector3 pivotToCamera;
    private Quaternion rotation;

    private float rotationX;
    private float rotationY;
    private float rotationZ;

    private float distanceX;
    private float distanceZ;
    private float FactorX;
    private float FactorZ;
    private float PosX;

    private float maxDistanceX = 21.0f;
    private float minDistanceZ = 42.0f;
    private float maxDistanceZ = 49.0f;

    private void Start()
    {
        if (cameraTransform == null)
        {
            cameraTransform = Camera.main.transform;
        }

        if (AppConfig.Instance.Quality != QualityLevel.LOWEST)
        {
            Messenger.AddListener("CameraDrag", UpdateBillboard);

            UpdateBillboard();
        }
    }

    void OnDestroy()
    {
        Messenger.RemoveListener("CameraDrag", UpdateBillboard);
    }

    private void UpdateBillboard()
    {
        pivotToCamera = cameraTransform.position - transform.position;
        rotation = Quaternion.LookRotation(pivotToCamera);

        rotationX = rotation.eulerAngles.x;
        rotationY = rotation.eulerAngles.y;
        rotationZ = rotation.eulerAngles.z;

        if (!rotateInX)
        {
            rotationX = 0.0f;
        }

        rotationY += rotationOffset;

        // Only x is compared, so this is the absolute horizontal offset, capped at maxDistanceX.
        distanceX = Vector2.Distance(new Vector2(gameObject.transform.position.x, 0), new Vector2(cameraTransform.position.x, 0));

        if (distanceX > maxDistanceX)
        {
            distanceX = maxDistanceX;
        }

        // Example: 10.5 units away gives 0.5; 21 or more gives 1.
        FactorX = distanceX / maxDistanceX;

        distanceZ = (gameObject.transform.position.z - cameraTransform.position.z) - minDistanceZ;
        // A depth of 42 gives 1 and a depth of 91 gives 0. The factor is not clamped, so deeper
        // objects get negative values and closer ones exceed 1.
        FactorZ = 1.0f - (distanceZ / maxDistanceZ);

        if (!rotateInX)
        {
            if (gameObject.transform.position.x < cameraTransform.position.x)
            {
                // Example: FactorX 0.5 and FactorZ 1 on the camera's left gives PosX -0.015 and a
                // roll of 16 × 0.5 = 8 degrees; the right side mirrors both signs.
                PosX = -0.03f * FactorX * FactorZ;
                rotationZ = (4.0f + (12.0f * FactorZ)) * FactorX;
            }
            else
            {
                PosX = 0.03f * FactorX * FactorZ;
                rotationZ = (-4.0f - (12.0f * FactorZ)) * FactorX;
            }
    
            gameObject.transform.localPosition = new Vector3(PosX, 0.034f * FactorZ, gameObject.transform.localPosition.z);
        }
        else
        {
            if (!noModifyStars)
            {
                gameObject.transform.localPosition = new Vector3(gameObject.transform.localPosition.x, 0.978f + 0.207f * FactorZ, gameObject.transform.localPosition.z);
            }
        }		
	
        // World rotation is set here, so parent rotation does not affect the final facing.
        transform.rotation = Quaternion.Euler(rotationX, rotationY, rotationZ);
    }
}
