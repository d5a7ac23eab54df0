/*
 * Holds a sphere as a center and radius, and GetBox gives the enclosing cube, whose edge is twice
 * the radius.
 */
namespace IxriVo
{
    public struct LBoundSphere
    {
        public LVector3 Center;
        public float Radius;
        public LBoundSphere(LVector3 center, float radius)
        {
            this.Center = center;
            this.Radius = radius;
        }

        public LBoundBox GetBox()
        {
            return LBoundBox.FromCenterSize(this.Center, this.Radius * 2);
        }
    }
}
