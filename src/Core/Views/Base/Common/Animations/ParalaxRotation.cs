/*
 * Tilts the object each frame from the device accelerometer, with Z set to 0. Sideways
 * acceleration, sign inverted, turns it around Y, and forward acceleration turns it around X. For
 * each axis, the acceleration as a percent of its threshold becomes a percent of that axis's
 * maximum angle. The current angle then eases one _smooth-th of the way towards that target.
 */
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Animations
{
    public class ParalaxRotation : MonoBehaviour
    {
        Transform objTransform;

        [Range(0.1f, 100.0f)]
        public float _smooth = 5.0f;

        [Range(1.0f, 100.0f)]
        public float _acc_max_percent_x = 45.0f;

        [Range(1.0f, 100.0f)]
        public float _acc_max_percent_y = 45.0f;

        [Range(0.11f, 180.0f)]
        public float _max_y = 10;

        [Range(0.11f, 180.0f)]
        public float _max_x = 10;

        void Start()
        {
            objTransform = gameObject.transform;
        }

        void Update()
        {
            float newY = this.coordinateUpdate(-1 * Input.acceleration.x, this._max_y / 100f, this.objTransform.rotation.eulerAngles.y);
            float newX = this.coordinateUpdate(Input.acceleration.y, this._max_x / 100f, this.objTransform.rotation.eulerAngles.x, true);

            this.objTransform.eulerAngles = new Vector3(newX, newY);
        }

        float coordinateUpdate(float ac, float one_per, float coordinate, bool isX = false)
        {
            bool isMinus = false;
            if (ac < 0f)
            {
                ac *= -1;
                isMinus = true;
            }
            float maxAcc = 0f;
            if (isX)
            {
                maxAcc = this._acc_max_percent_x;
            }
            else
            {
                maxAcc = this._acc_max_percent_y;
            }
            // For example, ac 0.225 with a threshold of 45 gives 22.5, half the threshold, so 50
            // percent. At or above the threshold, the percent is capped at 100.
            if ((ac * 100) < maxAcc)
            {
                coordinate = this.angleUpdate((ac * 100) / maxAcc * 100, one_per, coordinate, isMinus);
            }
            else
            {
                coordinate = this.angleUpdate(100f, one_per, coordinate, isMinus);
            }

            return coordinate;
        }

        float angleUpdate(float current_percent_angle, float one_per, float cur_angle, bool isMinus)
        {
            // With a maximum of 10, one_per is 0.1, so 50 percent targets 5 degrees. The sign is
            // restored next.
            float newPercent = current_percent_angle * one_per;
            if (isMinus)
            {
                newPercent *= -1;
            }
            float tmpangle = this.outDegrees(cur_angle);
            // Eases in the signed range: moving from 0 towards 5 with _smooth 5 advances 1 degree
            // this frame.
            float tmpCompute = tmpangle + (newPercent - tmpangle) / this._smooth;
            tmpangle = this.toDegrees(tmpCompute);

            return tmpangle;
        }

        float outDegrees(float d)
        {
            float newd = d;
            // Maps 0 to 360 onto -180 to 180, so 350 becomes -10 and the easing does not cross the
            // wrap.
            if (d > 180) { newd = d - 360; }

            d = newd;

            return newd;
        }

        float toDegrees(float d)
        {
            // Maps back into 0 to 360, so -1 becomes 359.
            return (d >= 0) ? d % 360 : (360 + d % 360);
        }
    }
}
