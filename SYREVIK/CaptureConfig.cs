/*
 * Holds capture settings: corner-search mode, source plane, crop size, search start point, corner
 * offsets and a scale factor.
 */
namespace SYREVIK {
    public class CaptureConfig {
        public BaseType baseType = BaseType.ClientFixed;
        public SourceImageType imageType = SourceImageType.RGB;
        public int Width = 0;
        public int Height = 0;
        public int searchStartX = 0;
        public int searchStartY = 0;
        public int offsetX = 0;
        public int offsetY = 0;
        public double reduction = 1.0;
    }
}
