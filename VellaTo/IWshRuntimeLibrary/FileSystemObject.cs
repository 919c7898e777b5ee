using System.Runtime.InteropServices;

namespace IWshRuntimeLibrary
{
    /// <summary>
    /// Scripting.FileSystemObject through its dispatch interface (IID of IDispatch), so calls are
    /// late-bound: GetFolder is DISPID 10013 of IFileSystem.
    /// </summary>
    [ComImport]
    [Guid("00020400-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface FileSystemObject
    {
        [DispId(10013)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object GetFolder([MarshalAs(UnmanagedType.BStr)] string FolderPath);
    }
}
