/*
 * Holds a lower and an upper translation as two floats, passed by value to and from the native
 * slider joint, so their field order fixes the layout it sees.
 */
namespace Ixtarex.Engine
{
    public struct JointTranslationLimits2D
    {
        private float lowerTranslation;
        private float upperTranslation;

        public float LowerTranslation
        {
            get { return lowerTranslation; }
            set { lowerTranslation = value; }
        }

        public float UpperTranslation
        {
            get { return upperTranslation; }
            set { upperTranslation = value; }
        }
    }
}
