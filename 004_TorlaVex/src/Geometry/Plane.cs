#region Using Statements
using Microsoft.Xna.Framework;
#endregion

namespace TorlaVex.Geometry {
    /// <summary>
    /// 
    /// </summary>
    public class Plane {
        /// <summary>
        /// 
        /// </summary>
        /// <param name="origin"></param>
        /// <param name="normal"></param>
        public Plane(Vector3 origin, Vector3 normal) {
            Origin = origin;
            Normal = normal;
        }
        /// <summary>
        /// 
        /// </summary>
        public Vector3 Origin { get; set; }
        /// <summary>
        /// 
        /// </summary>
        public Vector3 Normal { get; set; }
    }
}
