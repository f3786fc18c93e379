/*
 * Declares the image data format enum used by IxpAPITextureShader.SetImageData.
 */
namespace XPression
{
    [System.Runtime.InteropServices.Guid("b9312406-e8bd-4c6e-b2d5-2490a92c5549")]
    [System.Runtime.InteropServices.TypeIdentifier("46a641d5-79f0-44b1-a244-a2f7a92f26a1", "XPression.ImageDataType")]
    public enum ImageDataType
    {

        /// <summary>
        /// Zero is also what an omitted optional DataType argument receives.
        /// </summary>
        idt_ARGB = 0,
    }
}
