using UnityEngine;

namespace IllOmen
{
    /// <summary>Looks around as LookAround does, and walks over the ground at the camera's height.
    /// </summary>
    public class WalkAround : LookAround
    {
        public float speed = 1.5f;

        protected override void Update()
        {
            base.Update();
            // Steps follow the yaw alone, so looking up or down never lifts the camera.
            var step = Quaternion.Euler(0, yaw, 0) *
                       new Vector3(Input.GetAxis("Horizontal"), 0, Input.GetAxis("Vertical"));
            transform.position += step * (speed * Time.deltaTime);
        }
    }
}
