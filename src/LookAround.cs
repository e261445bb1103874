using UnityEngine;

namespace IllOmen
{
    /// <summary>Turns the camera with the mouse, the pitch clamped so the view never turns over.
    /// </summary>
    public class LookAround : MonoBehaviour
    {
        public float sensitivity = 2f;
        public float maxPitch = 80f;
        protected float yaw;
        protected float pitch;

        protected void Start()
        {
            var angles = transform.rotation.eulerAngles;
            yaw = angles.y;
            // Angles come back from 0 to 360, so a camera tilted up reads as nearly 360.
            pitch = angles.x > 180 ? angles.x - 360 : angles.x;
        }

        protected virtual void Update()
        {
            yaw += Input.GetAxis("Mouse X") * sensitivity;
            // Moving the mouse up looks up, which is a negative turn about x.
            pitch = Mathf.Clamp(pitch - Input.GetAxis("Mouse Y") * sensitivity,
                -maxPitch, maxPitch);
            transform.rotation = Quaternion.Euler(pitch, yaw, 0);
        }
    }
}
