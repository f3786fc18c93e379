/*
 * Declares a COM texture shader that inherits the file-name and type members of IxpBaseShader and
 * adds calls that size, clear and fill a texture from caller-supplied image data. Every member is
 * an InternalCall stub dispatched through its DispId to the COM object.
 */
namespace XPression
{
    [System.Runtime.InteropServices.Guid("3f9cba60-d803-404f-889f-c130517c849b")]
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.TypeIdentifier()]
    public interface IxpAPITextureShader : IxpBaseShader
    {
        /// <summary>
        /// Enabled is declared again here with the same DispId 215 as IxpBaseShader.Enabled, so
        /// both declarations name one dispatch member, and this one hides the inherited property
        /// when the code uses this interface.
        /// </summary>
        [System.Runtime.InteropServices.DispId(215)]
        bool Enabled { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(215)] get; [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(215)] [param: System.Runtime.InteropServices.In()]
        set; }
        /// <summary>
        /// Width and Height are passed as plain ints by value, and no range checks happen on this
        /// side of the call.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(319)]
        void SetTextureSize([System.Runtime.InteropServices.In()] int Width, [System.Runtime.InteropServices.In()] int Height);
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(320)]
        void Clear();
        /// <summary>
        /// ImageData is marshalled as a COM VARIANT because of UnmanagedType.Struct on an object
        /// parameter. When DataType is left out, C# passes default(ImageDataType), which is 0, so
        /// idt_ARGB. The bool result is the engine's own report of success.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(309)]
        bool SetImageData([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
        object ImageData, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.Optional()] ImageDataType DataType);
    }
}
