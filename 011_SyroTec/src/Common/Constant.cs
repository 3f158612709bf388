namespace SyroTec.Common
{
    public static class Constant
    {
        /// <summary>
        /// Types of the objects stored with a study (object header dwObjectType).
        /// </summary>
        public enum enmPIC_OBJECT_TYPE
        {
            SIMPLE_OBJECT = 1,
            ADDITION_OBJECT = 2,
            INET_OBJECT = 4,
            MPAGE_OBJECT = 6,
            FIGURE_OBJECT = 7,
            ANNOTATION_OBJECT = 10,
            ENC_STUDY = 12,
            PICTURE_OBJECT = 16,
            VIDEO_OBJECT = 17
        }
    }
}
